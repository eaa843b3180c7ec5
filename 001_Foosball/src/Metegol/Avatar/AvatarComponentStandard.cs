/*
 * Drives one footballer's Mecanim animation from gameplay requests. A state director calls
 * OnControllerStateEnter, OnControllerStateUpdate, ControllerShouldExitState and
 * OnControllerStateExit with AvatarDirector.EStatesId values, and each call is routed through a
 * switch to per-state helpers. Public actions such as Move, PrepareShoot, Passed or Tackle write
 * animator parameters through the SetAnimator* wrappers, while the exit checks read back state
 * tags, normalized times and float curves driven by the animations. Root motion is applied in
 * OnAnimatorMove, clamped near the field and turned into m_InstantSpeed. Ball ownership, shot and
 * pass settings, sprint timing and idle fidgeting live in shared fields, so each Enter helper
 * resets the flags that the later Update and ShouldExit calls read.
 */
using Metegol.Field;
using MelvoNia;
using MelvoNia.Constants;
using MelvoNia.Constants.Debug;
using MelvoNia.Constants.Event;
using static MelvoNia.Constants.Game;
using System;
using System.Collections.Generic;
using UnityEngine;
using XInputDotNetPure;
using JalbeVio;
using JalbeVio.Anim;

namespace Metegol.Avatar
{
    /// <summary>
    /// Standard humanoid implementation of the avatar component. It relies on the animator
    /// controller having the parameter names hashed in the constructor and on the state tags
    /// ("Run", "Tackle", "ControlBall", "Shoot", "PassRun", and so on) that the exit checks test on
    /// layer 0.
    /// </summary>
    public class AvatarComponentStandard
        : AAvatarComponentBase<AvatarComponentStandard>
    {
        /// <summary>
        /// Factory that lets the generic base create this component for an avatar without knowing
        /// the concrete type.
        /// </summary>
        public class Builder : AAvatarComponentBase<AvatarComponentStandard>.Builder
        {
            public Builder()
            {
            }

            /// <summary>
            /// Each call returns a new component bound to the given avatar, so one builder can
            /// serve several avatars.
            /// </summary>
            public override AAvatarComponentBase<AvatarComponentStandard> Build(Avatar avatar)
            {
                return new AvatarComponentStandard(avatar);
            }
        }

        /// <summary>
        /// Construction order matters. The bone and mesh lookups come first, then the parameter
        /// ids, then InitMecanim, whose SetAnimator* calls pass those ids to the animator. The
        /// body, head and hair lookups may return null, and every later use of their collider or
        /// renderers checks for null first.
        /// </summary>
        public AvatarComponentStandard(Avatar avatar)
            : base(avatar)
        {
            m_Animator = avatar.Animator;
            m_Animator.IsValid("Mecanimator");

            c_DummyBallConstraint = Finder.FindTransform(Avatar.Transform, "Ball_Node_Rotate", false);
            c_LeftHandDummy = Finder.FindTransform(Avatar.Transform, "BipedMan L Finger21", false);
            c_RightHandDummy = Finder.FindTransform(Avatar.Transform, "BipedMan R Finger21", false);

            Transform body = Finder.FindTransform(Avatar.Transform, "Man_Body", false);
            if (body != null)
            {
                c_ColliderOnBody = body.collider;
                c_BodyRenderer = body.renderer;
            }

            Transform head = Finder.FindTransform(Avatar.Transform, "Man_Head", false);
            if (head != null)
            {
                c_HeadRenderer = head.renderer;
            }

            Transform hair = Finder.FindTransform(Avatar.Transform, "Man_Hair", false);
            if (hair != null)
            {
                c_HairRenderer = hair.renderer;
            }

            // The ids are computed once here and passed to every getter and setter below. Until
            // this runs, each id holds its -1 default, so these lines must stay ahead of
            // InitMecanim.
            c_Animator_StateVar = Mecanimator.StringToHash("animatorState");
            c_Animator_RunningSpeedVar = Mecanimator.StringToHash("runningSpeed");
            c_Animator_TurnBackVar = Mecanimator.StringToHash("turnBack");
            c_Animator_HasBallVar = Mecanimator.StringToHash("hasTheBall");
            c_Animator_SlowMotionVar = Mecanimator.StringToHash("slowMotion");
            c_Animator_ShootedVar = Mecanimator.StringToHash("shooted");
            c_Animator_PassedVar = Mecanimator.StringToHash("passed");
            c_Animator_CenteredVar = Mecanimator.StringToHash("centered");
            c_Animator_ShootTypeVar = Mecanimator.StringToHash("shootType");
            c_Animator_StrafeVar = Mecanimator.StringToHash("strafe");
            c_Animator_BallControlledVar = Mecanimator.StringToHash("ballControlled");
            c_Animator_BallDirectionZVar = Mecanimator.StringToHash("ballDirectionZ");
            c_Animator_BallDirectionYVar = Mecanimator.StringToHash("ballDirectionY");
            c_Animator_IdleTypeVar = Mecanimator.StringToHash("idleType");
            c_Animator_MarkTheFoulVar = Mecanimator.StringToHash("markTheFoul");
            c_Animator_FallDirectionVar = Mecanimator.StringToHash("fallDirection");
            c_Animator_ProjectableVar = Mecanimator.StringToHash("projectable");
            c_Animator_ControlTypeVar = Mecanimator.StringToHash("controlType");
            c_Animator_IdleReadyVar = Mecanimator.StringToHash("idleReady");

            // InitGoal stores the opponent goal that ComputeShootCone, NormalShoot and the
            // control-ball helpers read, so it has to run before any shot is prepared.
            InitMecanim();
            InitGoal(Avatar.DataTable.Goal);
            InitSpecialSkills();
            InitDribbles();

            m_HumanControllerFader = Avatar.gameObject.GetComponentInChildren<HumanControllerFader>();
            m_HumanControllerFader.IsValid("HumanControllerFader");

            // The field's 2D bounds keep the ground axes in x and y. Their y components become the
            // z limits used by OnAnimatorMove and IsInField, stored as (min, max) pairs.
            IField field = Avatar.DataTable.Field;
            m_FieldLimitX = new Vector2(field.BottomLeftBound.x, field.TopRightBound.x);
            m_FieldLimitZ = new Vector2(field.BottomLeftBound.y, field.TopRightBound.y);
        }

        #region - MonoBehaviour - OnAnimatorMove -

        /// <summary>
        /// Applies the animator's root motion by hand, so animations move the avatar, but only
        /// within a box slightly larger than the field.
        /// </summary>
        public override void OnAnimatorMove()
        {
            Vector3 position = m_Animator.RootPosition;
            // The limits are scaled rather than offset. With x bounds -30 and 30 the avatar may
            // reach -33 to 33, and with z bounds -20 and 20 it may reach -26 to 26. IsInField
            // still uses the unscaled bounds, so a clamped avatar can count as out of the field.
            position.x = Mathf.Clamp(position.x, m_FieldLimitX.x * 1.1f, m_FieldLimitX.y * 1.1f);
            position.z = Mathf.Clamp(position.z, m_FieldLimitZ.x * 1.3f, m_FieldLimitZ.y * 1.3f);
            Avatar.Transform.position = position;
            Avatar.Transform.rotation = m_Animator.RootRotation;
            // Speed is measured from the root motion of this frame. A move of 0.1 over a 0.02 s
            // frame gives 5.0. Orient(direction, rotationSpeed) reads this value to scale its
            // turning bonus.
            m_InstantSpeed = m_Animator.DeltaPosition.magnitude / Time.deltaTime;
        }

        #endregion

        #region - IControllerStateHandler -

        /// <summary>
        /// Each state entry clears m_CancelLastOperation before the state's own setup runs. States
        /// with no case here, such as Vanish or Stun, get only that reset.
        /// </summary>
        public override void OnControllerStateEnter(int stateIdentifier)
        {
            m_CancelLastOperation = false;

            AvatarDirector.EStatesId stateIdEnum = (AvatarDirector.EStatesId)stateIdentifier;
            switch (stateIdEnum)
            {
                case AvatarDirector.EStatesId.Idle: EnterInIdle(); break;
                case AvatarDirector.EStatesId.Move: EnterInMove(); break;
                case AvatarDirector.EStatesId.PrepareShoot: EnterInPrepareShoot(); break;
                case AvatarDirector.EStatesId.Shoot: EnterInShoot(); break;
                case AvatarDirector.EStatesId.FinishShoot: EnterInFinishShoot(); break;
                case AvatarDirector.EStatesId.PreparePass: EnterInPreparePass(); break;
                case AvatarDirector.EStatesId.Pass: EnterInPass(); break;
                case AvatarDirector.EStatesId.FinishPass: EnterInFinishPass(); break;
                case AvatarDirector.EStatesId.Tackle: EnterInTackle(); break;
                // Dribble has no helper. The flag it sets is cleared again by
                // OnControllerStateExit and read by IsDribbling.
                case AvatarDirector.EStatesId.Dribble: m_IsDribbling = true; break;
                case AvatarDirector.EStatesId.FallOnContact: EnterInFallOnContact(); break;
                case AvatarDirector.EStatesId.PrepareSpecialSkill: EnterInPrepareSpecialSkill(); break;
                case AvatarDirector.EStatesId.SpecialSkill: EnterInSpecialSkill(); break;
                case AvatarDirector.EStatesId.FinishSpecialSkill: EnterInFinishSpecialSkill(); break;
                case AvatarDirector.EStatesId.ControlBall: EnterInControlBall(); break;
            }
        }

        public override void OnControllerStateExit(int stateIdentifier)
        {
            AvatarDirector.EStatesId stateIdEnum = (AvatarDirector.EStatesId)stateIdentifier;
            switch (stateIdEnum)
            {
                // Undoes the slow motion that PrepareShoot may have applied (AnimSpeed 0.1), so
                // leaving PrepareShoot by any path restores normal playback.
                case AvatarDirector.EStatesId.PrepareShoot: m_Animator.AnimSpeed = 1.0f; break;
                case AvatarDirector.EStatesId.Tackle: m_IsTackling = false; break;
                case AvatarDirector.EStatesId.Dribble: m_IsDribbling = false; break;
                case AvatarDirector.EStatesId.ControlBall: ExitFromControlBall(); break;
                case AvatarDirector.EStatesId.Vanish: ExitFromVanish(); break;
                case AvatarDirector.EStatesId.FinishPass: ExitFromFinishPass(); break;
                case AvatarDirector.EStatesId.FinishShoot: ExitFromFinishShoot(); break;
                case AvatarDirector.EStatesId.Shoot: ExitFromShoot(); break;
            }
        }

        /// <summary>
        /// Tells the director whether the current state may end. Idle and Move never ask to leave
        /// through this check. Each listed action state defers to its own ShouldExit helper, and
        /// any unlisted state (Dribble, the special-skill states) returns true at once.
        /// </summary>
        public override bool ControllerShouldExitState(int stateIdentifier)
        {
            bool shouldSwitch = true;
            AvatarDirector.EStatesId stateIdEnum = (AvatarDirector.EStatesId)stateIdentifier;
            switch (stateIdEnum)
            {
                case AvatarDirector.EStatesId.Idle: shouldSwitch = false; break;
                case AvatarDirector.EStatesId.Move: shouldSwitch = false; break;
                case AvatarDirector.EStatesId.PrepareShoot: shouldSwitch &= ShouldExitPrepareShoot(); break;
                case AvatarDirector.EStatesId.Shoot: shouldSwitch &= ShouldExitShoot(); break;
                case AvatarDirector.EStatesId.FinishShoot: shouldSwitch &= ShouldExitFinishShoot(); break;
                case AvatarDirector.EStatesId.PreparePass: shouldSwitch &= ShouldExitPreparePass(); break;
                case AvatarDirector.EStatesId.Pass: shouldSwitch &= ShouldExitPass(); break;
                case AvatarDirector.EStatesId.FinishPass: shouldSwitch &= ShouldExitFinishPass(); break;
                case AvatarDirector.EStatesId.Tackle: shouldSwitch &= ShouldExitTackle(); break;
                case AvatarDirector.EStatesId.FallOnContact: shouldSwitch &= ShouldExitFallOnContact(); break;
                case AvatarDirector.EStatesId.ControlBall: shouldSwitch &= ShouldExitControlBall(); break;
                case AvatarDirector.EStatesId.Vanish: shouldSwitch &= ShouldExitVanish(); break;
                case AvatarDirector.EStatesId.Stun: shouldSwitch &= ShouldExitStun(); break;
                case AvatarDirector.EStatesId.Curtsy: shouldSwitch &= ShouldExitCurtsy(); break;
                default: shouldSwitch = true; break;
            }

            return shouldSwitch;
        }

        /// <summary>
        /// UpdateMarkTheFoul runs before the per-state work in every state, so the left-arm foul
        /// gesture keeps fading even while another action plays.
        /// </summary>
        public override void OnControllerStateUpdate(int stateIdentifier)
        {
            UpdateMarkTheFoul();

            AvatarDirector.EStatesId stateIdEnum = (AvatarDirector.EStatesId)stateIdentifier;
            switch (stateIdEnum)
            {
                case AvatarDirector.EStatesId.Idle: UpdateIdle(); break;
                case AvatarDirector.EStatesId.Move: UpdateMove(); break;
                case AvatarDirector.EStatesId.PrepareShoot: UpdatePrepareShoot(); break;
                case AvatarDirector.EStatesId.PreparePass: UpdatePreparePass(); break;
                case AvatarDirector.EStatesId.Pass: UpdatePass(); break;
                case AvatarDirector.EStatesId.ControlBall: UpdateControlBall(); break;
            }
        }

        public override void OnControllerStateFixedUpdate(int stateIdentifier)
        {
            base.OnControllerStateFixedUpdate(stateIdentifier);
        }

        #endregion

        #region - IAvatarController -

        /// <summary>
        /// Returns both the cached speed fields and the matching animator parameters to a standing,
        /// ball-less, normal-shot setup. Both must change together, because later checks read the
        /// fields and others read the animator.
        /// </summary>
        public override void Reset()
        {
            m_RunningSpeed = 0.0f;
            m_TurnBack = false;

            SetAnimatorRunningSpeed(0.0f);
            SetAnimatorState(EAnimatorState.Idle);
            SetAnimatorTurnBack(false);
            SetAnimatorHasBall(false);
            SetAnimatorShootType(EShootType.Normal);
        }

        /// <summary>
        /// Only the pending shot type is cleared. Pass destination, gauges and tackle flags are
        /// left for their own Enter helpers to reset.
        /// </summary>
        public override void CancelAllActions()
        {
            m_ShootType = EShootType.Normal;
        }

        /// <summary>
        /// Idle may start only after a turn-back has finished, because m_TurnBack stays set until
        /// UpdateMove or Idle clears it.
        /// </summary>
        public override bool IsReadyToIdle()
        {
            bool ready = true;
            ready &= m_TurnBack == false;
            return ready;
        }

        /// <summary>
        /// Forces any turn-back to end, both in the field read by IsReadyToIdle and IsTurningBack
        /// and in the animator bool.
        /// </summary>
        public override void Idle()
        {
            m_TurnBack = false;
            SetAnimatorTurnBack(m_TurnBack);
        }

        /// <summary>
        /// Marks idle as the normal variant. Vanish, Stun and Curtsy choose other idle types after
        /// entering.
        /// </summary>
        private void EnterInIdle()
        {
            SetAnimatorIdleType(EIdleType.Normal);
            Avatar.DebugAvatar(EAvatarCapacity.Move, false);
            Avatar.DebugAvatar(EAvatarCapacity.PrepareShoot, false);
        }

        private void UpdateIdle()
        {
            // A negative animator speed means the avatar was walking backwards. Slowing down with
            // Backwalk keeps the sign negative, so the backward blend is not flipped while it
            // slows.
            if (m_Animator.GetFloat(c_Animator_RunningSpeedVar) < 0.0f)
                DeccelInTime(0.0f, 0.1f, EMoveType.Backwalk);
            else
                DeccelInTime(0.0f, 0.1f, EMoveType.NormalWithoutTurnBack);

            // DeccelInTime removes a fixed share of the remaining speed each frame and never quite
            // reaches zero, so below c_MoveThreshold (0.3) the speed is snapped to 0 and the
            // animator goes back to Idle.
            if (m_RunningSpeed <= c_MoveThreshold)
            {
                m_RunningSpeed = 0;
                SetAnimatorRunningSpeed(m_RunningSpeed);
                SetAnimatorState(EAnimatorState.Idle);
            }
            ManageIdle();
        }

        public override bool IsReadyToMove()
        {
            bool ready = true;
            ready |= m_CancelLastOperation;
            return ready;
        }

        /// <summary>
        /// Return true when the character is turning back.
        /// </summary>
        /// <returns></returns>
        public override bool IsTurningBack()
        {
            // Reports a turn-back either when the flag is set or while the animator still plays a
            // state tagged "TurnBack", so the tail of the animation counts after UpdateMove has
            // cleared the flag.
            if (!m_TurnBack)
            {
                AnimatorStateInfo State = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
                return State.IsTag("TurnBack");
            }

            return true;
        }

        /// <summary>
        /// Return true when the character is in the field.
        /// </summary>
        /// <returns></returns>
        public override bool IsInField()
        {
            // The test is strict and uses the raw field bounds, so standing exactly on a limit
            // counts as outside.
            Vector3 CurPosition = Avatar.Transform.position;
            if (CurPosition.x > m_FieldLimitX.x &&
                CurPosition.x < m_FieldLimitX.y &&
                CurPosition.z > m_FieldLimitZ.x &&
                CurPosition.z < m_FieldLimitZ.y)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Force the character to move into the specific direcction.
        /// Speed is depending of the deadzone of the get input position
        /// </summary>
        /// <param name="direction"></param>
        public override void Move(Vector3 direction, EMoveType moveType)
        {
            // The stick magnitude may reach 1.4. Values above 1.05 are what ManageSprint treats as
            // a sprint request, and anything still above 1.0 afterwards is cut back unless a
            // sprint is active.
            float wantedSpeed = Mathf.Clamp(direction.magnitude, 0.0f, 1.4f);

            ManageSprint(ref wantedSpeed);

            // easiness and handicap/malus
            wantedSpeed *= (Avatar.Stats.MoveEasiness * Avatar.MoveEasinessCoef - Avatar.MoveMalus);
            // Easiness and malus scale the speed first, then the ball carrier loses a fraction of
            // the result. For example 1.0 with BallHolderSpeedMalus 0.2 becomes 0.8.
            if (m_HasTheBall)
                wantedSpeed -= (Avatar.Stats.BallHolderSpeedMalus * wantedSpeed);

            direction = direction.NormalizedSafe();
            // The animation plays slower under a malus. MoveMalus 0.25 gives playback at 0.75.
            m_Animator.AnimSpeed = 1.0f - Avatar.MoveMalus;

            SetAnimatorStrafe(moveType);

            // Only Backwalk changes the direction. Flipping it makes OrientTo face away from the
            // travel direction, while Accel and Deccel write a negative animator speed for the
            // backward blend.
            switch (moveType)
            {
                case EMoveType.StrafeLeft:
                    break;
                case EMoveType.StrafeRight:
                    break;
                case EMoveType.Backwalk:
                    direction = -direction;
                    break;
                case EMoveType.NormalWithoutTurnBack:
                    break;
                default:
                    break;
            }

            // SpeedMax is 1
            if (wantedSpeed > c_MoveThreshold)
            {
                // A turn-back is started only for plain Normal moves from Idle, Move or Tackle
                // animator states, when CouldTurnBack allows it and the stick points more than
                // about 134 degrees away from the facing (a dot product below -0.7).
                if (moveType == EMoveType.Normal &&
                    (m_CurrentAnimatorState == EAnimatorState.Idle ||
                        m_CurrentAnimatorState == EAnimatorState.Move ||
                        m_CurrentAnimatorState == EAnimatorState.Tackle) &&
                    CouldTurnBack() &&
                    ShouldTurnBack(direction))
                {
                    SetAnimatorTurnBack(true);
                    m_TurnBack = true;
                }

                // Only speeds above c_MoveThreshold switch the animator to Move and change
                // m_RunningSpeed. Weaker input still reaches the OrientTo call below, so it turns
                // the avatar without moving it.
                SetAnimatorState(EAnimatorState.Move);

                // The speed is rescaled before smoothing, so the blend tree starts at zero just at
                // the move threshold. For example 0.65 becomes 0.5.
                wantedSpeed = GetRunningSpeedForBlendTree(wantedSpeed);
                ManageAccelAndDecel(ref wantedSpeed, moveType);
            }

            OrientTo(direction);

            ManageIdle();
        }

        // Called by IA
        public bool CouldTurnBack()
        {
            // Turn-backs are refused while one is already running, for goalkeepers, and during any
            // animator transition. Otherwise they are allowed only from run, idle or tackle
            // states, identified by their tags.
            if (m_TurnBack)
                return false;

            if (Avatar.Post == EPost.Goalkeeper)
                return false;

            if (m_Animator.IsInTransition(c_AnimatorDefaultLayer))
                return false;

            AnimatorStateInfo State = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
            bool bResult = false;
            bResult |= State.IsTag("Run");
            bResult |= State.IsTag("Idle");
            bResult |= State.IsTag("IdleHand");
            bResult |= State.IsTag("RunWithBall");
            bResult |= State.IsTag("RunWithBallHand");
            bResult |= State.IsTag("Tackle");
            return bResult;
        }

        public bool ShouldTurnBack(Vector3 direction)
        {
            // Compares the wanted direction with the current facing. A dot below
            // c_TurnBackThreshold (-0.7) means the request points well behind the avatar.
            float dot = Vector3.Dot(direction, this.Avatar.Forward.NormalizedSafe());
            return dot < c_TurnBackThreshold;
        }

        /// <summary>
        /// Force the character to orientate into the specific direcction
        /// </summary>
        /// <param name="direction"></param>
        public override void Orient(Vector3 direction)
        {
            // Flattening the direction keeps the rotation around the vertical axis. OrientTo then
            // scales the turn rate by ball possession and the easiness stats.
            if (!CanOrient())
                return;

            direction.y = 0.0f;
            OrientTo(direction);
        }

        /// <summary>
        /// Force the character to orientate into the specific direcction with the specific speed
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="rotationSpeed"></param>
        public override void Orient(Vector3 direction, float rotationSpeed)
        {
            if (!CanOrient())
                return;

            direction.y = 0.0f;

            // No rotation is applied while a turn-back animation owns the rotation, or when there
            // is no direction to look at.
            if (m_TurnBack == false && direction != Vector3.zero)
            {
                float coeffDuToBonus = 1.0f;
                // Slow avatars turn faster. Below half of c_MaxInstantSpeed (4.9) the factor rises
                // linearly to 1.5 at a standstill. At 2.45 it is 1.25, and from 4.9 upward it is
                // 1.0.
                if (m_InstantSpeed < c_MaxInstantSpeed * c_RotationSpeedBonusEnd)
                {
                    coeffDuToBonus = (c_MaxInstantSpeed * c_RotationSpeedBonusEnd - m_InstantSpeed) / (c_MaxInstantSpeed * c_RotationSpeedBonusEnd);
                    coeffDuToBonus *= c_RotationSpeedBonusFactor;
                    coeffDuToBonus += 1.0f;
                }

                Avatar.Transform.SmoothLookAt(Avatar.Position + direction, rotationSpeed * coeffDuToBonus);
            }
        }

        public override float ComputeSpeed()
        {
            return m_InstantSpeed;
        }

        private void EnterInMove()
        {
            Avatar.DebugAvatar(EAvatarCapacity.Move, true);
        }

        private void UpdateMove()
        {
            // The turn-back flag is released only once the "TurnBack" state is actually playing
            // outside a transition.
            if (m_TurnBack && !m_Animator.IsInTransition(c_AnimatorDefaultLayer))
            {
                AnimatorStateInfo State = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
                if (State.IsTag("TurnBack"))
                {
                    // The flag drops after 70% of the turn-back clip, which frees the avatar for a
                    // new turn or a new action before the clip ends.
                    m_TurnBack = State.normalizedTime < 0.7f;
                    SetAnimatorTurnBack(m_TurnBack);
                }
            }
        }

        /// <summary>
        /// Keeps the team's AvatarWithBall record in step with this avatar's flag. On a loss, the
        /// record is cleared only if it still points at this avatar. On a reception, this avatar
        /// becomes the holder.
        /// </summary>
        public override void SetHasBall(bool hasBall)
        {
            // Next at lost
            if (!hasBall && m_HasTheBall && (Avatar.Team != null && Avatar.Team.AvatarWithBall == Avatar))
                Avatar.Team.AvatarWithBall = null;

            // Next at reception
            else if (hasBall)
            {
                if (Avatar.Team != null)
                    Avatar.Team.AvatarWithBall = Avatar;

                // Avatar that are pool does not have a team
                else
                {
                    // An avatar with no team clears the holder of both teams, so neither team
                    // keeps a stale holder. This requires DataTable.Teams to have at least two
                    // entries.
                    Avatar.AiBrain.DataTable.Teams[0].AvatarWithBall = null;
                    Avatar.AiBrain.DataTable.Teams[1].AvatarWithBall = null;
                }
            }

            // The cached flag and the animator bool are updated together. The readiness checks
            // read the field, and the animations branch on the bool.
            m_HasTheBall = hasBall;
            SetAnimatorHasBall(hasBall);
        }

        public override bool HasTheBall()
        {
            return m_HasTheBall;
        }

        public override void CatchBallInto(ref Transform inTransform, ref float animationTime, ref bool canRotate)
        {
            // Attaches the ball to the ball bone found in the constructor. The returned animation
            // time is the current normalized time of the default layer.
            canRotate = true;
            SetAnimatorShootType(EShootType.Normal);
            inTransform = c_DummyBallConstraint;
            animationTime = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer).normalizedTime;
        }

        public override void DropBall(Metegol.Ball.IBall ball)
        {
            base.DropBall(ball);

            // Real time is used, so the delay after a drop does not change when the game's time
            // scale changes.
            m_LastDropTime = Time.realtimeSinceStartup;
        }

        public override bool IsAbleToCatchBall()
        {
            // A dropped ball cannot be caught again for 0.15 s of real time, which stops the
            // avatar from catching the ball on the very frame it lets it go.
            return Time.realtimeSinceStartup - m_LastDropTime > 0.15f;
        }

        /// <summary>
        /// Specify that the avatar should control the ball.
        /// </summary>
        public override bool IsBallControlled()
        {
            // The answer comes from the "ballControlled" float curve, which counts as set at 0.05
            // or more, and not from possession.
            return IsAnimatorBallControlled();
        }

        public override bool IsControllingBall()
        {
            return m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer).IsTag("ControlBall");
        }

        /// <summary>
        /// Specify that the avatar should control the ball. Used before shoot, pass or stop the ball.
        /// </summary>
        public override void ControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime, bool fromPass, EAction nextAction)
        {
            // Before any ball control the avatar brakes over about 0.1 s and drops to Idle once
            // below the move threshold, so the control animations start from a stand.
            DeccelInTime(0.0f, 0.1f, EMoveType.NormalWithoutTurnBack);
            if (m_RunningSpeed <= c_MoveThreshold)
            {
                m_RunningSpeed = 0.0f;
                SetAnimatorRunningSpeed(m_RunningSpeed);
                SetAnimatorState(EAnimatorState.Idle);
            }

            switch (nextAction)
            {
                case EAction.None: SimpleControlBall(ballPosition, ballFinalPosition, arrivalTime); break;
                case EAction.Pass: PassControlBall(ballPosition, ballFinalPosition, arrivalTime); break;
                case EAction.Shoot: ShootControlBall(ballPosition, ballFinalPosition, arrivalTime); break;
                // Any other next action marks the ball as controlled at once, so
                // ShouldExitControlBall lets the state end.
                default: m_IsControlled = true; break;
            }
        }

        private void EnterInControlBall()
        {
            // Clears the three flags that ShouldExitControlBall combines, so a previous control
            // cannot end the new one early.
            m_IsControlled = false;
            m_CancelControlPass = false;
            m_HasControlled = false;
        }

        private void ExitFromControlBall()
        {
            m_IsControlled = false;
        }

        private void UpdateControlBall()
        {
            // Both flags only ever get set during the state: m_IsControlled latches the animator
            // curve, and m_HasControlled records that the "ControlBall" animation has played at
            // least once.
            m_IsControlled |= IsAnimatorBallControlled();

            var animatorState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
            m_HasControlled |= animatorState.IsTag("ControlBall");
        }

        private bool ShouldExitControlBall()
        {
            // The state ends when control was reached, when MissControlPass cancelled it, or when
            // the avatar has already played the control animation and left it. While that
            // animation is still playing, holding the ball is enough.
            bool shouldSwitch = true;

            var animatorState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
            shouldSwitch &= m_IsControlled;
            shouldSwitch |= m_CancelControlPass;
            if (!animatorState.IsTag("ControlBall"))
            {
                shouldSwitch |= m_HasControlled;
            }
            else
            {
                shouldSwitch |= HasTheBall();
            }

            return shouldSwitch;
        }

        private void SimpleControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime)
        {
            // Ground balls (final height up to 1.0) are controlled with the control animation, and
            // higher balls with a header. When the ball is far off in time, the avatar only turns
            // toward where the ball will land.
            Vector3 goalDir = (ballFinalPosition - Avatar.Position).NormalizedSafe();
            goalDir.y = 0.0f;

            if (ballFinalPosition.y <= 1.0f)
            {
                if (arrivalTime <= c_NormalControlTime)
                {
                    if (Avatar.CurrentSpeed <= 1.0f)
                    {
                        // The animation is started only when the ball is 0.1 to 0.4 s away and the
                        // avatar moves at most 1.0. Closer or faster cases wait for possession
                        // instead.
                        if (arrivalTime >= 0.1f)
                        {
                            SetAnimatorState(EAnimatorState.ControlBall);
                        }
                        else
                        {
                            // Control also counts as done once the ball is half a second late
                            // (arrivalTime at or below -0.5), so a missed ball does not hold the
                            // avatar in this state.
                            m_IsControlled = HasTheBall() || arrivalTime <= -0.5f;
                        }
                    }
                    else
                    {
                        m_IsControlled = HasTheBall() || arrivalTime <= -0.5f;
                    }
                }
                else if (Avatar.CurrentSpeed <= 1.0f)
                {
                    OrientTo(goalDir);
                }
            }
            else if (ballFinalPosition.y > 1.0f)
            {
                // Balls above 1.0 are met with a header once they are within c_HeadControlTime
                // (0.33 s), using the Shoot animator state with the Head shot type.
                if (arrivalTime <= c_HeadControlTime)
                {
                    SetAnimatorShootType(EShootType.Head);
                    SetAnimatorState(EAnimatorState.Shoot);
                }
                else
                {
                    OrientTo(goalDir);
                }

                m_IsControlled = HasTheBall();
            }
            else
            {
                // Reached only when the height is NaN, because both comparisons above fail for
                // NaN.
                m_IsControlled = true;
            }
        }

        private void PassControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime)
        {
            Vector3 goalDir = (m_OpponentGoal.Position - Avatar.Position).NormalizedSafe();
            goalDir = goalDir.NoY();

            // Only ground balls (final height up to 0.1) trigger the pass animation. Any higher
            // ball leaves m_IsControlled unchanged.
            if (ballFinalPosition.y <= 0.1f)
            {
                SetAnimatorState(EAnimatorState.Pass);

                //// do not switch if the malus lost the ball
                m_IsControlled = m_HasTheBall;
                return;
            }
        }

        private void ShootControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime)
        {
            Vector3 goalDir = (m_OpponentGoal.Position - Avatar.Position).NormalizedSafe();
            goalDir = goalDir.NoY();

            // Two frames are taken off the arrival time. With 0.02 s frames, a ball 0.38 s away
            // counts as 0.34 and falls inside the low-volley window of 0.36.
            arrivalTime -= Time.deltaTime * 2;

            // The shot type follows the height where the ball will arrive. Up to 0.1 gives a
            // normal shot. From 0.2 (c_PassMinTime) to 0.67 gives a low volley, above 0.67 up to
            // 1.3 a high volley, and above 1.3 a header. Heights between 0.1 and 0.2 match no
            // branch.
            if (ballFinalPosition.y <= 0.1f)
            {
                Orient(goalDir, 0.1f);
                m_ShootType = EShootType.Normal;
                SetAnimatorShootType(m_ShootType);
                SetAnimatorState(EAnimatorState.Shoot);

                //// do not switch if the malus lost the ball
                m_IsControlled = m_HasTheBall;
                return;
            }
            else if (ballFinalPosition.y >= c_PassMinTime && ballFinalPosition.y <= 0.67f && arrivalTime <= c_LowVolleyControlTime)
            {
                // The foot is chosen at random against UseOfRightFootPercent. A value of 0.7 picks
                // the right foot about 70% of the time.
                float prob = UnityEngine.Random.Range(0.0f, 1.0f);
                if (prob <= Avatar.Stats.UseOfRightFootPercent)
                {
                    m_ShootType = EShootType.VolleyRight;
                    SetAnimatorShootType(m_ShootType);
                    SetAnimatorState(EAnimatorState.Shoot);
                }
                else
                {
                    m_ShootType = EShootType.VolleyLeft;
                    SetAnimatorShootType(m_ShootType);
                    SetAnimatorState(EAnimatorState.Shoot);
                }
                // The arrival height is passed to the animator so the volley blend can match it.
                SetAnimatorBallDirectionY(ballFinalPosition.y);

                //// do not switch if the malus lost the ball
                m_IsControlled = m_HasTheBall;
                return;
            }
            else if (ballFinalPosition.y > 0.67f && ballFinalPosition.y <= 1.3f && arrivalTime <= c_HighVolleyControlTime)
            {
                float prob = UnityEngine.Random.Range(0.0f, 1.0f);
                if (prob <= Avatar.Stats.UseOfRightFootPercent)
                {
                    m_ShootType = EShootType.HighVolleyRight;
                    SetAnimatorShootType(m_ShootType);
                }
                else
                {
                    m_ShootType = EShootType.HighVolleyLeft;
                    SetAnimatorShootType(m_ShootType);
                }
                SetAnimatorBallDirectionY(ballFinalPosition.y);
                SetAnimatorState(EAnimatorState.Shoot);

                //// do not switch if the malus lost the ball
                m_IsControlled = m_HasTheBall;
                return;
            }
            else if (ballFinalPosition.y > 1.3f && arrivalTime <= c_HeadControlTime)
            {
                // The header is set as both the pending m_ShootType and the animator shot type, so
                // Shooted later routes to HeadShoot.
                m_ShootType = EShootType.Head;
                SetAnimatorState(EAnimatorState.Shoot);
                SetAnimatorShootType(EShootType.Head);

                //// do not switch if the malus lost the ball
                m_IsControlled = m_HasTheBall;
                return;
            }
        }

        public override bool IsReadyToPrepareShoot()
        {
            bool ready = true;
            // Shooting requires the ball and no turn-back in progress, matching the preconditions
            // of the pass and dribble checks.
            ready &= m_HasTheBall;
            ready &= !m_TurnBack;
            return ready;
        }

        /// <summary>
        /// Called repeatedly while aiming. Each call stores the latest gauge and target angle for
        /// NormalShoot. Once UpdatePrepareShoot has set m_SlowShoot, each call also slows the
        /// animator to 0.1 until Shoot or leaving PrepareShoot restores 1.0.
        /// </summary>
        public override void PrepareShoot(float angleBetweenDirAndGoalCenter, float gaugePercent)
        {
            SetAnimatorState(EAnimatorState.Shoot);
            m_ShootGaugePercent = gaugePercent;
            m_ShootTargetDelta = angleBetweenDirAndGoalCenter;

            if (m_SlowShoot)
                m_Animator.AnimSpeed = 0.1f;
        }

        private void EnterInPrepareShoot()
        {
            Avatar.DebugAvatar(EAvatarCapacity.PrepareShoot, true);

            // All aiming values start at zero for each new attempt, so a gauge or angle from an
            // earlier shot cannot carry over.
            m_IsReadyForShoot = false;
            m_SlowShoot = false;
            m_ShootTargetDelta = 0.0f;
            m_ShootVerticalTarget = 0.0f;
            m_ShootGaugePercent = 0.0f;
            // The aim is fixed on entry. Avatars facing away from the goal get a sideways
            // orientation and lose the aimed shot for this attempt.
            m_CanShootInTarget = ComputeShootOrientation();

            // Remembers possession at entry. UpdatePrepareShoot keeps the flag raised, and
            // ShouldExitPrepareShoot ends the state once the ball is lost.
            m_HadTheBall = m_HasTheBall;
        }

        private void UpdatePrepareShoot()
        {
            m_HadTheBall |= m_HasTheBall;
            OrientTo(m_ShootOrientation);
            Vector3 currentDir = Avatar.Forward.NoY().NormalizedSafe();
            Vector3 wantedDir = m_ShootOrientation.NoY().NormalizedSafe();

            // The avatar counts as aligned once the angle to the shot direction is within about 26
            // degrees (a dot product of 0.9 or more).
            m_IsReadyForShoot = Vector3.Dot(currentDir, wantedDir) >= 0.9f;

            // The "slowMotion" curve of the windup animation switches on the slowed windup and
            // asks for a camera zoom on the shot.
            if (IsAnimatorSlowMotion())
            {
                m_SlowShoot = true;

                Avatar.SendZoomAtEvent(EZoomAction.Shoot, 3.0f, 0.8f);
            }
        }

        private bool ShouldExitPrepareShoot()
        {
            // The state ends when the avatar is aligned, when the AI reports an incoming pass, or
            // when the ball was held and then lost.
            bool shouldSwitch = true;

            shouldSwitch &= m_IsReadyForShoot;
            shouldSwitch |= Avatar.AiBrain.IsReceivingPass();
            shouldSwitch |= m_HadTheBall && !m_HasTheBall;

            return shouldSwitch;
        }

        // It seem that the goal could be deported from the only shoot cone
        // in this case, the in target shoot is not possible
        private bool ComputeShootOrientation()
        {
            // Sets the cache flag first, so ComputeShootCone reuses this result until Shooted
            // clears it.
            m_ShootInTargetCapacityComputed = true;
            Vector3 goalPos = Avatar.AiBrain.Goal.Position - Avatar.Position;
            float dotCenter = Vector3.Dot(Avatar.Forward.NormalizedSafe(), goalPos.NormalizedSafe());
            // A goal anywhere in the front half (a positive dot product) can be aimed at directly.
            if (dotCenter > 0.0f)
            {
                m_ShootOrientation = goalPos.NormalizedSafe();
                return true;
            }

            Vector3 cross = Vector3.Cross(Avatar.Forward.NormalizedSafe(), goalPos.NormalizedSafe());
            // A goal behind the avatar gives a quarter-turn toward the side the goal is on, as
            // read from the sign of the cross product's y. For example, a goal behind and to the
            // right turns the avatar to its right.
            if (cross.y < 0.0f)
            {
                m_ShootOrientation = Quaternion.AngleAxis(-90.0f, Vector3.up) * Avatar.Forward;
                m_ShootOrientation = m_ShootOrientation.NormalizedSafe();
            }
            else
            {
                m_ShootOrientation = Quaternion.AngleAxis(+90.0f, Vector3.up) * Avatar.Forward;
                m_ShootOrientation = m_ShootOrientation.NormalizedSafe();
            }

            // False makes ComputeShootCone use the base cone and NormalShoot fire forward with a
            // random length.
            return false;
        }

        public override float ComputeShootCone(out Vector3 leftPos, out Vector3 rightPos, out Vector3 topPos, out float accuracy)
        {
            // The cache flag allows ComputeShootCone to be called before PrepareShoot has computed
            // the orientation.
            if (!m_ShootInTargetCapacityComputed)
                m_CanShootInTarget = ComputeShootOrientation();
            if (!m_CanShootInTarget)
            {
                return base.ComputeShootCone(out leftPos, out rightPos, out topPos, out accuracy);
            }

            // avoid divide by zero
            float attack = Mathf.Max(0.1f, Avatar.Stats.Attack);

            // All positions are flattened to the ground, so the post angle and the cone are purely
            // horizontal.
            Vector3 currentPositionNoY = new Vector3(Avatar.Position.x, 0.0f, Avatar.Position.z);
            Vector3 opponentPositionNoY = new Vector3(m_OpponentGoal.Position.x, 0.0f, m_OpponentGoal.Position.z);
            Vector3 postLeftNoY = new Vector3(m_OpponentGoal.LeftPost.x, 0.0f, m_OpponentGoal.LeftPost.z);
            Vector3 postRightNoY = new Vector3(m_OpponentGoal.RightPost.x, 0.0f, m_OpponentGoal.RightPost.z);
            Vector3 opponentPositionForY = new Vector3(opponentPositionNoY.x, m_OpponentGoal.TopPost.y, opponentPositionNoY.z);
            // The height target is the crossbar height divided by Attack. Attack 2 with a bar at
            // 2.4 gives 1.2. NormalShoot later multiplies its vertical component by this value.
            float topTergetDelta = m_OpponentGoal.TopPost.y / attack;

            Vector3 dirLeftPost = postLeftNoY - currentPositionNoY;
            Vector3 dirRightPost = postRightNoY - currentPositionNoY;
            Vector3 dirCenter = opponentPositionNoY - currentPositionNoY;

            // This is the angle between the posts as seen from the avatar, in degrees. It narrows
            // with distance and with the angle of the shot.
            float angleTarget = Mathf.Acos(Vector3.Dot(dirLeftPost.NormalizedSafe(), dirRightPost.NormalizedSafe())) * Mathf.Rad2Deg;
            // The spread is that angle divided by Attack. Posts spanning 20 degrees with Attack 2
            // give 10, so the cone edges lie 5 degrees on each side of the goal centre.
            float leftRightTargetDelta = angleTarget / attack;
            // Example with a 0.02 s frame, Accuracy 0.5 and a spread of 10: 0.02 × 2 × 5 = 0.2.
            // The malus grows with the frame length and the spread, and shrinks with Accuracy.
            float accuracyMalus = Time.deltaTime * (1.0f / Avatar.Stats.Accuracy) * (leftRightTargetDelta * 0.5f);

            m_ShootVerticalTarget = topTergetDelta;
            // m_GoalLeftDir is normalized, so the magnitude factor leaves the half-spread
            // unchanged. leftPos and rightPos are directions from the avatar toward the goal
            // centre, not world points.
            leftPos = Quaternion.AngleAxis(-leftRightTargetDelta * 0.5f * m_GoalLeftDir.magnitude, Vector3.up) * dirCenter;
            rightPos = Quaternion.AngleAxis(leftRightTargetDelta * 0.5f * m_GoalLeftDir.magnitude, Vector3.up) * dirCenter;
            topPos = opponentPositionForY;
            topPos.y = topTergetDelta;
            accuracy = accuracyMalus;
            return angleTarget;
        }

        /// <summary>
        /// Restores normal playback after a slowed windup and hides the debug marker for the shot
        /// preparation.
        /// </summary>
        public override void Shoot()
        {
            m_Animator.AnimSpeed = 1.0f;
            m_SlowShoot = false;
            Avatar.DebugAvatar(EAvatarCapacity.PrepareShoot, false);
        }

        /// <summary>
        /// Fills in the shot parameters for the ball according to the type chosen by PrepareShoot
        /// or ShootControlBall. Any type not listed leaves the ref values as the caller passed
        /// them.
        /// </summary>
        public override void Shooted(ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType)
        {
            if (m_ShootType == EShootType.Normal)
                NormalShoot(ref shootDirection, ref gaugePercent, ref time);

            else if (m_ShootType == EShootType.Head)
                HeadShoot(ref shootDirection, ref gaugePercent, ref time);

            else if (m_ShootType == EShootType.VolleyLeft ||
                        m_ShootType == EShootType.VolleyRight ||
                        m_ShootType == EShootType.HighVolleyLeft ||
                        m_ShootType == EShootType.HighVolleyRight)
                VolleyShoot(ref shootDirection, ref gaugePercent, ref time);

            shootType = m_ShootType;
            // Clearing the cache makes the next ComputeShootCone recompute the orientation from
            // the avatar's new position.
            m_ShootInTargetCapacityComputed = false;
        }

        private bool ShouldExitShoot()
        {
            bool shouldSwitch = true;
            // The Shoot state lasts until the "shooted" curve of the kick animation reaches 0.05,
            // which marks the moment the ball leaves the foot.
            shouldSwitch &= IsAnimatorShooted();
            return shouldSwitch;
        }

        private void EnterInShoot()
        {
        }

        private void ExitFromShoot()
        {
            Avatar.SendZoomCancelEvent(EZoomAction.Shoot);
        }

        private void NormalShoot(ref Vector3 shootDirection, ref float gaugePercent, ref float time)
        {
            Vector3 directionZeroY = Vector3.zero;

            // The gauge is scaled by ShootStrength. A gauge of 0.8 with strength 1.0 stays 0.8.
            gaugePercent = m_ShootGaugePercent * Avatar.Stats.ShootStrength;
            if (m_CanShootInTarget)
            {
                Vector3 currentPositionNoY = new Vector3(Avatar.Position.x, 0.0f, Avatar.Position.z);
                Vector3 opponentPositionNoY = new Vector3(m_OpponentGoal.Position.x, 0.0f, m_OpponentGoal.Position.z);
                Vector3 toTargetDir = opponentPositionNoY - currentPositionNoY;
                // The goal direction is turned by the angle PrepareShoot stored, so the shot can
                // go left or right of the goal centre.
                shootDirection = (Quaternion.AngleAxis(m_ShootTargetDelta, Vector3.up) * toTargetDir);
                // The small offsets keep the flattened vector from being exactly zero, so the
                // normalization below has a direction.
                directionZeroY = new Vector3(shootDirection.x + 0.001f, 0.0f, shootDirection.z + 0.001f);

                // normalize de shootDirection after removing his y
                float lenghtDirection = directionZeroY.magnitude * gaugePercent;
                // The horizontal length is the distance to the goal times the gauge. A goal 20
                // away with a gauge of 0.8 gives 16.
                shootDirection = directionZeroY.normalized * lenghtDirection;
            }
            else
            {
                // Without an aimed shot, the ball goes straight forward with a random length
                // between 10 and 20.
                shootDirection = Avatar.Forward * UnityEngine.Random.Range(c_PassDirAngle, 20.0f);
            }

            // The lift grows faster than the gauge: (g² + g) / 2 gives 0 at 0, 0.375 at 0.5 and 1
            // at 1. It is then scaled by the height target from ComputeShootCone.
            float ball_start_y = ((m_ShootGaugePercent * m_ShootGaugePercent) + m_ShootGaugePercent) / 2.0f;
            shootDirection.y = ball_start_y * m_ShootVerticalTarget;
            // The time is set to the ShootStrength stat itself and does not depend on the
            // distance.
            time = Avatar.Stats.ShootStrength;
        }

        private void HeadShoot(ref Vector3 shootDirection, ref float gaugePercent, ref float time)
        {
            // A header always aims at the goal centre, with the full horizontal distance and no
            // gauge.
            Vector3 CurPositionNoYY = new Vector3(Avatar.Position.x, 0, Avatar.Position.z);
            Vector3 OppGoalPosition = new Vector3(m_OpponentGoal.Position.x, 0, m_OpponentGoal.Position.z);

            Vector3 DirToTarget = OppGoalPosition - CurPositionNoYY;
            shootDirection = (Quaternion.AngleAxis(0, Vector3.up) * DirToTarget);
            shootDirection = shootDirection.NormalizedSafe() * DirToTarget.magnitude;
            // The vertical component aims 0.2 below the crossbar.
            shootDirection.y = m_OpponentGoal.TopPost.y - c_PassMinTime;

            // HeadShootStrength replaces the gauge, and the time is left as the caller passed it.
            gaugePercent = 1.0f * Avatar.Stats.HeadShootStrength;
        }

        private void VolleyShoot(ref Vector3 shootDirection, ref float gaugePercent, ref float time)
        {
            // A volley aims flat at the goal centre and uses the full ShootStrength, ignoring the
            // aiming angle and any height.
            Vector3 currentPositionNoY = new Vector3(Avatar.Position.x, 0, Avatar.Position.z);
            Vector3 opponentNoY = new Vector3(m_OpponentGoal.Position.x, 0, m_OpponentGoal.Position.z);

            Vector3 dirToTarget = opponentNoY - currentPositionNoY;
            shootDirection = (Quaternion.AngleAxis(0, Vector3.up) * dirToTarget);
            shootDirection = shootDirection.NormalizedSafe() * dirToTarget.magnitude;
            shootDirection.y = 0;

            gaugePercent = 1.0f * Avatar.Stats.ShootStrength;
        }

        private bool ShouldExitFinishShoot()
        {
            bool shouldSwitch = true;
            AnimatorStateInfo animatorState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
            // The default end point is 40% of the clip. Headers and normal shots end at once when
            // the avatar is falling, and if the shot animation is no longer playing, the state
            // ends immediately.
            float animEndThreshold = c_NormalControlTime;

            if (animatorState.IsTag("Shoot"))
            {
                switch (m_ShootType)
                {
                    case EShootType.Head:
                        animEndThreshold = 0.66f;
                        if (IsFalling())
                            animEndThreshold = 0;
                        break;
                    case EShootType.VolleyLeft:
                    case EShootType.VolleyRight:
                        animEndThreshold = 0.61f;
                        break;
                    case EShootType.HighVolleyLeft:
                    case EShootType.HighVolleyRight:
                        animEndThreshold = 0.7f;
                        break;
                    case EShootType.Normal:
                        if (IsFalling())
                            animEndThreshold = 0;
                        break;
                }
                // Volleys end at 61%, high volleys at 70% and headers at 66% of their clip. Ending
                // at those points lets the avatar move again before the recovery part of the clip
                // has played.
                shouldSwitch &= animatorState.normalizedTime >= animEndThreshold;
            }

            return shouldSwitch;
        }

        private void EnterInFinishShoot()
        {

        }

        private void ExitFromFinishShoot()
        {
            // The shot type goes back to Normal only after FinishShoot, because
            // ShouldExitFinishShoot still reads it to choose its threshold.
            m_ShootType = EShootType.Normal;
        }

        public override bool IsReadyToPreparePass()
        {
            bool ready = true;
            ready &= m_HasTheBall;
            ready &= !m_TurnBack;
            return ready;
        }

        /// <summary>
        /// May be called repeatedly while aiming. The debug marker moves from the previous receiver
        /// to the new one, and the gauge, receiver and centre flag are overwritten each time.
        /// </summary>
        public override void PreparePass(IAvatar passDestination, float gaugePercent, bool center)
        {
            if (m_PassDestination != null)
                m_PassDestination.DebugAvatar(EAvatarCapacity.PreparePass, false);

            m_PassGaugePercent = gaugePercent;
            m_PassDestination = passDestination;
            m_PassIsCenter = center;

            if (m_PassDestination != null)
                m_PassDestination.DebugAvatar(EAvatarCapacity.PreparePass, true);
        }

        private void EnterInPreparePass()
        {
            // Clears the previous receiver, so a pass with no target chosen during this
            // preparation counts as missed in Passed.
            m_PassDestination = null;
            m_PassGaugePercent = 0.0f;
            m_HadTheBall = m_HasTheBall;
        }

        private void UpdatePreparePass()
        {
            m_HadTheBall |= m_HasTheBall;

            // should stop before pass on the ground
            if (m_RunningSpeed > c_MoveThreshold)
            {
                // A running avatar keeps moving forward while braking toward the move threshold
                // over about 0.9 s, so a ground pass starts almost from a stand.
                Move(Avatar.Forward, EMoveType.NormalWithoutTurnBack);
                DeccelInTime(c_MoveThreshold, 0.9f, EMoveType.NormalWithoutTurnBack);
                SetAnimatorRunningSpeed(m_RunningSpeed);
            }

            // For a targeted, non-centre pass, the avatar turns toward the receiver only while it
            // is not yet facing within about 37 degrees (a dot product of 0.8).
            if (m_PassDestination != null && !m_PassIsCenter)
            {
                Vector3 PassDestinationDir = m_PassDestination.Position - Avatar.Position;
                PassDestinationDir.y = 0.0f;

                float passVisibility = ComputePassVisibility();
                if (passVisibility <= c_PassAngleTolerance)
                    OrientTo(PassDestinationDir.NormalizedSafe());
            }
        }

        private bool ShouldExitPreparePass()
        {
            // With no receiver, the alignment test is skipped and the state may end at once.
            // Otherwise it ends once the avatar faces the receiver, when a pass is incoming, for a
            // centre, or after the ball was lost.
            bool shouldSwitch = true;

            if (m_PassDestination != null)
                shouldSwitch &= ComputePassVisibility() >= c_PassAngleTolerance;

            shouldSwitch |= Avatar.AiBrain.IsReceivingPass();
            shouldSwitch |= m_PassIsCenter;
            shouldSwitch |= m_HadTheBall && !m_HasTheBall;
            
            return shouldSwitch;
        }

        private float ComputePassVisibility()
        {
            // m_PassDestination must be set before this is called. The target direction is
            // normalized, but the forward vector is only flattened, so a tilted avatar gives a
            // slightly smaller value.
            Vector3 PassDestinationDir = m_PassDestination.Position - Avatar.Position;
            PassDestinationDir.y = 0.0f;
            PassDestinationDir = PassDestinationDir.NormalizedSafe();

            Vector3 CurAvatarDir = Avatar.Forward;
            CurAvatarDir.y = 0.0f;

            return Vector3.Dot(PassDestinationDir, CurAvatarDir);
        }

        public override void Pass()
        {
            // Only the debug marker of the receiver changes here. The ball data is produced by
            // Passed.
            if (m_PassDestination != null)
                m_PassDestination.DebugAvatar(EAvatarCapacity.PreparePass, false);
        }

        public override void AskedForPass(IAvatar passSender, float gaugePercent, ref float time, ref Vector3 position, ref Vector3 ballPosition, ref EPassType passType)
        {
            // Runs on the receiver, with passSender being the passer. Normal passes, and any pass
            // while this receiver's team has its shoot special skill active, are played on the
            // ground.
            if (passType == EPassType.Normal
                || (Avatar.Team.SpecialSkillEnabled && Avatar.HasSpecialSkill(EAction.Shoot)))
            {
                GroundPassed(passSender, ref time, ref position, ref ballPosition);
            }
            else
            {
                AirPassed(passSender, gaugePercent, ref time, ref position, ref ballPosition, ref passType);
            }
        }

        public override void Passed(ref IAvatar passDestination, ref Vector3 ballDestination, ref Vector3 receiverPosition, ref float time, ref float gaugePercent, ref EPassType passType)
        {
            // With the shoot special skill active, the pass is forced to be a weak normal pass,
            // whatever gauge and centre choice were prepared.
            if (Avatar.Team != null && Avatar.Team.SpecialSkillEnabled && Avatar.HasSpecialSkill(EAction.Shoot) == true)
            {
                m_PassGaugePercent = 0.1f;
                m_PassIsCenter = false;
            }

            gaugePercent = m_PassGaugePercent;
            passType = m_PassIsCenter ? EPassType.Center : EPassType.Normal;
            receiverPosition = Avatar.Position;
            passDestination = m_PassDestination;
            // The passer's body collider stays off from the release until EnterInFinishPass turns
            // it back on.
            if (c_ColliderOnBody != null)
                c_ColliderOnBody.enabled = false;

            // The receiver fills in time, position, ball destination and possibly a changed pass
            // type through the same ref values.
            if (passDestination != null)
                passDestination.AskedForPass(Avatar, gaugePercent, ref time, ref receiverPosition, ref ballDestination, ref passType);
            else
            {
                passDestination = null;
                receiverPosition = Vector3.zero;
                passType = EPassType.Missed;
                // Without a receiver the pass is Missed, and the ball goes 3 ahead of the catch
                // point.
                MissedPassed(ref ballDestination, ref time);

                if (Avatar.IsGoalKeeper())
                {
                    // A goalkeeper's missed pass is raised to 1.5, then the whole destination (a
                    // world position, including y) is scaled by a random 1 to 4, and z is capped
                    // at 0.
                    ballDestination.y = 1.5f;
                    ballDestination *= UnityEngine.Random.Range(1.0f, 4.0f);
                    ballDestination.z = Mathf.Min(ballDestination.z, 0.0f);
                }
            }
        }

        private void MissedPassed(ref Vector3 ballDestination, ref float time)
        {
            // c_NormalControlTime serves here as a speed threshold of 0.4. Above it the time is 2
            // divided by the speed, so 5 gives 0.4 s. Otherwise the time is 0.5 s.
            if (Avatar.CurrentSpeed > c_NormalControlTime)
                time = 2.0f / Avatar.CurrentSpeed;
            else
                time = 0.5f;

            ballDestination = Avatar.CatchPosition + Avatar.Forward * 3.0f;
        }

        private void GroundPassed(IAvatar passSender, ref float time, ref Vector3 position, ref Vector3 ballPosition)
        {
            Vector3 currentPos = passSender.Position;
            position = Avatar.Position;
            float distance = 0.0f;
            // A receiver running faster than 1.0 is led by 0.2 s of its run when the distance is
            // measured.
            if (Avatar.AiBrain.AvatarControlled.IsMoving() && Avatar.CurrentSpeed > 1.0f)
                distance = (Avatar.Position + Avatar.Forward * Avatar.CurrentSpeed * c_PassMinTime - currentPos).magnitude;
            else
                distance = (Avatar.Position - currentPos).magnitude;

            // The ball speed is PassStrength, plus the sender's own speed when it runs faster than
            // 1.0. For example, a distance of 10 with strength 15 from a stand takes about 0.67 s.
            if (passSender.AiBrain.AvatarControlled.IsMoving() && passSender.CurrentSpeed > 1.0f)
                time = distance / (passSender.CurrentSpeed + passSender.Stats.PassStrength);
            else
                time = distance / passSender.Stats.PassStrength;

            // A moving receiver's pickup point is pushed ahead by its speed times the flight time,
            // capped at 3. Speed 4 over 0.67 s gives about 2.67.
            if (Avatar.AiBrain.AvatarControlled.IsMoving() && Avatar.CurrentSpeed > 1.0f)
                position = Avatar.Position + Avatar.Forward * Mathf.Min(Avatar.CurrentSpeed * time, 3.0f);
            else
                position = Avatar.Position;

            // The receiver's point is clamped into the field before the pass offset is added, and
            // the ball point is clamped again afterwards.
            position = Avatar.AiBrain.Field.ClampPositionInField(position, 1.0f);
            ballPosition = position + Metegol.Ai.Avatar.ReceivePass.GetPassOffset(Avatar, passSender);
            ballPosition = Avatar.AiBrain.Field.ClampPositionInField(ballPosition);
        }

        private void AirPassed(IAvatar passSender, float gaugePercent, ref float time, ref Vector3 position, ref Vector3 ballPosition, ref EPassType passType)
        {
            Vector3 direction = Vector3.zero;
            Vector3 goalDir = Vector3.zero;
            float height = 0.0f;

            position = Avatar.Position;

            // The base time is 0.35 s for a running receiver and 1.0 s otherwise. Each branch
            // below then raises it to at least its control window.
            if (Avatar.AiBrain.AvatarControlled.IsMoving() && Avatar.CurrentSpeed > 1.0f)
                time = 0.35f;
            else
                time = 1.0f;


            // The gauge is weighted by frame length against a 0.016 s frame. At 0.032 s frames the
            // 0.06 limit is reached by a gauge of 0.03.
            float gaugeMalus = Time.deltaTime / 0.016f;
            // A very weak gauge turns the aerial request into a ground pass, and the type is
            // changed back to Normal for the caller.
            if (gaugePercent * gaugeMalus <= 0.06f)
            {
                passType = EPassType.Normal;
                GroundPassed(passSender, ref time, ref position, ref ballPosition);
                return;
            }
            else if (gaugePercent <= c_MoveThreshold)
            {
                // Gauges up to 0.3 give a header pass at head height, with the ball placed 0.24
                // toward this receiver's AI goal.
                goalDir = (Avatar.AiBrain.Goal.Position - Avatar.Position).NoY().NormalizedSafe() * 0.24f;
                if (Avatar.AiBrain.AvatarControlled.IsMoving() && Avatar.CurrentSpeed > 1.0f)
                    direction = Avatar.Forward * Avatar.CurrentSpeed * time;

                // The running lead uses the time before this floor. A running receiver ends with
                // 0.35 s here, a standing one keeps 1.0 s.
                time = Mathf.Max(time, c_HeadControlTime);
                height = Avatar.Team.TeamEnum == ETeam.PinkGang ? c_PinkGangHeadHeight : c_NormalHeadHeight;
            }
            else if (gaugePercent <= 0.6f)
            {
                // Gauges up to 0.6 give a low volley. The ball lands 0.35 toward the sender at a
                // random height between 0.3 and 0.67, the same band ShootControlBall accepts for a
                // low volley.
                goalDir = (passSender.Position - Avatar.Position).NoY().NormalizedSafe() * 0.35f;
                if (Avatar.AiBrain.AvatarControlled.IsMoving() && Avatar.CurrentSpeed > 1.0f)
                    direction = Avatar.Forward * Avatar.CurrentSpeed * time;

                time = Mathf.Max(time, c_LowVolleyControlTime);
                height = UnityEngine.Random.Range(c_MoveThreshold, 0.67f);
            }
            else
            {
                // Stronger gauges give a high volley 1.5 toward the sender at 1.2, inside the 0.67
                // to 1.3 band of ShootControlBall.
                goalDir = (passSender.Position - Avatar.Position).NoY().NormalizedSafe() * 1.5f;
                if (Avatar.AiBrain.AvatarControlled.IsMoving() && Avatar.CurrentSpeed > 1.0f)
                    direction = Avatar.Forward * Avatar.CurrentSpeed * time;

                time = Mathf.Max(time, c_HighVolleyControlTime);
                height = Avatar.Team.TeamEnum == ETeam.PinkGang ? c_PinkGangHighVolleyHeight : c_NormalHighVolleyHeight;
            }

            // The receiver point is clamped only if it lies outside the field, while the ball
            // point is always clamped after its height is set.
            position = Avatar.Position + direction;
            if (Avatar.AiBrain.Field.IsOutOfField(position))
                position = Avatar.AiBrain.Field.ClampPositionInField(position, 1.0f);
            ballPosition = position + goalDir;
            ballPosition.y = height;
            ballPosition = Avatar.AiBrain.Field.ClampPositionInField(ballPosition);
        }

        private bool ShouldExitPass()
        {
            bool shouldSwitch = true;
            // A normal pass ends on the "passed" curve and a centre on the "centered" curve. Each
            // curve counts only for its own pass kind.
            shouldSwitch &= (!m_PassIsCenter && IsAnimatorPassed());
            shouldSwitch |= (m_PassIsCenter && IsAnimatorCentered());
            return shouldSwitch;
        }

        private void EnterInPass()
        {

        }

        private void UpdatePass()
        {
            // Without a receiver the avatar keeps its current facing. The Pass animator state is
            // applied again each frame, which writes to the animator only if something changed it.
            Vector3 passDestination = Avatar.Forward;
            if (m_PassDestination != null)
                passDestination = (m_PassDestination.Position - Avatar.Position).NormalizedSafe();

            OrientTo(passDestination);
            SetAnimatorState(EAnimatorState.Pass);
        }

        private bool ShouldExitFinishPass()
        {
            bool shouldSwitch = false;

            AnimatorStateInfo animatorState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
            // The follow-through may be cut short at a point that depends on the clip: almost at
            // once while running, at 43% from a stand, and at 27% for the hand variant. This check
            // never asks to leave before one of those tags is playing.
            shouldSwitch |= (animatorState.IsTag("PassRun") && animatorState.normalizedTime >= 0.0001f);
            shouldSwitch |= (animatorState.IsTag("PassIdle") && animatorState.normalizedTime >= 0.43f);
            shouldSwitch |= (animatorState.IsTag("PassHand") && animatorState.normalizedTime >= 0.27f);

            return shouldSwitch;
        }

        private void EnterInFinishPass()
        {
            // Turns the passer's collider back on, after Passed turned it off.
            if (c_ColliderOnBody != null)
                c_ColliderOnBody.enabled = true;
        }

        private void ExitFromFinishPass()
        {

        }

        public override void MissControlPass()
        {
            // Lets ShouldExitControlBall end the control state even though the ball was never
            // controlled.
            m_CancelControlPass = true;
        }

        // Tackle
        public override bool IsReadyToTackle()
        {
            // A tackle needs the avatar to be free of a turn-back and without the ball.
            bool ready = true;
            ready &= m_TurnBack == false;
            ready &= m_HasTheBall == false;
            return ready;
        }

        public override bool IsTackling()
        {
            return m_IsTackling;
        }

        public override bool IsTackleDangerous()
        {
            // A tackle is dangerous during every animator transition, and otherwise during the
            // first 30% (c_MoveThreshold used as a fraction) of a clip tagged "Tackle".
            if (m_IsTackling)
            {
                if (m_Animator.IsInTransition(c_AnimatorDefaultLayer))
                    return true;

                AnimatorStateInfo animatorState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
                if (IsAnimatorRunning())
                {
                    return animatorState.IsTag("Tackle") && animatorState.normalizedTime >= 0.0f && animatorState.normalizedTime <= c_MoveThreshold;
                }
                else
                {
                    return animatorState.IsTag("Tackle") && animatorState.normalizedTime >= 0.0f && animatorState.normalizedTime <= c_MoveThreshold;
                }
            }

            return false;
        }

        public override Vector3 GetTacklePositionOffest()
        {
            Vector3 offset = Vector3.zero;

            // When the animator speed is above 0.5, the tackle point is moved 0.2 forward and 0.2
            // to the right.
            if (IsAnimatorRunning())
            {
                offset += Avatar.Forward * c_PassMinTime;
                offset += Avatar.Transform.right * c_PassMinTime;
            }

            return offset;
        }

        public override void Tackle(Vector3 direction)
        {
            // The direction is flattened and normalized before it is applied directly, so the
            // avatar faces the target at once with no smooth turn.
            direction.y = 0;
            direction = direction.NormalizedSafe();
            Avatar.Transform.forward = direction;
        }

        private void EnterInTackle()
        {
            // The flag is set before the animation starts, so IsTacklingDangerous counts the
            // transition into the tackle.
            m_IsTackling = true;
            SetAnimatorState(EAnimatorState.Tackle);
            SetControlType(EInterceptionType.Tackle);
        }

        private bool ShouldExitTackle()
        {
            bool shouldSwitch = true;

            // The tackle normally lasts half of its clip. The test below also lets a tackle that
            // won the ball end as soon as the animator has left the tackle state.
            AnimatorStateInfo animatorState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);

            float animEndThreshold = 0.5f;
            shouldSwitch &= (animatorState.IsTag("Tackle") && animatorState.normalizedTime >= animEndThreshold);

            // Can stop a tackle if the ball was caught during the tackle
            if (m_HasTheBall && !m_Animator.IsInTransition(c_AnimatorDefaultLayer) && !animatorState.IsTag("Tackle"))
                shouldSwitch = true;

            return shouldSwitch;
        }

        public override bool IsReadyToDribble()
        {
            // Dribbling has the same preconditions as shooting and passing: the ball is held and
            // no turn-back is running.
            bool ready = true;
            ready &= !m_TurnBack; 
            ready &= m_HasTheBall;
            return ready;
        }

        public override bool IsDribbling()
        {
            return m_IsDribbling;
        }

        public override void FallOnContact(Vector3 direction)
        {
            SetAnimatorState(EAnimatorState.FallOnContact);
            float dot = Vector3.Dot(direction.NormalizedSafe(), Avatar.Forward);
            // The sign says whether the hit came from in front or behind. Mathf.Sign returns 1 for
            // zero, so a hit exactly from the side counts as from the front.
            SetAnimatorFallDirection((int)Mathf.Sign(dot));
        }

        private void EnterInFallOnContact()
        {
            
        }

        private bool ShouldExitFallOnContact()
        {
            bool shouldSwitch = true;
            AnimatorStateInfo animatorState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
            // The fall must be past 80% (c_PassAngleTolerance used as a fraction) and one of the
            // six fall clips must be playing on layer 0. The clip names cover the male and female
            // variants.
            shouldSwitch &= (animatorState.IsTag("FallOnContact") && animatorState.normalizedTime >= c_PassAngleTolerance);
            shouldSwitch &= (IsPlayingAnimation("FallBackCrushing", 0) || IsPlayingAnimation("FallBackCrushing_Woman", 0) ||
                IsPlayingAnimation("FallBack", 0) || IsPlayingAnimation("FallBack_Woman", 0) ||
                IsPlayingAnimation("FallFront", 0) || IsPlayingAnimation("FallFront_Woman", 0));

            return shouldSwitch;
        }

        public override bool IsFalling()
        {
            // Both the fall and its recovery count. CanOrient uses the recovery tag to allow
            // turning again late in the getting-up clip.
            AnimatorStateInfo animatorState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
            return animatorState.IsTag("FallOnContact") || animatorState.IsTag("FallOnContactEnd");
        }

        public override bool IsProjectable()
        {
            bool bResult = false;

            // A transition named "toFall" counts as projectable before the fall clip itself
            // starts. Otherwise the "projectable" curve decides.
            if (m_Animator.IsInTransition(c_AnimatorDefaultLayer))
                bResult = m_Animator.animator.GetAnimatorTransitionInfo(c_AnimatorDefaultLayer).IsUserName("toFall");

            return bResult || IsAnimatorProjectable();
        }

        public override void MarkTheFoul()
        {
            // The gesture starts only when CanMarkTheFoul is set. Starting it again resets the 1.5
            // s timer.
            if (CanMarkTheFoul)
            {
                m_IsMarkingTheFoul = true;
                SetAnimatorMarkTheFoul(true);
                m_TimeFromMarkingTheFoul = 0.0f;
            }
        }

        public override bool IsMarkingTheFoul()
        {
            if (m_IsMarkingTheFoul)
            {
                // The gesture plays on the left-arm layer, and the avatar counts as marking only
                // once the cycle state is reached.
                AnimatorStateInfo animatorState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorLeftArmLayer);
                return animatorState.IsTag("MarkTheFoulCycle");
            }
            return false;
        }

        private void UpdateMarkTheFoul()
        {
            if (m_IsMarkingTheFoul)
            {
                // The arm layer is forced to full weight while marking, and the timer ends the
                // gesture after c_MarkTheFoulTime (1.5 s).
                m_Animator.AnimatorCpmt.SetLayerWeight(c_AnimatorLeftArmLayer, 1.0f);
                m_TimeFromMarkingTheFoul += Time.deltaTime;
                if (m_TimeFromMarkingTheFoul > c_MarkTheFoulTime)
                {
                    m_IsMarkingTheFoul = false;
                    SetAnimatorMarkTheFoul(false);
                }
            }

            // After the gesture, the layer weight falls over the first quarter of the
            // "markTheFoulToIdle" transition. At 0.1 into it the weight is 0.6.
            if (m_Animator.animator.IsInTransition(c_AnimatorLeftArmLayer) && !m_IsMarkingTheFoul)
            {
                AnimatorTransitionInfo transitionInfo = m_Animator.animator.GetAnimatorTransitionInfo(c_AnimatorLeftArmLayer);
                if (transitionInfo.IsUserName("markTheFoulToIdle"))
                {
                    m_Animator.AnimatorCpmt.SetLayerWeight(c_AnimatorLeftArmLayer, 1.0f - (transitionInfo.normalizedTime / 0.25f));
                }
            }
        }

        private void EnterInPrepareSpecialSkill()
        {

        }

        private void EnterInSpecialSkill()
        {

        }

        private void EnterInFinishSpecialSkill()
        {

        }

        public override void Vanish()
        {
            // Hides the avatar's effect on the scene: the transfer idle plays, gravity is off and
            // the three meshes cast no shadows. ExitFromVanish undoes each of these.
            SetAnimatorIdleType(EIdleType.Transfert);
            SetAnimatorState(EAnimatorState.Idle);

            Avatar.rigidbody.useGravity = false;
            if (c_BodyRenderer != null)
                c_BodyRenderer.castShadows = false;
            if (c_HeadRenderer != null)
                c_HeadRenderer.castShadows = false;
            if (c_HairRenderer != null)
                c_HairRenderer.castShadows = false;
        }

        private bool ShouldExitVanish()
        {
            // This check never asks to leave Vanish, and the same holds for Stun and Curtsy, so
            // leaving them does not depend on this component.
            return false;
        }

        private void ExitFromVanish()
        {
            // Restores gravity and shadows. The renderer null checks match the optional lookups in
            // the constructor.
            Avatar.rigidbody.useGravity = true;
            if (c_BodyRenderer != null)
                c_BodyRenderer.castShadows = true;
            if (c_HeadRenderer != null)
                c_HeadRenderer.castShadows = true;
            if (c_HairRenderer != null)
                c_HairRenderer.castShadows = true;
        }

        public override void Stun()
        {
            // Stun and Curtsy are idle variants. The animator state stays Idle, and only the idle
            // type parameter changes.
            SetAnimatorIdleType(EIdleType.Tired);
            SetAnimatorState(EAnimatorState.Idle);
        }

        private bool ShouldExitStun()
        {
            return false;
        }

        public override void Curtsy()
        {
            SetAnimatorIdleType(EIdleType.Curtsy);
            SetAnimatorState(EAnimatorState.Idle);
        }

        private bool ShouldExitCurtsy()
        {
            return false;
        }

        public override void PlayAnimation(EAnimatorState animState)
        {
            SetAnimatorState(animState);
        }

        public override bool IsPlayingAnimation(string animationClipName, int indexLayer)
        {
            // Looks for an exact clip-name match among the clips currently playing on the given
            // layer. An empty result gives false.
            AnimationInfo[] animationsInfos = m_Animator.GetCurrentAnimationClipState(indexLayer);
            for (int i = 0; i < animationsInfos.Length; ++i)
            {
                if (animationsInfos[i].clip.name == animationClipName)
                {
                    return true;
                }
            }

            return false;
        }

        public override void SelectPlayer(bool select)
        {
            // The fader is looked up once in the constructor, and the null checks leave selection
            // and colour as no-ops when it is missing.
            if (m_HumanControllerFader != null)
                m_HumanControllerFader.Activate(select);
        }

        public override void SetControllerColor(Color controllerColor)
        {
            if (m_HumanControllerFader != null)
                m_HumanControllerFader.SetColor(controllerColor);
        }

        public override bool CanOrient()
        {
            // Turning needs the base permission and no pause. While getting up, it is allowed only
            // past 53% of the recovery clip, and during the fall itself it stays permitted unless
            // the base forbids it.
            bool bResult = base.CanOrient();

            bResult &= (m_IsPaused == false);

            if (bResult && IsFalling())
            {
                AnimatorStateInfo State = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
                if (State.IsTag("FallOnContactEnd"))
                    bResult = State.normalizedTime > 0.53f;
            }

            return bResult;
        }

        public override object[] Pause(object layer)
        {
            // Returns the previous playback speed in an array, then freezes the animator. Resume
            // expects that same array back.
            List<object> Result = new List<object>();
            Result.Add(m_Animator.AnimSpeed);
            m_Animator.AnimSpeed = 0.0f;
            m_IsPaused = true;

            return Result.ToArray();
        }

        public override void Resume(object[] param, object layer)
        {
            // A null argument leaves the avatar paused. Otherwise the stored speed is restored,
            // including a slowed windup of 0.1.
            if (param == null)
                return;
            m_IsPaused = false;
            m_Animator.AnimSpeed = (float)param[0];
        }

        private void OrientTo(Vector3 direction)
        {
            // The turn rate comes from the rotation constants (2π or 3π per second) scaled by
            // frame time and easiness. Without the ball, a 0.02 s frame and easiness 1 give about
            // 0.126.
            float rotation = m_HasTheBall ? c_RotationSpeedWithBall : c_RotationSpeedWithoutBall;

            // easiness and malus/handicap
            Orient(direction, rotation * Time.deltaTime * Avatar.Stats.MoveEasiness * Avatar.MoveEasinessCoef);
        }

        private void Accel(float acceleration, float speedMax, EMoveType moveType)
        {
            // The speed climbs by acceleration × frame time up to speedMax, for example 0.5 to
            // 0.54 with acceleration 2 at 0.02 s.
            m_RunningSpeed = Mathf.Clamp(m_RunningSpeed + acceleration * Time.deltaTime, 0.0f, speedMax);
            // A floor of about 0.2 applies even when speedMax is lower, so a wanted speed of 0.1
            // still gives about 0.2.
            if (m_RunningSpeed < 0.20000002f)
                m_RunningSpeed = 0.20000002f;

            if (moveType == EMoveType.Backwalk)
                SetAnimatorRunningSpeed(-m_RunningSpeed);
            else
                SetAnimatorRunningSpeed(m_RunningSpeed);
        }

        private void Deccel(float acceleration, float speedMin, EMoveType moveType)
        {
            // Clamped to [speedMin, 1.0], so a sprint speed above 1.0 falls straight to 1.0 on the
            // first deceleration.
            m_RunningSpeed = Mathf.Clamp(m_RunningSpeed - acceleration * Time.deltaTime, speedMin, 1.0f);
            {
                if (moveType == EMoveType.Backwalk)
                    SetAnimatorRunningSpeed(-m_RunningSpeed);
                else
                    SetAnimatorRunningSpeed(m_RunningSpeed);
            }
        }

        private void DeccelInTime(float speedMin, float deltaTime, EMoveType moveType)
        {
            // The rate is set so that the whole gap would close in deltaTime at the current frame
            // rate. Each call therefore removes the share frameTime / deltaTime of the remaining
            // gap: 20% at 0.02 s frames over 0.1 s, so 1.0 becomes 0.8.
            float acceleration = (m_RunningSpeed - speedMin) / deltaTime;
            Deccel(acceleration, speedMin, moveType);
        }

        private void ManageIdle()
        {
            // Smooths the "idleReady" blend toward a target. With the ball the target is 0.
            // Without it, the target alternates between a low value (0 to 0.45, held 1 to 3 s) and
            // a high value (0.55 to 1, held 3 to 7 s).
            float wanted = 0.0f;
            if (HasTheBall())
                wanted = 0.0f;

            else
            {
                m_IdleReadyTimer += Time.deltaTime;
                // Both the hold time and the target start at 0, so the first call picks a high
                // target.
                if (m_IdleReadyTimer > m_IdleReadyTime)
                {
                    m_IdleReadyTimer = 0.0f;
                    if (m_IdleReadyWanted > 0.5f)
                    {
                        m_IdleReadyTime = UnityEngine.Random.Range(1.0f, 3.0f);
                        m_IdleReadyWanted = UnityEngine.Random.Range(0.0f, 0.45f);
                    }
                    else
                    {
                        m_IdleReadyTime = UnityEngine.Random.Range(3.0f, 7.0f);
                        m_IdleReadyWanted = UnityEngine.Random.Range(0.55f, 1.0f);
                    }
                }
                wanted = m_IdleReadyWanted;
            }
            // Each call closes 8% of the gap. From 0 toward 0.8 the first step gives 0.064.
            m_IdleReady += ((wanted - m_IdleReady) * 0.08f);
            SetAnimatorIdleReady(m_IdleReady);
        }

        private void ManageSprint(ref float wantedSpeed)
        {
            // A sprint adds SprintSpeedBonus with no upper clamp until SprintMaxTime has passed.
            // The timer is then reset, so the cooldown counts from the end of the sprint.
            if (m_Sprint)
            {
                if (Time.time - m_SprintTimer > Avatar.Stats.SprintMaxTime)
                {
                    m_Sprint = false;
                    m_SprintTimer = Time.time;
                }
                else
                    wantedSpeed += Avatar.Stats.SprintSpeedBonus;
            }
            else
            {
                // A new sprint needs input above 1.05, an elapsed cooldown and m_CanSprint. Input
                // at or below 1.05 sets m_CanSprint again.
                if (wantedSpeed > 1.05f)
                {
                    if (Time.time - m_SprintTimer > Avatar.Stats.SprintCooldownTime && m_CanSprint)
                    {
                        m_Sprint = true;

                        // c_ContinuousSprint is true, so m_CanSprint is not cleared here and
                        // holding the stick can start a new sprint after each cooldown.
                        if (!c_ContinuousSprint)
                            m_CanSprint = false;

                        m_SprintTimer = Time.time;
                    }
                }
                else
                    m_CanSprint = true;

                // Outside a sprint the speed is capped at 1.0, which removes the part of the stick
                // range above 1.0.
                wantedSpeed = Mathf.Min(wantedSpeed, 1.0f);
            }
        }

        private void ManageAccelAndDecel(ref float wantedSpeed, EMoveType moveType)
        {
            float acceleration = Avatar.Acceleration;
            // For Normal moves, the speed snaps to the target whenever it is below the target or
            // less than one frame's acceleration above it. Speed-ups are therefore instant, and
            // small slow-downs too: 0.9 toward 0.85 with acceleration 5 at 0.02 s jumps straight
            // to 0.85.
            if (moveType == EMoveType.Normal && m_RunningSpeed - wantedSpeed < acceleration * Time.deltaTime)
            {
                m_RunningSpeed = wantedSpeed;
                SetAnimatorRunningSpeed(m_RunningSpeed);
            }
            else
            {
                // The other move types ramp up to the target. A ramp down goes toward 0 at the
                // full rate rather than stopping at the target.
                if (m_RunningSpeed < wantedSpeed)
                    Accel(acceleration, wantedSpeed, moveType);
                else
                    Deccel(acceleration, 0.0f, moveType);
            }
        }

        /// <summary>
        /// Blend between Idle and running state before blend into Run.
        /// </summary>
        /// <returns></returns>
        private float GetRunningSpeedForBlendTree(float runningSpeed)
        {
            // Maps the range from c_MoveThreshold to 1 onto 0 to 1. The value 0.3 becomes 0, 0.65
            // becomes 0.5 and 1.0 stays 1.0. InitGoal asserts the threshold is not 1, which would
            // make the divisor zero.
            runningSpeed -= c_MoveThreshold;
            runningSpeed /= (1.0f - c_MoveThreshold);
            runningSpeed = Mathf.Max(runningSpeed, 0.0f);
            return runningSpeed;
        }

        public override void SetAnimatorState(EAnimatorState state)
        {
            // Every request is logged, but the animator integer is written only when the state
            // changes.
            JalbeVio.Logger.Log("Animation", Avatar.GameObject.name + " - Avatar::SetAnimatorState: " + state);
            if (m_CurrentAnimatorState != state)
            {
                m_CurrentAnimatorState = state;
                m_Animator.SetInteger(c_Animator_StateVar, (int)m_CurrentAnimatorState);
            }
        }

        private bool IsAnimatorRunning()
        {
            // Counts as running when the animator speed is above 0.5. A backward walk gives a
            // negative value and never counts.
            return m_Animator.GetFloat(c_Animator_RunningSpeedVar) > 0.5f;
        }

        private void SetAnimatorRunningSpeed(float runningSpeed)
        {
            m_Animator.SetFloat(c_Animator_RunningSpeedVar, runningSpeed);
        }

        private void SetAnimatorTurnBack(bool turnBack)
        {
            m_Animator.SetBool(c_Animator_TurnBackVar, turnBack);
        }

        private void SetAnimatorHasBall(bool hasBall)
        {
            m_Animator.SetBool(c_Animator_HasBallVar, hasBall);
        }

        private void SetAnimatorShootType(EShootType shootType)
        {
            m_Animator.SetInteger(c_Animator_ShootTypeVar, (int)shootType);
        }

        private void SetAnimatorStrafe(EMoveType moveType)
        {
            // Strafing is sent as -1 for left, 1 for right and 0 for every other move type.
            if (moveType == EMoveType.StrafeLeft)
                m_Animator.SetInteger(c_Animator_StrafeVar, -1);
            else if (moveType == EMoveType.StrafeRight)
                m_Animator.SetInteger(c_Animator_StrafeVar, 1);
            else
                m_Animator.SetInteger(c_Animator_StrafeVar, 0);
        }

        private void SetAnimatorIdleType(EIdleType idleType)
        {
            m_Animator.SetInteger(c_Animator_IdleTypeVar, (int)idleType);
        }

        private bool IsAnimatorSlowMotion()
        {
            // All the curve readers share the 0.05 threshold, so small blending residues of a
            // curve do not count as set.
            return m_Animator.GetFloat(c_Animator_SlowMotionVar) >= 0.05f;
        }

        private bool IsAnimatorShooted()
        {
            return m_Animator.GetFloat(c_Animator_ShootedVar) >= 0.05f;
        }

        private bool IsAnimatorPassed()
        {
            return m_Animator.GetFloat(c_Animator_PassedVar) >= 0.05f;
        }

        private bool IsAnimatorCentered()
        {
            return m_Animator.GetFloat(c_Animator_CenteredVar) >= 0.05f;
        }

        private bool IsAnimatorBallControlled()
        {
            return m_Animator.GetFloat(c_Animator_BallControlledVar) >= 0.05f;
        }

        private bool IsAnimatorProjectable()
        {
            return m_Animator.GetFloat(c_Animator_ProjectableVar) >= 0.05f;
        }

        private void SetAnimatorBallDirectionY(float ballDirectionY)
        {
            m_Animator.SetFloat(c_Animator_BallDirectionYVar, ballDirectionY);
        }

        private void SetAnimatorBallDirectionZ(float ballDirectionZ)
        {
            m_Animator.SetFloat(c_Animator_BallDirectionZVar, ballDirectionZ);
        }

        private void SetAnimatorMarkTheFoul(bool markTheFoul)
        {
            m_Animator.SetBool(c_Animator_MarkTheFoulVar, markTheFoul);
        }

        private void SetAnimatorIdleReady(float idleReady)
        {
            m_Animator.SetFloat(c_Animator_IdleReadyVar, idleReady);
        }

        private void SetAnimatorFallDirection(int fallDirection)
        {
            m_Animator.SetInteger(c_Animator_FallDirectionVar, fallDirection);
        }

        private void SetControlType(EInterceptionType interceptionType)
        {
            m_Animator.SetInteger(c_Animator_ControlTypeVar, (int)interceptionType);
        }

        private void InitMecanim()
        {
            // Sets the fixed avatar height and starts the animator in the None state. The first
            // SetAnimatorState always writes, because m_CurrentAnimatorState starts at Count.
            m_Animator = Avatar.Animator;
            m_RunningSpeed = 0.0f;
            m_TurnBack = false;
            {
                Avatar.Height = c_Height;
            }

            // Dediques animator state to the Avatar
            m_Animator.SetStateReference("animatorState", "animatorPreviousState");
            SetAnimatorRunningSpeed(0.0f);
            // None is used here instead of Idle, so the first Idle request from Reset or
            // UpdateIdle is a real change that gets written.
            SetAnimatorState(EAnimatorState.None);
            SetAnimatorTurnBack(false);
            SetAnimatorHasBall(false);
        }

        private void InitGoal(GoalME goal)
        {
            // The goal's forward direction is fixed as world -Z, and the left direction is derived
            // from it. Only its unit length is used, in ComputeShootCone.
            m_OpponentGoal = goal;
            m_GoalForwardDir = -Vector3.forward;
            m_GoalLeftDir = Vector3.Cross(Vector3.up, m_GoalForwardDir).NormalizedSafe();

            // c_MoveThreshold = 1.0f, this will highly risk a "divide by 0" exception
            JalbeVio.Scene.CheckAssertion(c_MoveThreshold != 1.0f, "c_MoveThreshold equals 1.0f, this will highly risk a 'divide by 0' exception");
        }

        private void InitSpecialSkills()
        {
            // Every special-skill child starts inactive. A missing container is skipped without
            // error.
            Transform specialSkills = Finder.FindTransform(Avatar.Transform, "SpecialSkills", false);
            if (specialSkills != null)
            {
                foreach (Transform specialSkill in specialSkills)
                    specialSkill.gameObject.SetActive(false);
            }
        }

        private void InitDribbles()
        {
            // The dribble children are also deactivated at startup, in the same way as the special
            // skills.
            Transform dribbles = Finder.FindTransform(Avatar.Transform, "Dribbles", false);
            if (dribbles != null)
            {
                foreach (Transform dribble in dribbles)
                    dribble.gameObject.SetActive(false);
            }
        }

        #endregion

        //// --- PROPERTIES -------------------------------------------------------------------------
        public override Vector3 CatchPosition { get { return c_DummyBallConstraint.position; } }
        /// <summary>
        /// The hand and catch points read the bones found in the constructor with the non-required
        /// lookup flag.
        /// </summary>
        public override Vector3 LeftHandPosition { get { return c_LeftHandDummy.position; } }
        public override Vector3 RightHandPosition { get { return c_RightHandDummy.position; } }
        public override EAnimatorState AnimatorState { get { return m_CurrentAnimatorState; } }
        /// <summary>
        /// The foul gesture is started by MarkTheFoul only while this is true.
        /// </summary>
        public override bool CanMarkTheFoul { get { return m_CanMarkTheFoul; } set { m_CanMarkTheFoul = value; } }

        //// ---- const -------
        public const float c_HeadControlTime = 0.33f;
        /// <summary>
        /// Control windows in seconds before arrival. The same values serve as minimum flight times
        /// in AirPassed, so a planned aerial pass always leaves the receiver time to react.
        /// </summary>
        public const float c_LowVolleyControlTime = 0.36f;
        public const float c_HighVolleyControlTime = 0.5f;

        /// <summary>
        /// Shared threshold of 0.3. It is used as the stop speed, the start of the run blend, the
        /// header-pass gauge limit, the end of the dangerous tackle window and the lower bound of
        /// the low-volley height.
        /// </summary>
        private const float c_MoveThreshold = 0.3f;
        /// <summary>
        /// The dot product of -0.7 corresponds to an angle of about 134 degrees between the stick
        /// and the facing.
        /// </summary>
        private const float c_TurnBackThreshold = -0.7f;
        
        /// <summary>
        /// Layer 0 carries locomotion and actions. Layer 1 carries only the left-arm foul gesture,
        /// whose weight is driven by code.
        /// </summary>
        private const int c_AnimatorDefaultLayer = 0;
        private const int c_AnimatorLeftArmLayer = 1;

        private const float c_ShootRotateAngleMax = Mathf.PI / 2.0f;
        private const float c_PassDirAngle = 10.0f;

        private const float c_Height = 1.195f;
        private const float c_RotationSpeedWithoutBall = Mathf.PI * 2;     // 360° par second
        private const float c_RotationSpeedWithBall = Mathf.PI * 3;     // 540° par second
        /// <summary>
        /// Together with c_RotationSpeedBonusEnd this places the end of the turn bonus at 4.9. With
        /// a factor of 0.5 the bonus reaches 1.5 times at a standstill.
        /// </summary>
        private const float c_MaxInstantSpeed = 9.8f/*m/s*/;
        private const float c_RotationSpeedBonusEnd = 0.5f;
        private const float c_RotationSpeedBonusFactor = 0.5f;

        /// <summary>
        /// Used as a time (0.4 s), as a speed threshold in MissedPassed and as the default end
        /// point of FinishShoot.
        /// </summary>
        private const float c_NormalControlTime = 0.4f;
        private const float c_MarkTheFoulTime = 1.5f;
        /// <summary>
        /// Used as 0.2 in several units: a time lead, a tackle offset, the distance below the
        /// crossbar for a header and the lowest volley height.
        /// </summary>
        private const float c_PassMinTime = 0.2f;
        /// <summary>
        /// A dot product of 0.8 corresponds to about 37 degrees. It is also used as the 80% point
        /// in ShouldExitFallOnContact.
        /// </summary>
        private const float c_PassAngleTolerance = 0.8f;
        /// <summary>
        /// Both team variants currently hold equal values, so the team check in AirPassed gives the
        /// same height either way.
        /// </summary>
        private const float c_NormalHeadHeight = 1.5f;
        private const float c_PinkGangHeadHeight = 1.5f;
        private const float c_NormalHighVolleyHeight = 1.2f;
        private const float c_PinkGangHighVolleyHeight = 1.2f;
        //// --- attributes -------------------------------------------------------------------------

        private readonly Transform c_DummyBallConstraint;
        /// <summary>
        /// The hand and body references are read-only and set only in the constructor. Any of them
        /// is null when its bone or mesh is missing.
        /// </summary>
        private readonly Transform c_LeftHandDummy;
        private readonly Transform c_RightHandDummy;

        private readonly Renderer c_BodyRenderer;
        private readonly Renderer c_HeadRenderer;
        private readonly Renderer c_HairRenderer;

        private readonly Collider c_ColliderOnBody;

        /// <summary>
        /// Starting at Count, a value different from every state the code sends, makes the first
        /// SetAnimatorState call write to the animator.
        /// </summary>
        private EAnimatorState m_CurrentAnimatorState = EAnimatorState.Count;

        /// <summary>
        /// Cleared on every state entry and read by IsReadyToMove.
        /// </summary>
        private bool m_CancelLastOperation;

        private Mecanimator m_Animator = null;

        private GoalME m_OpponentGoal = null;

        private Vector3 m_GoalForwardDir = Vector3.zero; // Normalized
        private Vector3 m_GoalLeftDir = Vector3.zero;  // Normalized

        private float m_InstantSpeed = 0.0f;    // This one is computed and used as output to let others knows
        // it would be too dangerous to use current velocity as we are using animations which change velocity
        // discretly for a long period of time, so this input would appear non-continuous as it would have some value
        // set by animations and some other by ourself. So we cannot use it as input source.

        private float m_RunningSpeed = 0.0f; // Between 0.0f & 1.0f
        /// <summary>
        /// Set by Move when a turn-back starts and cleared by UpdateMove, Idle or Reset. It blocks
        /// readiness for idle, shot, pass, tackle and dribble.
        /// </summary>
        private bool m_TurnBack = false;
        /// <summary>
        /// Latched during PrepareShoot and PreparePass to detect a loss of the ball while aiming.
        /// </summary>
        private bool m_HadTheBall = false;
        private bool m_HasTheBall = false;
        private bool m_IsTackling = false;
        private bool m_IsDribbling = false;

        /// <summary>
        /// Shot state. It is reset on each PrepareShoot entry, filled in by PrepareShoot and
        /// ComputeShootCone, and read by NormalShoot.
        /// </summary>
        private bool m_IsReadyForShoot = false;
        private float m_ShootGaugePercent = 0.0f;
        private bool m_SlowShoot = false;
        private float m_ShootTargetDelta = 0.0f;
        private float m_ShootVerticalTarget = 0.0f;
        private Vector3 m_ShootOrientation = Vector3.zero;
        /// <summary>
        /// Cache flag for ComputeShootOrientation. It is cleared by Shooted so each shot recomputes
        /// the orientation.
        /// </summary>
        private bool m_ShootInTargetCapacityComputed = false;
        private bool m_CanShootInTarget = true;
        private EShootType m_ShootType = EShootType.Normal;

        /// <summary>
        /// Starting at -1 lets the avatar catch the ball from the first frame, because the
        /// real-time difference already exceeds 0.15.
        /// </summary>
        private float m_LastDropTime = -1.0f;

        /// <summary>
        /// Pass state. It is reset on each PreparePass entry, set by PreparePass, and read by
        /// Passed and the PreparePass checks.
        /// </summary>
        private IAvatar m_PassDestination = null;
        private float m_PassGaugePercent = 0.0f;
        private bool m_PassIsCenter = false;

        private bool m_Sprint = false;
        /// <summary>
        /// The large negative start means the first sprint is available as soon as the game time
        /// plus 99.9 exceeds SprintCooldownTime.
        /// </summary>
        private float m_SprintTimer = -99.9f;
        /// <summary>
        /// A mutable field despite the c_ prefix. While it stays true, ManageSprint never clears
        /// m_CanSprint.
        /// </summary>
        private bool c_ContinuousSprint = true;
        private bool m_CanSprint = true;

        /// <summary>
        /// Control flags, reset by EnterInControlBall and combined by ShouldExitControlBall.
        /// </summary>
        private bool m_IsControlled = false;
        private bool m_HasControlled = false;
        private bool m_CancelControlPass = false;

        /// <summary>
        /// State of the foul gesture, advanced each state update by UpdateMarkTheFoul.
        /// </summary>
        private bool m_IsMarkingTheFoul = false;
        private float m_TimeFromMarkingTheFoul = 0.0f;
        private bool m_CanMarkTheFoul = true;

        /// <summary>
        /// Current blend value, hold time, elapsed time and target of the idle fidget driven by
        /// ManageIdle.
        /// </summary>
        private float m_IdleReady = 0.0f;
        private float m_IdleReadyTime = 0.0f;
        private float m_IdleReadyTimer = 0.0f;
        private float m_IdleReadyWanted = 0.0f;

        /// <summary>
        /// Each vector holds (min, max) along one ground axis, taken from the field bounds in the
        /// constructor.
        /// </summary>
        private Vector2 m_FieldLimitX = Vector2.zero;
        private Vector2 m_FieldLimitZ = Vector2.zero;

        /// <summary>
        /// Set by Pause and cleared by Resume. CanOrient refuses every turn while it is set.
        /// </summary>
        private bool m_IsPaused = false;

        //// Animator variables
        private readonly int c_Animator_StateVar = -1;
        /// <summary>
        /// Parameter ids default to -1 and are replaced in the constructor, which readonly allows.
        /// </summary>
        private readonly int c_Animator_RunningSpeedVar = -1;
        private readonly int c_Animator_TurnBackVar = -1;
        private readonly int c_Animator_HasBallVar = -1;
        private readonly int c_Animator_SlowMotionVar = -1;
        private readonly int c_Animator_ShootedVar = -1;
        private readonly int c_Animator_PassedVar = -1;
        private readonly int c_Animator_CenteredVar = -1;
        private readonly int c_Animator_ShootTypeVar = -1;
        private readonly int c_Animator_StrafeVar = -1;
        private readonly int c_Animator_BallControlledVar = -1;
        private readonly int c_Animator_BallDirectionYVar = -1;
        private readonly int c_Animator_BallDirectionZVar = -1;
        private readonly int c_Animator_IdleTypeVar = -1;
        private readonly int c_Animator_MarkTheFoulVar = -1;
        private readonly int c_Animator_FallDirectionVar = -1;
        private readonly int c_Animator_ProjectableVar = -1;
        private readonly int c_Animator_ControlTypeVar = -1;
        private readonly int c_Animator_IdleReadyVar = -1;

        /// <summary>
        /// Found among the avatar's children in the constructor. It drives selection highlighting
        /// and the controller colour.
        /// </summary>
        private HumanControllerFader m_HumanControllerFader = null;
    }
}
