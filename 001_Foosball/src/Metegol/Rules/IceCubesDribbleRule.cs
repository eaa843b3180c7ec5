/*
 * Applies the EasternIceCubes dribble style. When such an avatar emits a Dribble event, every
 * opponent within 2.5 units is knocked down and then slid away over the following frames. Avatar
 * action events from every avatar reach ProceedControllerChange, which calls ProceedDribble. That
 * method sets per-avatar fall directions and falling flags and reports a Dribble or DodgeTackle
 * success to the teams. UpdateRule reads those flags each frame and moves falling avatars until
 * they stop falling or can no longer be projected.
 */
using System.Collections.Generic;
using Metegol.Observation;
using Metegol.Avatar;
using Metegol.Team;
using UnityEngine;
using JalbeVio;
using Sports.Observation;

namespace Metegol.Rules
{
    public class IceCubesDribbleRule : Ruler, IObjectObserver<AvatarActionEvent>
    {
        /// <summary>
        /// Whether UpdateRule is currently sliding the avatar; it starts with every DataTable
        /// avatar set to false.
        /// </summary>
        private Dictionary<IAvatar, bool> m_Falling;
        /// <summary>
        /// Direction UpdateRule slides a fallen avatar along; it is set in ProceedDribble and
        /// starts as each avatar's forward.
        /// </summary>
        private Dictionary<IAvatar, Vector3> m_FallDirection;
        // To avoid interferences between the update and the OnTriggerEnter function
        private Dictionary<IAvatar, bool> m_NextFalling;
        private NotifierManager m_NotifierManager;

        private ActionResultObservable m_ActionResult;
        private const float c_EasternIceCubesDribbleRadius = 2.5f;
        /// <summary>
        /// Squared radius 6.25, so distances are compared without a square root.
        /// </summary>
        private readonly float c_EasternIceCubesDribbleSqrRadius;
        /// <summary>
        /// Slide speed in units per second, scaled by frame time.
        /// </summary>
        private const float c_ProjectionSpeed = 5f;

        public IceCubesDribbleRule(DataTable dataTable) : base(dataTable)
        {
            c_EasternIceCubesDribbleSqrRadius = c_EasternIceCubesDribbleRadius * c_EasternIceCubesDribbleRadius;

            m_Falling = new Dictionary<IAvatar, bool>();
            m_NextFalling = new Dictionary<IAvatar, bool>();
            m_FallDirection = new Dictionary<IAvatar, Vector3>();

            foreach (IAvatar avatar in m_DataTable.Avatars)
            {
                avatar.AddAvatarActionObserver(this);

                m_Falling[avatar] = false;
                m_FallDirection[avatar] = avatar.Forward;
            }

            Singleton<NotifierManager>.GetInstance(ref m_NotifierManager);

            m_ActionResult = new ActionResultObservable();

            foreach (ITeam team in m_DataTable.Teams)
            {
                AddActionResultObserver(team);
            }
        }

        public override void UpdateRule()
        {
            foreach (IAvatar avatar in m_Falling.Keys)
            {
                if (m_Falling[avatar])
                {
                    // Each frame the slide goes on only while the avatar still reports falling and
                    // projectable. At 60 fps it moves about 0.083 units per frame.
                    bool nextFall = avatar.IsFalling() && avatar.IsProjectable();
                    if (nextFall)
                    {
                        avatar.Transform.position += m_FallDirection[avatar] * c_ProjectionSpeed * Time.deltaTime;
                    }
                    m_NextFalling[avatar] = nextFall;
                }
            }

            // The second pass writes the results back; avatars that stopped drop to false and are
            // skipped on later frames.
            foreach (IAvatar avatar in m_NextFalling.Keys)
            {
                m_Falling[avatar] = m_NextFalling[avatar];
            }
            m_NextFalling.Clear();
        }

        public override void ApplyRule()
        {
        }

        #region Methods

        public void AddActionResultObserver(IObjectObserver<ActionResultEvent> actionResultObserver)
        {
            m_ActionResult.AddObserver(actionResultObserver);
        }

        /// <summary>
        /// Knocks down each opponent of the catcher within the radius, and reports one success if
        /// at least one fell.
        /// </summary>
        private void ProceedDribble(IAvatar catcher)
        {
            IAvatar[] avatars = catcher.Team.OpponentTeam.Avatars;

            bool dribble = false; // Has the catcher dribbled some avatar
            bool dodged = false; // Has she/he been tackled
            for (int i = 0; i < avatars.Length; i++)
            {
                IAvatar avatar = avatars[i];
                float sqrDist = (avatar.Position - catcher.Position).sqrMagnitude;
                if (sqrDist <= c_EasternIceCubesDribbleSqrRadius)
                {
                    // A tackling opponent always falls backward and turns the action into a dodged
                    // tackle.
                    if (avatar.IsTackling())
                    {
                        avatar.FallOnContact(-avatar.Forward);
                        m_FallDirection[avatar] = -avatar.Forward;
                        dodged = true;
                    }
                    else
                    {
                        // dot >= 0 means the catcher is behind the opponent, so the opponent falls
                        // forward; otherwise it falls backward. Either way the fall points away
                        // from the catcher.
                        float dot = Vector3.Dot((avatar.Position - catcher.Position).NormalizedSafe(), avatar.Forward);
                        if (dot >= 0f)
                        {
                            avatar.FallOnContact(avatar.Forward);
                            m_FallDirection[avatar] = avatar.Forward;
                        }
                        else
                        {
                            avatar.FallOnContact(-avatar.Forward);
                            m_FallDirection[avatar] = -avatar.Forward;
                        }
                    }
                    // Marks the avatar for sliding in the next UpdateRule.
                    m_Falling[avatar] = true;
                    dribble = true;
                }
            }

            if (dribble)
            {
                // Both branches send the same dribble stat; only the reported action differs.
                if (dodged)
                {
                    m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_Dribble, new object[] { catcher });
                    m_ActionResult.Event.Action = MelvoNia.Constants.Game.EAction.DodgeTackle;
                }
                else
                {
                    m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_Dribble, new object[] { catcher });
                    m_ActionResult.Event.Action = MelvoNia.Constants.Game.EAction.Dribble;
                }
                m_ActionResult.Event.Value = ActionResultEvent.EValue.Success;
                m_ActionResult.Event.Avatar = catcher;
                m_ActionResult.NotifyObserversOnEvent();
            }
        }

        #region 

        public void NotifyObserverAdded(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
        {
        }

        public void NotifyObserverRemoved(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
        {
        }

        public void NotifyEventRegisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
        {
            observableObject.RegisterToEvent(this, this.ProceedControllerChange);
        }

        public void NotifyEventUnregisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
        {
            observableObject.UnregisterFromEvent(this, this.ProceedControllerChange);
        }

        #endregion
        
        private void ProceedControllerChange(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
        {
            switch (evt.m_Action)
            {
                case AvatarActionEvent.EValue.Dribble:
                    {
                        // Only Event-phase dribbles by EasternIceCubes avatars are handled here.
                        if (evt.m_AvatarCaller.GetDribble() == MelvoNia.Constants.Game.ETeam.EasternIceCubes
                            && evt.m_Time == AvatarActionEvent.ETime.Event)
                        {
                            ProceedDribble(evt.m_AvatarCaller);
                        }
                        break;
                    }

                default:
                    break;
            }
        }
        #endregion
    }
}
