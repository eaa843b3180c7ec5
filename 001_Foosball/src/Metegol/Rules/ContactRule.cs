/*
 * Detects tackles between avatars each frame and turns them into falls, fouls and ball steals.
 * UpdateRule sorts avatars into tacklers and tackle targets and reports fouls left pending from
 * earlier frames. ApplyRule then tests every tackler against every target, making targets fall and
 * recording fouls, and lets tacklers near the ball take it from a holder who can lose it. The
 * tackler and target arrays and their counts are shared state filled by UpdateRule and read by
 * ApplyRule, so UpdateRule must run first in each frame. Fouls reach the notifier manager and
 * every observer added through AddActionResultObserver, which includes each team registered at
 * Initialize.
 */
using UnityEngine;
using Metegol.Avatar;
using Metegol.Ball;
using Metegol.Team;
using MelvoNia.Constants;
using System.Collections;
using Metegol.Observation;
using Sports.Observation;

namespace Metegol.Rules
{
    public class ContactRule : Ruler
    {
        /// <summary>
        /// Contact radius for a 0.016 s frame; AreCloseEnough scales it by the actual frame time.
        /// </summary>
        private const float c_MaxContactDistance = 0.4f;
        private const float c_MinCatchDistance = 0.4f;

        /// <summary>
        /// Both lists below are sized to the avatar count so they cannot overflow, since each
        /// avatar goes into at most one of them per frame; only the first m_TacklerCount or
        /// m_TackledCount entries are current.
        /// </summary>
        private IAvatar[] m_Avatars;
        private IAvatar[] m_Tacklers;
        private IAvatar[] m_Tackleds;
        private IBall m_Ball;
        private int m_TacklerCount;
        private int m_TackledCount;

        private GameObject m_DebugTackleObject;

        private JalbeVio.NotifierManager m_NotifierManager;

        private ActionResultObservable m_ActionResult; 

        //Avatar Causante de la falta -> Avatar lastimado
        private Hashtable m_AfterTackle = new Hashtable();

        public ContactRule(DataTable dataTable) : base(dataTable)
        {
            m_DataTable = dataTable;
        }

        /// <summary>
        /// Must run before UpdateRule, since the avatar array, the list sizes and the observable
        /// are all set up here.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            m_Avatars = m_DataTable.Avatars;
            m_Tacklers = new IAvatar[m_Avatars.Length];
            m_Tackleds = new IAvatar[m_Avatars.Length];
            m_Ball = m_DataTable.Ball;
            m_NotifierManager = JalbeVio.Singleton<JalbeVio.NotifierManager>.Instance;

            if (DebugComponent_Actor.DebugTackle)
            {
                m_DebugTackleObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                m_DebugTackleObject.transform.localScale = new Vector3(m_Ball.Radius, m_Ball.Radius, m_Ball.Radius);
            }
            
            m_ActionResult = new ActionResultObservable();

            // Every team observes action results, so each one receives the MakeFoul notice.
            foreach (ITeam uTeam in m_DataTable.Teams)
            {
                AddActionResultObserver(uTeam);
            }
        }


        public override void Shutdown()
        {
            base.Shutdown();
        }
        
        public override void UpdateRule()
        {
            SelectTacklers();

            FakeFoul();
        }
        
        public override void ApplyRule()
        {
            ManageFoulAndFall();

            ManageTackleBallCatch();
        }

        public void AddActionResultObserver(IObjectObserver<ActionResultEvent> actionResultObserver)
        {
            m_ActionResult.AddObserver(actionResultObserver);
        }

	    /// <summary>
	    /// Resets both counts and puts each avatar into at most one list. An avatar with a pending
	    /// foul is left out of both lists; once it stops tackling, its foul is sent (only if
	    /// FoulActive) and the entry removed. So a foul is reported when the tackle ends, not at
	    /// contact, and the avatar is still skipped for that frame.
	    /// </summary>
	    private void SelectTacklers()
	    {
            m_TacklerCount = 0;
            m_TackledCount = 0;
            for (int uIndex = 0; uIndex < m_Avatars.Length; uIndex++)
            {
                IAvatar uAvatar = m_Avatars[uIndex];

                if (m_AfterTackle.ContainsKey(uAvatar))
                {
                    if (!uAvatar.IsTackling())
                    {
                        IAvatar avatar = uAvatar;
                        IAvatar avattarAfterTackle = (IAvatar)m_AfterTackle[avatar];

                        if (DebugComponent_Metegol.FoulActive)
                        {
                            NotifyFoul(avatar, avattarAfterTackle);
                        }

                        m_AfterTackle.Remove(avatar);   
                    }
                }
                else 
                {
                
                    //tacklers
                    if(uAvatar.IsTackling())
                    {
                        // A tackling avatar whose tackle is not dangerous becomes neither tackler
                        // nor target.
                        if (uAvatar.IsTackleDangerous())
                        {
                            m_Tacklers[m_TacklerCount++] = uAvatar;
                        }
                    }
                    else if (uAvatar.IsControllingBall() && uAvatar.AiBrain.IsGoal)
                    {
                        // An AI keeper holding the ball counts as a tackler without tackling, so
                        // it can knock down opponents in reach.
                        m_Tacklers[m_TacklerCount++] = uAvatar;
                    }
                    else
                    {
                        //tackled                   
                        if (IsTacklable(uAvatar))
                        {
                            // Every other avatar that passes IsTacklable becomes a target.
                            m_Tackleds[m_TackledCount++] = uAvatar;                          
                        }
                    }
                }
	        }

	    }

        private void FakeFoul() 
        {
        }

        private void NotifyFoul(IAvatar tackler, IAvatar tackled) 
        {
            JalbeVio.Logger.LogWithContext("Foul", "NotifyFoul - tackler", tackler.GameObject);
            JalbeVio.Logger.LogWithContext("Foul", "NotifyFoul - tackled", tackled.GameObject);

                // The position is the tackled avatar's position at report time, which can be
                // frames after the contact.
                object[] foulParams = { tackler, tackled , tackled.Position};
                JalbeVio.Singleton<JalbeVio.NotifierManager>.Instance.SendEvent(MelvoNia.Constants.Event.EEvent.Foul, foulParams);
                
                // The single event object is reused, so its fields are overwritten before each
                // notification.
                m_ActionResult.Event.Action = MelvoNia.Constants.Game.EAction.MakeFoul;
                m_ActionResult.Event.Value = ActionResultEvent.EValue.Success;
                m_ActionResult.Event.Avatar = tackler;
                m_ActionResult.NotifyObserversOnEvent();
        }

        /// <summary>
        /// Pairs every tackler with every target, so a target hit by two tacklers in one frame has
        /// Fall called twice. Because the table is keyed by tackler, a later foul by the same
        /// tackler overwrites the earlier pair.
        /// </summary>
        private void ManageFoulAndFall()
	    {
	        for (int i = 0; i < m_TacklerCount; i++)
	        {
	            for (int j = 0; j < m_TackledCount; j++ )
	            {
	                IAvatar tackler = m_Tacklers[i];
                    IAvatar tackled = m_Tackleds[j];

	                if (IsTackled(tackler, tackled))
	                {
	                    // Sent for every contact, whether or not it leads to a foul or a fall.
	                    m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_Tackle, tackler, tackled);

	                    if (FoulOnTackle(tackler, tackled))
	                    {
                            // Stored instead of reported now; SelectTacklers reports it once this
                            // tackler stops tackling.
                            m_AfterTackle[tackler] = tackled;
                            Fall(tackled);
	                    }
                        else if (ShouldFall(tackler, tackled))
                        {
                            // Without a foul the fall is random, with chance 1 − Cleanliness:
                            // Cleanliness 0.7 gives about 30%.
                            Fall(tackled);
                        }
                    }
                }
            }
	    }
        
        private bool AreCloseEnough(IAvatar tackler, IAvatar tackled, ref Vector3 tackledDir)
        {
            // timeScale is 1 at 0.016 s. At 30 fps (0.033 s) it is about 2.06, so the limit is
            // 0.825 and, squared, about 0.68, compared against the squared distance.
            float timeScale = Time.smoothDeltaTime / 0.016f;
            float maxContactDistance = c_MaxContactDistance * timeScale;
            maxContactDistance *= maxContactDistance;

            tackledDir = tackled.Position - tackler.Position;
            // Height is dropped so only ground distance counts; the vector goes back to
            // IsDangerous through the ref.
            tackledDir.y = 0.0f;

            return tackledDir.sqrMagnitude < maxContactDistance;
        }
 
        private bool AreInSameDirection(IAvatar tackler, IAvatar tackled)
        {
            // A positive dot means the two face within 90° of each other, as when tackling from
            // behind.
            return Vector3.Dot(tackler.Forward, tackled.Forward) > 0.0f;
        }

		private bool AreInDifferentTeams(IAvatar tackler, IAvatar tackled)
	    {
            // True whenever either avatar is a keeper, even a teammate.
            return tackler.IsGoalKeeper() || tackled.IsGoalKeeper() || (tackler.Team.TeamIdentifier != tackled.Team.TeamIdentifier);
		}
        
        private bool IsDangerous(IAvatar tackler, ref Vector3 tackledDir)
        {
            tackledDir = UnityEngineExtensions.NormalizedSafe(tackledDir);

            // 0.8 requires the target to lie within about 37° of the tackler's facing.
            return Vector3.Dot(tackler.Forward, tackledDir) > 0.8f;
        }

        private bool IsTacklable(IAvatar tackled)
        {
            if (tackled.IsFalling())
            {
                return false;
            }

            if (tackled.IsDribbleInvincible())
            {
                return false;
            }

            // An AI keeper inside its keeper zone cannot be targeted.
            if (tackled.AiBrain.IsGoal)
            {
                if (this.DataTable.Goal.IsInGoalKeeperZone(tackled.Position))
                {
                    return false;
                }
            }

            return true;
        }

	    private bool IsTackled(IAvatar tackler, IAvatar tackled)
        {
            // Teammate pairs are skipped unless one of them is a keeper.
            if (!tackler.IsGoalKeeper() && 
                !tackled.IsGoalKeeper() && 
                tackler.Team.TeamIdentifier == tackled.Team.TeamIdentifier)
	        {
	            return false;
	        }

	        Vector3 tackledDir = Vector3.zero;
	        // Short-circuit: IsDangerous runs only when close, using the direction AreCloseEnough
	        // filled in.
	        return AreCloseEnough(tackler, tackled, ref tackledDir) && IsDangerous(tackler, ref tackledDir);
	    }
        
        private bool FoulOnTackle(IAvatar tackler, IAvatar tackled) 
        {
            return AreInDifferentTeams(tackler, tackled) && AreInSameDirection(tackler, tackled);
        }

        private bool ShouldFall(IAvatar tackler, IAvatar tackled)
        {
            // A Cleanliness of 1 or more means the target never falls; 0 or less makes a fall
            // almost certain.
            return Random.Range(0f, 1f) > tackler.Stats.Cleanliness;
        }

        private void Fall(IAvatar faller)
        {
            // The ball's velocity is captured before the fall and the drop event are processed.
            Vector3 ballVelocity = m_Ball.Velocity;

            faller.FallOnContact(faller.Forward);
            m_NotifierManager.SendEvent(MelvoNia.Constants.Game.EBallEvent.DropFromFall, faller);

            if (m_Ball != null && !m_Ball.RigidBody.isKinematic)
            {
                // A ball faster than 2 units/s keeps its direction at half speed. A slower ball
                // gets a random kick: forward and sideways parts of 0.5 to 1 with random signs,
                // times 3, so 1.5 to 3 on each axis.
                if (ballVelocity.sqrMagnitude > 4.0f)
                {
                    m_Ball.RigidBody.velocity = ballVelocity * 0.5f;
                }
                else
                { 
                    ballVelocity = faller.Transform.forward * 
                        Random.Range(0.5f, 1.0f) * 
                        (Random.Range(0f, 1f) > 0.5f ? -1 : 1);
                    ballVelocity += faller.Transform.right * 
                        Random.Range(0.5f, 1.0f) * 
                        (Random.Range(0f, 1f) > 0.5f ? -1 : 1);
                    m_Ball.RigidBody.velocity = ballVelocity * 3.0f;
                }
 
                m_Ball.SetLayer(MelvoNia.Constants.Layer.ELayer.BallThrough, 3);
            }
        }
        
        private void ManageTackleBallCatch()
	    {
            // The holder is read once, before the loop.
            Avatar.IAvatar ballHolder = this.m_DataTable.BallHolder;

	        for (int i = 0; i < m_TacklerCount; i++)
	        {
                IAvatar tackler = m_Tacklers[i];
                
                // An AI keeper holding the ball is also in the tackler list; this keeps it from
                // taking the ball from itself.
                if (tackler == ballHolder)
                {
                    continue;
                }

	            // A null holder means a loose ball, which CanDropBall always allows.
	            if (CanTakeBall(tackler) && CanDropBall(ballHolder))
	            {
	                CatchBall(tackler);

	                if (ballHolder != null)
	                {
	                    ballHolder.Reset();
	                }
	            }
	        }
	    }
        

        /// <summary>
        /// The catch point is the right foot, plus the tackle offset, plus one ball radius forward.
        /// If the ball is more than 0.1 from that point, it must lie ahead, within about 78° of the
        /// tackler's facing (dot ≥ 0.2).
        /// </summary>
        private bool CanTakeBall(IAvatar tackler)
        {
            Vector3 ballCatchPosition = tackler.RightFoot.position;

            ballCatchPosition += tackler.GetTacklePositionOffest();

            ballCatchPosition += tackler.Forward * m_Ball.Radius;

            Vector3 ballTacklerDir = m_Ball.Position - ballCatchPosition;
            if (ballTacklerDir.sqrMagnitude > 0.01f)
            {
                float ballDirDotD = Vector3.Dot(ballTacklerDir.NormalizedSafe(), tackler.Forward);

                if (ballDirDotD < 0.2f)
                {
                    return false;
                }
            }

            // timeScale is 1 at 60 fps, giving a 0.4 radius (0.16 squared). For an AI keeper the
            // ×4 on the squared value doubles the radius to 0.8.
            float timeScale = Time.smoothDeltaTime * 60.0f;
	        float minCatchDistance = c_MinCatchDistance * timeScale;
	        minCatchDistance *= minCatchDistance;

            if (tackler.AiBrain.IsGoal)
            {
                minCatchDistance *= 4.0f;
            }
	        return ballTacklerDir.sqrMagnitude < minCatchDistance;
	    }

		/// <summary>
		/// The holder keeps the ball when any check below matches; otherwise, or with no holder,
		/// the ball can be taken.
		/// </summary>
		private bool CanDropBall(IAvatar ballHolder)
        {

			if (ballHolder != null) 
			{

                if (ballHolder.IsDribbling() && 
                    ballHolder.IsDribbleInvincible())
                {
                    return false;
                }

                if (ballHolder.HasBallInHands())
				{
					return false;
				}

				if (ballHolder.SpecialSkillActive())
				{
					return false;
				}

                if (DataTable.Goal.IsInGoalKeeperZone(m_Ball.Position))
                {
                    if (ballHolder.AiBrain.IsGoal)
                    {
                        return false;
                    }
                }

                // A holder who is tackling loses the ball only while the ball is inside the keeper
                // zone.
                if (ballHolder.IsTackling())
                {
                    if (!DataTable.Goal.IsInGoalKeeperZone(m_Ball.Position))
                    {
                        return false;
                    }
                }

			}

            return true;

		}

		/// <summary>
		/// Catching is only an event here; listeners on CatchFromTackle do the change of holder.
		/// </summary>
		private void CatchBall(IAvatar catcher)
		{
			m_NotifierManager.SendEvent(MelvoNia.Constants.Game.EBallEvent.CatchFromTackle, catcher);
		}


    }
}
