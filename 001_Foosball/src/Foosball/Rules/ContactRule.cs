/*
 * Runs tackles between avatars once per frame. UpdateRule sorts avatars near ground height into
 * tacklers and possible targets in shared arrays, and ApplyRule then reads those arrays, so it
 * must run after UpdateRule in the same frame. A close, facing tackle on an opponent sends a
 * tackle stat event. The target then either falls and is recorded as a foul, or may fall depending
 * on a random roll. Tacklers near the ball may also take it from the current holder. A foul is
 * reported to the notifier and the action-result observers only when the tackler's tackle ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JalbeVio;
using MelvoNia.Constants;
using Layer = MelvoNia.Constants.Layer;
using Event = MelvoNia.Constants.Event;
using Foosball.Avatar;
using Foosball.Observation;

namespace Foosball.Rules
{
    using Game = MelvoNia.Constants.Game;
    /// <summary>
    /// Take avatar's actions and modifies the scene.
    /// </summary>
    public class ContactRule : Ruler
    {
        #region Attributes
        /// <summary>
        /// Horizontal contact radius at about 60 fps; AreCloseEnough scales it by frame time before
        /// squaring.
        /// </summary>
        const float c_MaxContactDistance = 0.4f;
        /// <summary>
        /// Catch radius at 60 fps, scaled by frame time in CanTakeBall and doubled for goal-role
        /// tacklers.
        /// </summary>
        const float c_MinCatchDistance = 0.4f;

        private IAvatar[] m_Avatars;
        /// <summary>
        /// Sized to the avatar count in Initialize. SelectTacklers puts each avatar in at most one
        /// array, so the counts below cannot go past the length.
        /// </summary>
        private IAvatar[] m_Tacklers;
        private IAvatar[] m_Tackleds;
        private Ball.IBall m_Ball;
        /// <summary>
        /// Number of valid entries in m_Tacklers and m_Tackleds for the current frame. Slots past
        /// these counts hold stale avatars from earlier frames.
        /// </summary>
        private int m_TacklerCount = 0, m_TackledCount = 0;
        private GameObject m_DebugTackleObject;
        private NotifierManager m_NotifierManager;

        /// <summary>
        /// Maps a tackler who fouled to the avatar it fouled. If one tackler fouls several targets
        /// in a frame, only the last one is kept.
        /// </summary>
        private Hashtable m_AfterTackle = new Hashtable();

        /// <summary>
        /// A single event object that NotifyFoul fills in before notifying observers. It is not
        /// created anew for each foul.
        /// </summary>
        private ActionResultObservable m_ActionResult;
        #endregion

        #region Constructors
        /// <summary>
        /// Needs Initialize to be called before any update, since every array and reference is
        /// filled there.
        /// </summary>
        public ContactRule(DataTable dataTable) : 
            base(dataTable)
        {
            m_DataTable = dataTable;
        }
        #endregion

        #region Functions
        // -- Ruler functions
        public override void Initialize()
        {
            base.Initialize();
            // Avatars and ball are read once here, so avatars added to the data table later are
            // not seen.
            m_Avatars = m_DataTable.Avatars;
            m_Tacklers = new IAvatar[m_Avatars.Length];
            m_Tackleds = new IAvatar[m_Avatars.Length];
            m_Ball = m_DataTable.Ball;
            m_NotifierManager = NotifierManager.Instance;
            if (DebugComponent_Actor.DebugTackle)
            {
                // A debug sphere is created only when tackle debugging is on, scaled to the ball
                // radius.
                m_DebugTackleObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                m_DebugTackleObject.transform.localScale = new Vector3(m_Ball.Radius, m_Ball.Radius, m_Ball.Radius);
            }

            m_ActionResult = new ActionResultObservable();
            // Each team is registered as an observer, so every team receives each foul result.
            foreach (var team in m_DataTable.Teams)
            {
                AddActionResultObserver(team);
            }
        }

        public override void Shutdown()
        {
            base.Shutdown();
        }

        public override void UpdateRule()
        {
            // SelectTacklers must come first because ApplyRule works on the arrays it fills.
            SelectTacklers();
            FakeFoul();
            FakeValidatedFoul();
        }

        public override void ApplyRule()
        {
            // Fouls and falls are resolved before ball catches in the same frame.
            ManageFoulAndFall();
            ManageTackleBallCatch();
        }

        public void AddActionResultObserver(Sports.Observation.IObjectObserver<ActionResultEvent> actionResultObserver)
        {
            m_ActionResult.AddObserver(actionResultObserver);
        }

        private void SelectTacklers()
        {
            // Resetting the counts empties the arrays logically without clearing them.
            m_TacklerCount = 0; m_TackledCount = 0;
            // Select avatars
            for (int i = 0; i < m_Avatars.Length; i++)
            {
                IAvatar avatar = m_Avatars[i];

                // An avatar with a pending foul is skipped entirely until its tackle ends. The
                // foul is then reported once and the entry removed.
                if (m_AfterTackle.ContainsKey(avatar))
                {
                    if (!avatar.IsTackling())
                    {
                        var tackler = avatar;
                        var tackled = (IAvatar)m_AfterTackle[tackler];
                        NotifyFoul(tackler, tackled);
                        m_AfterTackle.Remove(tackler);
                    }
                    continue;
                }

                // Get avatar info
                Vector3 avatarPos = avatar.Position;
                // Discard avatar if not in the right height
                if (Mathf.Abs(avatarPos.y) >= 0.3f)
                { continue; }
                // Check ball and goalie area.
                if (avatar.IsTackling() == true)
                {
                    // A tackle that is not dangerous makes the avatar neither a tackler nor a
                    // target.
                    if (avatar.IsTackleDangerous() == true)
                    {
                        m_Tacklers[m_TacklerCount++] = avatar;
                    }
                }
                else if (avatar.IsControllingBall() == true && avatar.AiBrain.IsGoal == true)
                {
                    // A goal-role avatar controlling the ball is treated as a tackler even when it
                    // is not tackling.
                    m_Tacklers[m_TacklerCount++] = avatar;
                }
                else if (IsTacklable(avatar) == true)
                {
                    m_Tackleds[m_TackledCount++] = avatar;
                }
            }
        }

        private void FakeFoul()
        {
        }

        private void FakeValidatedFoul()
        {
        }

        private void NotifyFoul(IAvatar tackler, IAvatar tackled)
        {
            // The foul is logged against both avatars' game objects.
            JalbeVio.Logger.LogWithContext("Foul", "NotifyFoul - tackler", tackler.GameObject);
            JalbeVio.Logger.LogWithContext("Foul", "NotifyFoul - tackled", tackled.GameObject);
            // The position sent is the tackled avatar's position at the time of reporting, after
            // the tackle has ended, not at the moment of contact.
            var param = new object[]
            {
                tackler,
                tackled,
                tackled.Position
            };
            NotifierManager.Instance.SendEvent(Event.EEvent.Foul, param);
            // The shared event is overwritten field by field, so observers must read it during the
            // notify call.
            m_ActionResult.Event.Action = Game.EAction.MakeFoul;
            m_ActionResult.Event.Value = ActionResultEvent.EValue.Success;
            m_ActionResult.Event.Avatar = tackler;
            m_ActionResult.NotifyObserversOnEvent();
        }

        private void ManageFoulAndFall()
        {
            // Every tackler is checked against every target, so one tackler can bring down several
            // avatars in a frame.
            for (int i = 0; i < m_TacklerCount; i++)
            {
                for (int j = 0; j < m_TackledCount; j++)
                {
                    // if they are close enough
                    var tackler = m_Tacklers[i];
                    var tackled = m_Tackleds[j];
                    if (IsTackled(tackler, tackled))
                    {
                        m_NotifierManager.SendEvent(Event.EEvent.Stats_Tackle, tackler, tackled);
                        if (FoulOnTackle(tackler, tackled) == true)
                        {
                            // A foul makes the target fall at once, but the foul itself is only
                            // reported later in SelectTacklers.
                            m_AfterTackle[tackler] = tackled;
                            Fall(tackled);
                        }
                        else if (ShouldFall(tackler, tackled) == true)
                        {
                            Fall(tackled);
                        }
                    }
                }
            }
        }

        private bool AreCloseEnough(IAvatar tackler, IAvatar tackled, ref Vector3 tackledDir)
        {
            // The threshold grows with frame time. At 0.016 s the factor is 1, so the radius is
            // 0.4 and its square 0.16. At 0.033 s the factor is about 2.06, giving a radius of
            // about 0.82.
            float normalTacklingTime = Time.smoothDeltaTime / 0.016f;
            float distance = c_MaxContactDistance * normalTacklingTime;
            distance *= distance;

            // Get distance between both avatars
            tackledDir = tackled.Position - tackler.Position;
            // Height is ignored, so only the ground-plane distance counts.
            tackledDir.y = 0;

            return (tackledDir.sqrMagnitude < distance);
        }

        private bool AreInSameDirection(IAvatar tackler, IAvatar tackled)
        {
            return (Vector3.Dot(tackler.Forward, tackled.Forward) > 0);
        }

        private bool AreInDifferentTeams(IAvatar tackler, IAvatar tackled)
        {
            return (tackler.Team.TeamIdentifier != tackled.Team.TeamIdentifier);
        }

        private bool IsDangerous(IAvatar tackler, ref Vector3 tackledDir)
        {
            // Check it might reach him in its line
            tackledDir = tackledDir.NormalizedSafe();
            // The target must lie within about 37 degrees of the tackler's forward, since the
            // cosine of that angle is 0.8.
            return (Vector3.Dot(tackler.Forward, tackledDir) > 0.8f);
        }

        private bool IsTacklable(IAvatar tackled)
        {
            if (tackled.IsFalling() == true)
            { return false; }
            if (tackled.IsDribbleInvincible() == true)
            { return false; }
            // A goal-role avatar inside its own goalkeeper zone cannot be tackled.
            if (tackled.AiBrain.IsGoal == true 
                && tackled.Team.OwnGoal.IsInGoalKeeperZone(tackled.Position) == true)
            { return false; }
            return true;
        }
        // Avatars are close in same direction
        private bool IsTackled(IAvatar tackler, IAvatar tackled)
        {
            // Do not tackle teammate
            if (tackler.Team.TeamIdentifier == tackled.Team.TeamIdentifier)
            { return false; }
            // Teammates never count as tackled. AreCloseEnough fills the direction vector that
            // IsDangerous then normalizes.
            Vector3 direction = Vector3.zero;
            return (AreCloseEnough(tackler, tackled, ref direction) == true
                    && IsDangerous(tackler, ref direction) == true);
        }

        private bool FoulOnTackle(IAvatar tackler, IAvatar tackled)
        {
            // A tackle is a foul when both avatars face roughly the same way, as when the target
            // is hit from behind.
            return (AreInDifferentTeams(tackler, tackled)
                    && AreInSameDirection(tackler, tackled));
        }

        private bool ShouldFall(IAvatar tackler, IAvatar tackled)
        {
            // With Cleanliness 0.3 the target falls about 70% of the time. At 1 or above it never
            // falls.
            return UnityEngine.Random.Range(0.0f, 1.0f) > tackler.Stats.Cleanliness;
        }

        private void Fall(IAvatar faller)
        {
            Vector3 ballVelocity = m_Ball.Velocity;
            faller.FallOnContact(faller.Forward);
            NotifierManager.Instance.SendEvent(Game.EBallEvent.DropFromFall, faller);
            if (m_Ball != null && !m_Ball.RigidBody.isKinematic)
            {
                // When speed is above 2, the squared speed is over 4 and the ball keeps its
                // direction at half speed.
                if (ballVelocity.sqrMagnitude > 4)
                {
                    m_Ball.RigidBody.velocity = ballVelocity * 0.5f;
                }
                else
                {
                    // Otherwise the ball gets a random sign on each of the faller's forward and
                    // right axes, each with magnitude 0.5 to 1. After the factor 3, each part is
                    // between 1.5 and 3.
                    ballVelocity = faller.Transform.forward * UnityEngine.Random.Range(0.5f, 1f) * (UnityEngine.Random.Range(0f, 1f) > 0.5f ? -1 : 1);
                    ballVelocity += faller.Transform.right * UnityEngine.Random.Range(0.5f, 1f) * (UnityEngine.Random.Range(0f, 1f) > 0.5f ? -1 : 1);
                    m_Ball.RigidBody.velocity = ballVelocity * 3;
                }

                m_Ball.SetLayer(Layer.ELayer.BallThrough, 3);
            }
        }

        private void ManageTackleBallCatch()
        {
            int i;
            IAvatar tackler;
            // The holder is read once before the loop, so several tacklers can pass in one frame,
            // each sending a catch event and resetting the same holder.
            IAvatar ballHolder = m_DataTable.BallHolder;

            for (i = 0; i < m_TacklerCount; i++)
            {
                tackler = m_Tacklers[i];
                if (tackler != ballHolder
                    && CanTakeBall(tackler) == true
                    && CanDropBall(ballHolder) == true)
                {
                    // Keep track of ball holder
                    CatchBall(tackler);
                    if (ballHolder != null)
                    {
                        ballHolder.Reset();
                    }
                }
            }
        }

        private bool CanTakeBall(IAvatar tackler)
        {
            // The catch point is the right foot plus the avatar's tackle offset, moved one ball
            // radius forward.
            Vector3 tacklePosition = tackler.RightFoot.position;
            tacklePosition += tackler.GetTacklePositionOffest();
            tacklePosition += tackler.Forward * m_Ball.Radius;

            Vector3 tackleVector = m_Ball.Position - tacklePosition;
            // The angle test is skipped when the ball is within 0.1 of the catch point, so a ball
            // right at the foot can be taken from any side.
            if (tackleVector.sqrMagnitude > 0.01f)
            {
                float angleDot = Vector3.Dot(tackleVector.NormalizedSafe(), tackler.Forward);
                // A ball more than about 78 degrees off the tackler's forward cannot be taken.
                if (angleDot < 0.2f)
                { return false; }
            }
            // At 60 fps the radius is 0.4 and its square 0.16. For goal-role tacklers the squared
            // value is quadrupled, which doubles the radius to 0.8.
            float distance = Time.smoothDeltaTime * 60f;
            distance *= c_MinCatchDistance;
            distance *= distance;
            if (tackler.AiBrain.IsGoal == true)
            { distance *= 4; }

            return (tackleVector.sqrMagnitude < distance);
        }

        private bool CanDropBall(IAvatar ballHolder)
        {
            // With no holder the ball is loose and can always be taken.
            if (ballHolder != null)
            {
                if (ballHolder.IsDribbling() == true && ballHolder.IsDribbleInvincible() == true)
                { return false; }
                if (ballHolder.HasBallInHands() == true)
                { return false; }
                if (ballHolder.SpecialSkillActive() == true)
                { return false; }
                if (ballHolder.Team.OwnGoal.IsInGoalKeeperZone(m_Ball.Position) == true
                    && ballHolder.AiBrain.IsGoal == true)
                { return false; }

                // A holder who is tackling keeps the ball unless the ball is in the opponent's
                // goalkeeper zone.
                if (ballHolder.IsTackling() == true && ballHolder.Team.OpponentGoal.IsInGoalKeeperZone(m_Ball.Position) == false)
                { return false; }
            }

            return true;
        }

        private void CatchBall(IAvatar catcher)
        {
            // Taking the ball is done only through this event.
            m_NotifierManager.SendEvent(Game.EBallEvent.CatchFromTackle, (object)catcher);
        }
        #endregion
    }
}
