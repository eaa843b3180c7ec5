using UnityEngine;
using Sports.Observation;
using Metegol.Avatar;

namespace Metegol.Rules
{
    /// <summary>
    /// Keeps the current ball holder. When possession passes to a different team, it blocks
    /// shooting for both teams for c_LockShootTimePeriod seconds. A goalkeeper catch lifts the
    /// block at once.
    /// </summary>
    public class BallHolderRule : Ruler, IObjectObserver< Metegol.Observation.AvatarActionEvent >
    {
        // Time the shoot is locked
        private const float c_LockShootTimePeriod = 3.0f;

        // Is the shoot locked
        private bool m_ShootLocked = false;

        private JalbeVio.NotifierManager m_NotifierManager = null;

        /// <summary>
        /// -1 means no team yet. Any team's next outfield catch then starts a lock.
        /// </summary>
        private int m_TeamOfLastBallHolder = -1;

        public BallHolderRule( DataTable dataTable ) : base( dataTable )
        {
            // Add this object as observer of Avatars
            foreach (IAvatar avatar in m_DataTable.Avatars)
            {
                avatar.AddAvatarActionObserver(this);
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            // Must run before any catch, since LockShoot and UnlockShoot use m_NotifierManager.
            m_NotifierManager = JalbeVio.Singleton<JalbeVio.NotifierManager >.Instance;
        }

        public override void UpdateRule()
        {
        }

        public override void ApplyRule()
        {
        	UpdateLockShootTime();
        }

        // Proceed this function when the ball catcher change
        private void ProceedCatchBall(IAvatar catcher)
        {
            m_DataTable.BallHolder = catcher;

        	// When goalie take the ball
        	if( catcher.IsGoalKeeper() )
        	{
        		DataTable.LockShootTime = 0.0f;
        		
        		// Forgetting the team means the next outfield catch, even by the keeper's own
        		// team, locks again.
        		m_TeamOfLastBallHolder = -1;
        		
        		//If shoot has been locked and another team takes the shoot
				UnlockShoot();
        	}
        	else if( m_TeamOfLastBallHolder != catcher.Team.TeamIdentifier ) // When another team takes the ball
			{
				// Restarts the full timer even if a lock is already running.
				DataTable.LockShootTime = c_LockShootTimePeriod;
				
				m_TeamOfLastBallHolder = catcher.Team.TeamIdentifier;
				
				//If shoot has been locked and another team takes the shoot
				if( m_ShootLocked == false )
				{
					LockShoot();
				}
			}
        }

        // Proceed this function when the ball has been dropped
        private void ProceedDropBall(IAvatar dropper)
        {
            // A drop from someone who is no longer the holder leaves the newer holder in place.
            if (m_DataTable.BallHolder == dropper)
            {
                m_DataTable.BallHolder = null;
            }
        }

        // Update the time the shoot is locked
        private void UpdateLockShootTime( )
        {
        	if( m_ShootLocked == true )
        	{
				// Counts down once per frame. For example, 3.0 s at 60 fps lasts about 180 frames.
				DataTable.LockShootTime -= Time.deltaTime;
        		if( DataTable.LockShootTime < 0.0f )
				{
					// Clamps at zero so no negative time is left behind.
					DataTable.LockShootTime = 0.0f;
					UnlockShoot();
				}
        	}
		}
		
		// Lock the shoot
		private void LockShoot()
		{
			m_ShootLocked = true;
			
			m_NotifierManager.SendEvent( MelvoNia.Constants.Event.EEvent.LockShoot );
			
			// Both teams are blocked, not only the team that took the ball.
			DataTable.Teams[0].ShootAvailable = false;
        	DataTable.Teams[1].ShootAvailable = false;
        }
        
        // Unlock the shoot
        private void UnlockShoot()
        {
        	m_ShootLocked = false;
			
			m_NotifierManager.SendEvent( MelvoNia.Constants.Event.EEvent.UnlockShoot );
			
			DataTable.Teams[0].ShootAvailable = true;
        	DataTable.Teams[1].ShootAvailable = true;
        }
        
        // Used to recive event when a new observer is added
        public void NotifyObserverAdded( IObjectObserver< Metegol.Observation.AvatarActionEvent > objectObserver, 
        								 AObservableObject< Metegol.Observation.AvatarActionEvent > observableObject )
        {
        
        }
        
        // Used to recive event when a new observer is removed
        public void NotifyObserverRemoved( IObjectObserver< Metegol.Observation.AvatarActionEvent > objectObserver, 
        								   AObservableObject< Metegol.Observation.AvatarActionEvent > observableObject )
        {
        
        }
        
        // Used to register to the avatar action event
        public void NotifyEventRegisterNeeded( AObservableObject< Metegol.Observation.AvatarActionEvent > observableObject )
        {
        	observableObject.RegisterToEvent( this, ProceedControllerChange );
        }

        // Used to unregister from the avatar action event
        public void NotifyEventUnregisterNeeded( AObservableObject< Metegol.Observation.AvatarActionEvent > observableObject )
        {
        	observableObject.UnregisterFromEvent( this, ProceedControllerChange );
        }
        
        // Used to recive avatar action from avatar component
        private void ProceedControllerChange( AObservableObject< Metegol.Observation.AvatarActionEvent > owner, Metegol.Observation.AvatarActionEvent evt )
        {
			// Only the End phase of an action counts; start events are ignored.
			if( evt.m_Time != Metegol.Observation.AvatarActionEvent.ETime.End )
				return;
        	
            switch( evt.m_Action )
            {
				case Metegol.Observation.AvatarActionEvent.EValue.CatchBall:
                    ProceedCatchBall( evt.m_AvatarParam );
                    break;

				case Metegol.Observation.AvatarActionEvent.EValue.DropBall:
                    ProceedDropBall( evt.m_AvatarParam );
                    break;
            }
        }
    }
}
