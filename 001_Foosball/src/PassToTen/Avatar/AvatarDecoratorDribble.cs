/*
 * Shared dribble behaviour for avatar decorators: the controller-state hooks pass only the Dribble
 * state on to EnterInDribble, UpdateDribble, ExitFromDribble and ShouldExitDribble, which team
 * subclasses override to add effects, timing windows and exit rules. On entry the avatar's stats
 * record a dribble, the animator gets the team id and the Dribble state, and a zoom event is sent.
 * On exit the team id is reset to 0 and the zoom is cancelled. The animator and both parameter
 * hashes are fetched once in the constructor and shared with subclasses.
 */
using UnityEngine;

using JalbeVio.Anim;
using JalbeVio.DecoratableBehaviour;

using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;
using PassToTen.Observation;



namespace PassToTen.Avatar
{
    /// <summary>
    /// The type parameter is the concrete subclass itself, handed on to AAvatarDecoratorBase; each
    /// team decorator below derives as AvatarDecoratorDribble of its own type and fixes its team
    /// through this constructor.
    /// </summary>
    public class AvatarDecoratorDribble<SubclassType> : AAvatarDecoratorBase<SubclassType> where SubclassType : AvatarDecoratorDribble<SubclassType>
    {
        /* Protected Consts */
        protected const int c_AnimatorDefaultLayer = 0;


        /* Protected Members */
        protected Mecanimator   m_Animator  = null;        
        protected ETeam         m_Team      = ETeam.None;


        /* Protected Members (game) */
        protected float         m_ZoomDistance          = 0.85f;
        protected float         m_ReducedZoomDistance   = 0.95f;
        protected float         m_ZoomTime              = 60.0f;


        /* Private Consts */
        private readonly int c_Animator_TeamVar     = -1;        /* BIPED */        
        /// <summary>
        /// Holds -1 only until the constructor replaces it with the hash of the slowMotion
        /// parameter; readonly still allows that one assignment.
        /// </summary>
        protected readonly int c_Animator_SlowMotionVar = -1; 


        ///-----------------------------------------------------
        /// Constructor
        ///-----------------------------------------------------
        public AvatarDecoratorDribble(ETeam team, IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) : base(internalComponent)
        {
            m_Animator                  = Avatar.Animator;
            
            c_Animator_TeamVar          = Mecanimator.StringToHash("teamId");
            c_Animator_SlowMotionVar    = Mecanimator.StringToHash("slowMotion");
            
            m_Team                      = team;
        }


        #region IAvatarController

        /* EnterIn/ExitFrom Controller State */
        public override void OnControllerStateEnter(int stateIdentifier)
        {
            // Only the Dribble state triggers the dribble hook, and every state, Dribble included,
            // then reaches the base, so dribble setup runs before the base's own enter logic.
            switch ((AvatarDirector.EStatesId)stateIdentifier)
            {
                case AvatarDirector.EStatesId.Dribble:

                    EnterInDribble();

                    break;
            }


            base.OnControllerStateEnter(stateIdentifier);
        }
        public override void OnControllerStateExit(int stateIdentifier)
        {
            switch ((AvatarDirector.EStatesId)stateIdentifier)
            {
                case AvatarDirector.EStatesId.Dribble:
            
                    ExitFromDribble();
                
                    break;
            }

            base.OnControllerStateExit(stateIdentifier);
        }

        public override bool ControllerShouldExitState(int stateIdentifier)
        {
            bool canExit = true;

            switch ((AvatarDirector.EStatesId)stateIdentifier)
            {
                case AvatarDirector.EStatesId.Dribble:
                    
                    canExit &= ShouldExitDribble();

                    break;
            }

            // The base is always consulted, so leaving Dribble needs both ShouldExitDribble and
            // the base to return true; any other state depends on the base alone.
            canExit &= base.ControllerShouldExitState(stateIdentifier);

            return canExit;
        }

        /* Update Controller State */
        public override void OnControllerStateUpdate(int stateIdentifier)
        {
            switch ((AvatarDirector.EStatesId)stateIdentifier)
            {
                case AvatarDirector.EStatesId.Dribble:
                
                    UpdateDribble();
                
                    break;
            }


            base.OnControllerStateUpdate(stateIdentifier);
        }

        #endregion


        #region AvatarDecorator


        /// <summary>
        /// Does nothing here; the RollingPlayers subclass overrides it to keep the direction for
        /// its exit turn.
        /// </summary>
        public override void Dribble(Vector3 direction)
        {
        }

        public override ETeam GetDribble()
        {
            return m_Team;
        }

        #endregion


        #region Helper Functions


        protected virtual void EnterInDribble()
        {
			Avatar.Stats.Dribble();

            /* Animator controller variable */
            SetAnimatorTeam();
            SetAnimatorState(EAnimatorState.Dribble);


            // Unibrownies zooms at 0.95; every other team uses m_ZoomDistance, 0.85 unless a
            // subclass changes it (EasternIceCubes sets 0.6).
            if (m_Team == ETeam.Unibrownies)
                Avatar.SendZoomAtEvent(EZoomAction.Dribble, m_ZoomTime, m_ReducedZoomDistance);
            else
				Avatar.SendZoomAtEvent(EZoomAction.Dribble, m_ZoomTime, m_ZoomDistance);
        }
        protected virtual void ExitFromDribble()
        {
            ResetAnimatorTeam();

			Avatar.SendZoomCancelEvent(EZoomAction.Dribble);
        }

        protected virtual void UpdateDribble() { }

        /// <summary>
        /// Returns true so subclasses can AND their own animation-time condition onto it.
        /// </summary>
        protected virtual bool ShouldExitDribble() { return true; }


        protected void SetAnimatorTeam()
        {
            m_Animator.SetInteger(c_Animator_TeamVar, (int)m_Team);
        }
        protected void ResetAnimatorTeam()
        {
            m_Animator.SetInteger(c_Animator_TeamVar, 0);
        }


        protected bool IsAnimatorSlowMotion()
        {
            // Slow motion counts from a parameter value of 0.05 upward; for example, 0.04 reads as
            // normal speed and 0.05 as slow.
            bool isSlowMotion = m_Animator.GetFloat(c_Animator_SlowMotionVar) >= 0.05f;

            return isSlowMotion;
        }

        #endregion
    }
}
