/*
 * Turns a human player's stick and button input into offensive actions for the controlled avatar:
 * passes, shots and dribbles. Pass and shoot share one charge gauge: while a button is held, frame
 * time builds up in m_GaugeTimer and each held frame re-aims the action. The action fires on
 * release, or on its own when the gauge reaches its maximum, after which a desarm flag stops the
 * release from firing it again. Pass targets are found by scoring teammates on their angle to the
 * stick and on how well their relative distance matches the gauge fill, or, near the opponent goal
 * by a sideline, from a center zone. Kick-off and receive-pass contexts hand the button to AI
 * states, and a free kick passes automatically if the player waits too long.
 */
using UnityEngine;
using System.Collections.Generic;
using Foosball.Avatar;
using JalbeVio;
using MelvoNia;
using MelvoNia.Constants;
using Constants = MelvoNia.Constants;

using MelvoNia.HumanPlayer;

namespace Foosball.HumanPlayer
{
    /// <summary>
    /// Builds on BaseController, whose m_Controllable, m_LastAxis, m_RestrictionContext and CanDo
    /// checks are used throughout but are not declared here.
    /// </summary>
    public class OffensiveController : BaseController
    {
        /// <summary>
        /// None means no pass type has been chosen for the current charge yet. Normal aims along
        /// the stick direction. Center picks a teammate from the field's center zone.
        /// </summary>
        private enum EPassType
        {
            None = -1,
            Normal,
            Center
        }

        #region Parameters

        /// <summary>
        /// Teammates farther away than this are never pass candidates in
        /// GetAvatarPassToInDirection.
        /// </summary>
        private const float c_PassDistanceMax = 30f;
        private const float c_PassDistanceMin = 3f;

        /// <summary>
        /// Seconds the button must be held to fill the gauge, at which point the action fires by
        /// itself. A pass fills in 0.35 s and a shot in 0.9 s.
        /// </summary>
        private const float c_MaxGaugeTimeForPass = 0.35f;
        private const float c_MaxGaugeTimeForShoot = 0.9f;

        /// <summary>
        /// Thresholds used by CheckPassType. The vertical one is a fraction of the goal-to-goal
        /// length measured from the opponent goal. The horizontal one is a fraction of the
        /// sideline-corner-to-goal vector.
        /// </summary>
        private const float c_CenterZoneHorizontal = 0.32f;
        private const float c_CenterZoneVertical = 0.15f;

        private const float c_CenterSqrMinDistance = 25f;

        /// <summary>
        /// Seconds a free kick may wait before Update passes on its own.
        /// </summary>
        private const float c_ContextWaitingTime = 10f;

        #endregion

        /// <summary>
        /// Which action currently owns the shared gauge. Pass or Shoot claims it on its first
        /// charging frame, and it goes back to None when that action fires, so the other button
        /// cannot charge in the meantime.
        /// </summary>
        protected EGaugeUsedBy m_GaugeUsedBy = EGaugeUsedBy.None;
        /// <summary>
        /// Seconds the owning button has been held. Dividing it by the matching max time gives the
        /// fill fraction.
        /// </summary>
        protected float m_GaugeTimer;

        /// <summary>
        /// Set when the gauge fired the action automatically at max. The next release edge then
        /// skips firing and clears the flag.
        /// </summary>
        protected bool m_NeedToDesarmGaugeShoot;
        protected bool m_NeedToDesarmGaugePass;

        private EPassType m_PassType = EPassType.None;

        /// <summary>
        /// Set only on a press edge and cleared on release, so a button that is held without a
        /// press edge being seen never charges the gauge.
        /// </summary>
        protected bool m_GaugeShootEngaged;
        protected bool m_GaugePassEngaged;

        /// <summary>
        /// Free-kick auto-pass countdown in seconds. Any value at or below zero means it is
        /// inactive.
        /// </summary>
        private float m_ContextRestrictionTime = -1f;
        
        /// <summary>
        /// Teammate chosen during the current pass charge. It is cleared after every pass and is
        /// read as a fallback in GetAvatarPassToInDirection.
        /// </summary>
        private IAvatar m_AvatarSelectedForPass;

        /// <summary>
        /// Minimum dot product between the aim direction and the unit direction to a teammate; the
        /// default 0.5 allows a 60° half-angle. The constructor may replace it from config, which
        /// is allowed for a readonly field.
        /// </summary>
        private readonly float c_PassConeAngle = 0.5f;
        bool c_Consider360;

        /// <summary>
        /// Aim offset inside the shoot cone. It is passed to PrepareShoot on each charging frame
        /// and reset on a press edge and after each shot.
        /// </summary>
        private float m_ShootTargetDelta;


        #region Constructors

        public OffensiveController(MelvoNia.HumanPlayer.HumanPlayer<IAvatar, Team.ITeam> humanPlayer) : base(humanPlayer)
        {
            // The "PassConeAngle" value is read only when the game config resolves to a
            // ConfigFile; otherwise the default cone stays.
            ConfigFile gameConfig = Singleton<ConfigManager>.Instance.GetConfigFile(Constants.Game.EConfigFile.Game) as ConfigFile;

            if (gameConfig != null)
            {
                c_PassConeAngle = gameConfig.GetPropertyAsFloat("PassConeAngle" );
            }
        }

        #endregion

        #region General methods

        /// <summary>
        /// Runs the free-kick countdown. On the single frame where it drops to zero or below, it
        /// passes to the teammate nearest a point 5 units ahead of the controllable, trying without
        /// goalkeepers first and then with them. The 0.1 gauge fraction asks for a short pass.
        /// </summary>
        public override void Update()
        {
            base.Update();

            // The check on the next line passes only on the frame the countdown crosses zero,
            // because afterwards the value stays at or below zero until RestrictToContext or
            // ButtonA changes it.
            if (m_ContextRestrictionTime > 0.0f)
            {
                m_ContextRestrictionTime -= Time.deltaTime;

                if (m_ContextRestrictionTime <= 0.0f)
                {
                    if (m_Controllable != null)
                    {
                        IAvatar receiver = GetClosestAvatarInFrontOfControllable(5.0f, false);
                        if (receiver == null) {
                            receiver = GetClosestAvatarInFrontOfControllable(5.0f, true);
                        }
                        m_Controllable.PreparePass(receiver, 0.1f, false);
                        m_Controllable.Pass();
                    }
                }
            }
        }

        /// <summary>
        /// FreeKick starts the countdown, and the other listed contexts cancel it. Any context not
        /// listed leaves the countdown as it was.
        /// </summary>
        public override void RestrictToContext(HumanPlayer.EContext context)
        {
            base.RestrictToContext(context);

            switch (context)
            {
                case HumanPlayer.EContext.KickOff:
                case HumanPlayer.EContext.ReceivePass:
                case HumanPlayer.EContext.FreeKickWait:
                case HumanPlayer.EContext.NoInput:
                case HumanPlayer.EContext.AllInput:
                    m_ContextRestrictionTime = -1f;
                    break;

                case HumanPlayer.EContext.FreeKick:
                    m_ContextRestrictionTime = c_ContextWaitingTime;
                    break;
            }
        }

        /// <summary>
        /// Looking is switched off on every call. It is switched back on only when moving is
        /// forbidden but orienting is allowed and the stick points at a teammate, so the avatar
        /// turns to face that possible receiver.
        /// </summary>
        public override void MoveAxis(Vector3 axis)
        {
            if (!IsControllerValid()) {
                return;
            }

            base.MoveAxis(axis);
            m_Controllable.Vehicle.LookEnabled = false;

            if (!CanDo(HumanPlayer.ECommand.Move) && CanDo(HumanPlayer.ECommand.Orient)) {
                IAvatar playerPointedTo = PossiblePassTarget(m_Controllable);
                if (playerPointedTo != null) {
                    m_Controllable.Vehicle.LookEnabled = true;
                    m_Controllable.Vehicle.LookDir = (playerPointedTo.Position-m_Controllable.Position).NormalizedSafe();
                }
            }

            // While dribbling, the stick steers the dribble on every axis update.
            if (Controllable.IsDribbling()) {
                Controllable.Dribble(axis.NormalizedSafe());
            }
        }

        #endregion

        #region Buttons override

        /// <summary>
        /// Pass button. A fresh press while a free-kick countdown is running cancels the automatic
        /// pass, so the player's own charged pass replaces it.
        /// </summary>
        public override void ButtonA(bool pressed, bool transit)
        {
            if (!IsControllerValid()) {
                return;
            }

            if (!CanDo(HumanPlayer.ECommand.Pass)) {
                return;
            }

            if (m_ContextRestrictionTime > 0.0f && pressed && transit) {
                m_ContextRestrictionTime = -1f;
            }

            Pass(pressed, transit);
        }

        /// <summary>
        /// Shoot button, used only when the Shoot command is allowed.
        /// </summary>
        public override void ButtonB(bool pressed, bool transit)
        {
            if (!IsControllerValid()) {
                return;
            }

            if (!CanDo(HumanPlayer.ECommand.Shoot)) {
                return;
            }

            Shoot(pressed, transit);
        }

        /// <summary>
        /// A dribble starts only on the press edge, in the last stick direction. Holding or
        /// releasing the button does nothing.
        /// </summary>
        public override void ButtonX(bool pressed, bool transit)
        {
            if (!IsControllerValid()) {
                return;
            }

            if (!CanDo(HumanPlayer.ECommand.Dribble)) {
                return;
            }

            if (pressed && transit) {
                m_Controllable.Dribble(m_LastAxis.NormalizedSafe());
            }
        }

        #endregion

        #region Pass action

        /// <summary>
        /// Returns null while the stick is idle (squared length up to 0.0001). A fixed gauge of
        /// 0.75 favours the candidates whose distance is about three quarters of the way from the
        /// nearest to the farthest. With candidates at 5, 10 and 15, the normalized values 0, 0.5
        /// and 1 score 0.75, 0.25 and 0.25, and the first lowest one, at 10, wins.
        /// </summary>
        public IAvatar PossiblePassTarget(IAvatar passer)
        {
            if (m_LastAxis.sqrMagnitude > 0.0001f) {
                return GetAvatarPassToInDirection(passer, m_LastAxis.NormalizedSafe(), 0.75f);
            }
            return null;
        }

        /// <summary>
        /// Pass gauge state machine. A press edge arms it, each held frame charges and re-aims, and
        /// the pass fires on release or when the gauge is full.
        /// </summary>
        private void Pass(bool pressed, bool transit)
        {
            // Only a press edge arms the gauge, and any non-pressed call disarms it.
            if (pressed && !m_GaugePassEngaged)
            {
                if (transit) {
                    m_GaugePassEngaged = true;
                }
            }
            else if (!pressed) {
                m_GaugePassEngaged = false;
            }

            // During kick-off or a reserved receive-pass, those handlers use up the input and no
            // gauge charging happens.
            if (KickOff(pressed, transit)) {
                return;
            }

            if (ReceivePass(pressed, transit)) {
                return;
            }

            if (m_Controllable != null && pressed && m_GaugePassEngaged && !m_NeedToDesarmGaugePass)
            {
                // A pass may not charge while a shot owns the gauge.
                if (m_GaugeUsedBy == EGaugeUsedBy.None || m_GaugeUsedBy == EGaugeUsedBy.Pass)
                {
                    m_GaugeUsedBy = EGaugeUsedBy.Pass;

                    m_GaugeTimer += Time.deltaTime;

                    // UpdatePassType must run before PreparePass, because PreparePass branches on
                    // m_PassType.
                    UpdatePassType();
                    PreparePass();

                    // At a steady 60 fps this takes about 21 held frames (21 × 1/60 s ≈ 0.35 s),
                    // after which the pass fires and the desarm flag is set.
                    if (m_GaugeTimer >= c_MaxGaugeTimeForPass)
                    {
                        Pass();
                        m_NeedToDesarmGaugePass = true;
                    }
                }
            }

            // On the release edge the pass fires unless it already fired at max. Clearing the flag
            // here readies the next press.
            if (!pressed && transit) {
                if (!m_NeedToDesarmGaugePass) {
                    Pass();
                }

                m_NeedToDesarmGaugePass = false;
            }
        }
    
        #endregion

        #region Shoot action

        /// <summary>
        /// Shoot gauge, structured like Pass, but the aim is steered or randomized and the fill
        /// fraction goes to PrepareShoot.
        /// </summary>
        private void Shoot(bool pressed, bool transit)
        {
            // True when the pressed state and the engaged flag disagree, so a release clears the
            // flag only if it was set.
            bool needChange = !pressed != !m_GaugeShootEngaged;

            if (pressed && !m_GaugeShootEngaged)
            {
                if (transit) {
                    m_GaugeShootEngaged = true;
                }
            }
            else if (!pressed && needChange) {
                m_GaugeShootEngaged = false;
            }

            // In a receive-pass context, a press tells the AI receive state (plain pass or center)
            // to shoot on arrival instead of charging a gauge.
            if (m_RestrictionContext == HumanPlayer.EContext.ReceivePass && pressed && transit) {
                if(m_Controllable.AiBrain.CurrentState is Ai.Avatar.ReceivePass) {
                    ((Ai.Avatar.ReceivePass)m_Controllable.AiBrain.CurrentState).ChooseShoot();
                }
                else if(m_Controllable.AiBrain.CurrentState is Ai.Avatar.ReceiveCenter) {
                    ((Ai.Avatar.ReceiveCenter)m_Controllable.AiBrain.CurrentState).ChooseShoot();
                }

                return;
            }

            // Each new press starts a shot with centered aim and no leftover desarm.
            if (pressed && transit) {
                m_NeedToDesarmGaugeShoot = false;
                m_ShootTargetDelta = 0f;
            }

            if (m_Controllable != null && pressed && m_GaugeShootEngaged && !m_NeedToDesarmGaugeShoot) {
                if (m_GaugeUsedBy == EGaugeUsedBy.None || m_GaugeUsedBy == EGaugeUsedBy.Shoot) {
                    m_GaugeUsedBy = EGaugeUsedBy.Shoot;

                    m_GaugeTimer += Time.deltaTime;

                    // A zero stick stays zero, so normal steering leaves the aim unchanged on
                    // frames without stick input.
                    Vector3 lastWithVertical = m_LastAxis;
                    if (lastWithVertical.sqrMagnitude > 0f)
                    {
                        lastWithVertical = lastWithVertical.NormalizedSafe();
                    }

                    // With the special skill, a random aim is drawn on every held frame instead of
                    // the stick steering the aim.
                    if (Controllable.Team.SpecialSkillEnabled && Controllable.HasSpecialSkill(Constants.Game.EAction.Shoot)) {
                        ComputeSpecialSkillShootDirection(lastWithVertical);
                    }
                    else {
                        ComputeNormalShootDirection(lastWithVertical);
                    }

                    // The fill fraction is clamped to 1. For example, 0.45 s held gives 0.45 / 0.9
                    // = 0.5.
                    m_Controllable.PrepareShoot(m_ShootTargetDelta, Mathf.Min(m_GaugeTimer / c_MaxGaugeTimeForShoot, 1.0f));

                    if (m_GaugeTimer >= c_MaxGaugeTimeForShoot) {
                        Shoot();
                        m_NeedToDesarmGaugeShoot = true;
                    }
                }
            }

            // The release fires the shot unless it already fired automatically.
            if (!pressed && transit) {
                if (!m_NeedToDesarmGaugeShoot) {
                    Shoot();
                }

                m_NeedToDesarmGaugeShoot = false;
            }
        }

        #endregion

        /// <summary>
        /// Fires the prepared pass and resets all pass-charge state, including the type and target,
        /// so the next charge starts from None. The BallInPlay event is sent even when no
        /// controllable exists.
        /// </summary>
        private void Pass()
        {
            if (m_Controllable != null) {
                m_Controllable.Pass();
            }

            m_GaugeTimer = 0.0f;
            m_AvatarSelectedForPass = null;
            m_GaugeUsedBy = EGaugeUsedBy.None;
            m_PassType = EPassType.None;

            Singleton<NotifierManager>.Instance.ForceSendEvent(Constants.Event.EEvent.BallInPlay);
        }

        /// <summary>
        /// Fires the prepared shot and releases the gauge. Unlike Pass it does not touch pass-type
        /// state or send an event.
        /// </summary>
        private void Shoot()
        {
            if (m_Controllable != null) {
                m_Controllable.Shoot();
            }

            m_GaugeTimer = 0.0f;
            m_GaugeUsedBy = EGaugeUsedBy.None;
            m_ShootTargetDelta = 0f;
        }

        #region PassCheck

        #region PassType

        /// <summary>
        /// Decides between Center and Normal from field position on the ground plane (y is
        /// ignored). Position relative to the opponent goal is projected onto the goal-to-goal
        /// axis. For example, with the opponent goal at x = -50 and the own goal at x = 50, an
        /// avatar at x = -40 gives 10 × 100 / 10000 = 0.1, which is under 0.15, so the horizontal
        /// test runs.
        /// </summary>
        private EPassType CheckPassType()
        {
            IAvatar controllable = m_Controllable;
            Field.IField field = ((DataTable)m_HumanPlayer.DataTable).Field;
            Field.GoalFB goalOwn = m_Controllable.Team.OwnGoal;
            Field.GoalFB goalOpp = m_Controllable.Team.OpponentGoal;

            Vector3 fieldLength;
            Vector3 controllablePosition;

            fieldLength= goalOwn.Position - goalOpp.Position;
            fieldLength.y = 0f;

            controllablePosition = controllable.Position - goalOpp.Position;
            controllablePosition.y = 0f;

            float zoneVerPercentage = Vector3.Dot(fieldLength, controllablePosition) / fieldLength.sqrMagnitude;
            if (zoneVerPercentage < c_CenterZoneVertical)
            {
                Vector3 topLeftCorner;
                Vector3 bottomRightCorner;
                Vector3 topRightCorner;
                Vector3 bottomLeftCorner;
                Vector3 goalPos;
                Vector3 minusDistanceFromSideline = Vector3.zero;
                Vector3 fieldPosition = Vector3.zero;

                // Two corners come from the field transforms, and the other two are made by
                // swapping x between them.
                topLeftCorner = field.BottomLeftCorner.position;
                topLeftCorner.y = 0f;
                bottomRightCorner = field.TopRightCorner.position;
                bottomRightCorner.y = 0f;
                topRightCorner = bottomRightCorner;
                topRightCorner.x = topLeftCorner.x;
                bottomLeftCorner = topLeftCorner;
                bottomLeftCorner.x = bottomRightCorner.x;

                goalPos = goalOpp.Position;
                goalPos.y = 0f;

                // The sign of z picks the sideline, and the goal's side picks which corner on it
                // is the reference. At exactly z = 0 both vectors stay zero, the division gives
                // NaN, the comparison fails and the result is Normal.
                if (controllable.Position.z < 0) //left side
                {
                    if ((goalOpp.IsLeftSide))
                    {
                        minusDistanceFromSideline = goalPos - topLeftCorner;
                        fieldPosition = controllable.Position - topLeftCorner;
                    }
                    else
                    {
                        minusDistanceFromSideline = goalPos - bottomLeftCorner;
                        fieldPosition = controllable.Position - bottomLeftCorner;
                    }

                }
                else if (controllable.Position.z > 0) //right side
                {
                    if ((goalOpp.IsLeftSide))
                    {
                        minusDistanceFromSideline = goalPos - topRightCorner;
                        fieldPosition = controllable.Position - topRightCorner;

                    }
                    else
                    {
                        minusDistanceFromSideline = goalPos -bottomRightCorner;
                        fieldPosition = controllable.Position - bottomRightCorner;
                    }
                }
                minusDistanceFromSideline.y  = 0f;
                fieldPosition.y = 0f;

                // This is the fraction of the corner-to-goal vector covered by the avatar's
                // projection. Values under 0.32 mean the avatar is still near the corner end.
                float zoneHorPercentage = Vector3.Dot(minusDistanceFromSideline, fieldPosition) / minusDistanceFromSideline.sqrMagnitude;
                if (zoneHorPercentage < c_CenterZoneHorizontal)
                {
                    return EPassType.Center;
                }
            }

            return EPassType.Normal;
        }

        #endregion

        /// <summary>
        /// Scores teammates inside the aim cone and distance limits. It runs up to three passes
        /// with minimum pass distances of 3, 1 and -1, and retries while no target was found or the
        /// target is a goalkeeper. A direction that is close to zero is replaced by the passer's
        /// forward vector.
        /// </summary>
        private IAvatar GetAvatarPassToInDirection(IAvatar passer, Vector3 direction, float gaugePercentage)
        {
            float avatarMinDist = -1, avatarMaxDist = -1, bestMatch = -1;
            IAvatar avatarPassTo = null, closestAvatar = null;

            IAvatar[] avatarsToAnalyze = passer.Team.Avatars;

            List<IAvatar> list = new List<IAvatar>();
            List<float> angles = new List<float>();
            List<float> distances = new List<float>();

            if (direction.sqrMagnitude < 0.01f) {
                direction = passer.Forward;
            }
            direction = direction.NormalizedSafe();

            float minPassDistance = 5f;

            while((avatarPassTo == null || avatarPassTo.IsGoalKeeper()) && minPassDistance >= 1f)
            {
                minPassDistance -= 2f;

            foreach (IAvatar avatar in avatarsToAnalyze)
            {
                if (avatar == passer) {
                    continue;
                }

                if (avatar.IsTackling()) {
                    continue;
                }

                if (avatar.IsTurningBack()) {
                    continue;
                }

                if (avatar.IsFalling() || avatar.IsPerformingAction() || avatar.IsVanished() || avatar.IsStunned()) {
                    continue;
                }

                Vector3 passDir = avatar.Position - passer.Position;
                float passDistance = passDir.magnitude;

                if (passDistance > 0.0001f) {
                        passDir = passDir.NormalizedSafe();
                }

                // Both vectors are unit length, so this is the cosine of the angle between them: 1
                // is dead ahead and 0.5 is 60° off.
                float angle = Vector3.Dot(direction, passDir);

                if (angle >= c_PassConeAngle && passDistance <= c_PassDistanceMax && passDistance >= minPassDistance)
                {
                    angles.Add(angle);
                    distances.Add(passDistance);
                    list.Add(avatar);

                    if (avatarMinDist < 0 || avatarMinDist > passDistance) {
                        avatarMinDist = passDistance;
                    }

                    if (avatarMaxDist < 0 || avatarMaxDist < passDistance) {
                        avatarMaxDist = passDistance;
                    }
                }
                else if(c_Consider360)
                {
                        if (bestMatch < angle)
                        {
                            bestMatch = angle;
                            closestAvatar = avatar;
                        }
                    }
                }

                // With two or more candidates at different distances, each distance is normalized
                // between the nearest and the farthest, and the candidate whose value is closest
                // to the gauge fraction wins. Goalkeepers are skipped here.
                if (list.Count > 1 && (avatarMaxDist - avatarMinDist) > 0.0001f)
                {
                    IAvatar avatar = null;
                    float passDistance = 0f;
                    float passPercentage = 0f;
                    float pcDelta = 0f;
                    float bestPcDelta = -1f;

                    for (int i = 0; i < list.Count; i++)
                    {
                        avatar = list[i];

                        if (avatar.IsGoalKeeper())
                            continue;

                        passDistance = distances[i];
                        passDistance -= avatarMinDist;
                        passDistance /= (avatarMaxDist - avatarMinDist);
                        pcDelta = Mathf.Abs(passDistance - gaugePercentage);
                        passPercentage = angles[i];

                        // Candidates aimed very precisely get their delta shrunk by 0.85 × (2 −
                        // dot). For example, with gauge 0.5: A at normalized 0 with dot 0.95
                        // scores 0.5 × 0.85 × 1.05 ≈ 0.446, B at normalized 1 with dot 0.6 scores
                        // 0.5, and A wins.
                        if (passPercentage > 0.85f) {
                            pcDelta *= 0.85f*(2f-passPercentage);
                        }

                        if (bestPcDelta < 0f || pcDelta < bestPcDelta)
                        {
                            bestPcDelta = pcDelta;
                            avatarPassTo = avatar;
                        }
                    }
                }
            else if(list.Count>0)
            {
                // A single candidate, or several at the same distance, gives the first one even if
                // it is a goalkeeper, which lets the outer loop retry with a smaller minimum
                // distance.
                avatarPassTo = list[0];
            }
                else if(c_Consider360)
                {
                    avatarPassTo = closestAvatar;

                    if (avatarPassTo == null)
                    {
                        Logger.Log("Error", "OffensiveController.GetAvatarPassToInDirection: avatarPassTo == null");
                        avatarPassTo = m_AvatarSelectedForPass;
                    }
                }

                // The third pass, run with a minimum of -1, is the last.
                if (minPassDistance <= 0f) {
                    break;
                }

            }
            return avatarPassTo;
        }

        /// <summary>
        /// Picks a center-pass receiver from the teammates that the field reports in its center
        /// zone, or in its cross-back zone, relative to the penalty spot the code selects.
        /// Tackling, turning and falling teammates and the controllable itself are dropped, and
        /// distances are normalized as in the directional search. Returns null when no candidate
        /// remains.
        /// </summary>
        private IAvatar GetAvatarInCenterZone(float gaugePercentage, bool crossBack)
        {
            float dist, distMax = -1, distMin = -1, bestMatch = -1;
            List<float> distances = new List<float>();
            List<IAvatar> holder = new List<IAvatar>();
            List<IAvatar> foundList = new List<IAvatar>();

            Field.IField field = ((DataTable)m_HumanPlayer.DataTable).Field;

            IAvatar avatarToPassTo = null;

            // zOffset is -1 when the controllable is at positive z and +1 otherwise, so it points
            // toward the other half across the field width.
            float zOffset = m_Controllable.Transform.position.z > 0f ? -1.0f : 1.0f;

            Transform opponentGoalLine = field.LeftPenaltySpot;

            if (m_Controllable.IsLeftSide)
                opponentGoalLine = field.RightPenaltySpot;

            if (crossBack)
                field.GetAvatarsInCenterZoneForCrossBack(opponentGoalLine, m_Controllable.Team.Avatars, foundList);
            else
                field.GetAvatarsInCenterZone(opponentGoalLine, m_Controllable.Team.Avatars, foundList, zOffset);

            foreach (IAvatar avatar in foundList) 
            {
                if (avatar == m_Controllable || avatar.IsTackling() || avatar.IsTurningBack() || avatar.IsFalling())
                    continue;

                Vector3 passDir = avatar.Position - m_Controllable.Position;
                float passDistance = passDir.magnitude;

                if (passDistance > 0.0001f)
                    passDir = passDir.NormalizedSafe();

                if (distMax < 0 || distMax < passDistance)
                    distMax = passDistance;

                if (distMin < 0 || distMin > passDistance)
                    distMin = passDistance;

                holder.Add(avatar);
                distances.Add(passDistance);
            }   

            // Selection runs only when the candidate distances are positive.
            if (distMin > 0 && distMax > 0)
            {
                for (int i = 0; i < holder.Count; i++)
                {
                    dist = distances[i];
                    dist -= distMin;
                    dist /= distMax - distMin;

                    if (bestMatch < 0 || Mathf.Abs(dist-gaugePercentage) > bestMatch)
                    {
                        bestMatch = Mathf.Abs(dist-gaugePercentage);
                        avatarToPassTo = holder[i];
                    }
                }
            }

            return avatarToPassTo;
        }

        /// <summary>
        /// Nearest teammate, by straight distance, to a point the given distance ahead along the
        /// controllable's forward vector. It skips the controllable, teammates performing an
        /// action, and goalkeepers unless they are allowed. Returns null when none qualify.
        /// </summary>
        private IAvatar GetClosestAvatarInFrontOfControllable(float distanceFromControllable, bool considerGoalKeeper)
        {
            Vector3 testPosition = m_Controllable.Position + m_Controllable.Forward * distanceFromControllable;

            IAvatar playerFound = null;
            float closestSqr = -1;
            float currentSqr;

            foreach (IAvatar avatar in m_Controllable.Team.Avatars)
            {
                if (avatar == m_Controllable)
                    continue;

                if (avatar.IsGoalKeeper() && !considerGoalKeeper)
                    continue;

                if (avatar.IsPerformingAction())
                    continue;

                currentSqr = (avatar.Position - testPosition).magnitude;
                if (closestSqr < 0 || currentSqr < closestSqr)
                {
                    playerFound = avatar;
                    closestSqr = currentSqr;
                }
            }

            return playerFound;
        }

        #endregion

        #region PassShootPrepare

        private void PreparePass()
        {
            bool normalPreparePass = true;
            // The gauge fraction is not clamped here, since the pass fires on the frame it reaches
            // 1.
            float pcTemp = m_GaugeTimer / c_MaxGaugeTimeForPass;

            bool specialSkill = m_Controllable.HasSpecialSkill(Constants.Game.EAction.Pass) && m_Controllable.Team.SpecialSkillEnabled;
            bool checkPass = true;

            Vector3 lastWithVertical = m_LastAxis;
            // An idle stick aims along the avatar's forward vector.
            if (lastWithVertical.sqrMagnitude < 0.0001f) {
                lastWithVertical = m_Controllable.Forward;
            }
            else {
                lastWithVertical = lastWithVertical.NormalizedSafe();
            }

            // Center first tries the center zone. If that finds no one, the type falls back to
            // Normal and the cross-back zone is tried. Only when that also fails does the
            // directional search below run.
            if (m_PassType == EPassType.Center) {
                m_AvatarSelectedForPass = GetAvatarInCenterZone(0.3f, false);

                if (m_AvatarSelectedForPass == null) {
                    m_PassType = EPassType.Normal;
                    m_AvatarSelectedForPass = GetAvatarInCenterZone(0.3f, true);
                    checkPass = m_AvatarSelectedForPass == null;
                }
            }

            // The special skill forces the directional search even after a center receiver was
            // found, which replaces that receiver.
            if (m_PassType == EPassType.Normal || specialSkill) {
                if (checkPass) {
                    m_AvatarSelectedForPass = GetAvatarPassToInDirection(m_Controllable, lastWithVertical, pcTemp);

                    // A special-skill preparation replaces the normal one, but only when a
                    // receiver was found.
                    if (specialSkill && m_AvatarSelectedForPass != null) {
                        m_Controllable.PrepareSpecialSkillPass(m_AvatarSelectedForPass, pcTemp, false);
                        normalPreparePass = false;
                    }
                }
            }

            if (normalPreparePass) {
                // The last argument flags a center pass. The target may be null.
                m_Controllable.PreparePass(m_AvatarSelectedForPass, pcTemp, m_PassType == EPassType.Center);
            }
        }

        /// <summary>
        /// Works out the same kind of target that PreparePass chooses, without preparing anything.
        /// It still writes m_AvatarSelectedForPass and may switch m_PassType to Normal.
        /// </summary>
        private IAvatar GetPassTarget(Vector3 direction, float gaugePercentage)
        {
            bool specialSkill = m_Controllable.HasSpecialSkill(Constants.Game.EAction.Pass) && m_Controllable.Team.SpecialSkillEnabled;

            if (m_PassType == EPassType.Center) {
                m_AvatarSelectedForPass = GetAvatarInCenterZone(0.3f, false);

                if (m_AvatarSelectedForPass == null) {
                    m_PassType = EPassType.Normal;

                    IAvatar avatar = GetAvatarInCenterZone(0.3f, true);
                    if (avatar != null) {
                        return avatar;
                    }
                }
            }

            if (m_PassType == EPassType.Normal || specialSkill) {
                return GetAvatarPassToInDirection(m_Controllable, direction, gaugePercentage);
            }

            return null;
        }


        /// <summary>
        /// The type is decided on each charging frame only while it is None or Normal. Once it is
        /// Center it stays for the rest of the charge until Pass resets it. A position-based choice
        /// happens only with all input allowed.
        /// </summary>
        private void UpdatePassType()
        {
            if (m_PassType == EPassType.None || m_PassType == EPassType.Normal)
            {
                if (m_RestrictionContext == Foosball.HumanPlayer.HumanPlayer.EContext.AllInput) {
                    m_PassType = CheckPassType();
                }
                else {
                    m_PassType = EPassType.Normal;
                }

                if (m_PassType == EPassType.Center)
                    m_AvatarSelectedForPass = null;
            }
        }

        /// <summary>
        /// On each charging frame the aim moves by the stick's z times the sign of p1.x times
        /// distanceMult, then is clamped to half the cone. For example, stick z 0.5, negative p1.x
        /// and multiplier 2 add 1 per frame. A zero p1 resets the aim to 0.
        /// </summary>
        private void ComputeNormalShootDirection(Vector3 padDirection)
        {
            Vector3 p1;
            Vector3 p2;
            Vector3 p3;
            float distanceMult=1f;
            
            float coneAngle = m_Controllable.ComputeShootCone(out p1, out p2, out p3, out distanceMult);

            if( p1 != Vector3.zero ) 
            {
                m_ShootTargetDelta -= padDirection.z * (p1.x / Mathf.Abs(p1.x)) * distanceMult;
                m_ShootTargetDelta = Mathf.Clamp(m_ShootTargetDelta, -coneAngle * 0.5f, coneAngle * 0.5f);
            }
            else
            {
                m_ShootTargetDelta = 0f;
            }
        }

        /// <summary>
        /// Draws a random aim from the angle in degrees between the goal direction and the first
        /// opponent avatar, with the cross-product sign giving the side. For example, with a cone
        /// of 40 and an opponent 6° away on the negative side, which is within the quarter cone of
        /// 10, the aim comes from [0, 20] or [-20, -6] with equal chance.
        /// </summary>
        private void ComputeSpecialSkillShootDirection(Vector3 padDirection)
        {
            Vector3 p1;
            Vector3 p2;
            Vector3 p3;
            float distanceMult=1f;
            
            float coneAngle = m_Controllable.ComputeShootCone(out p1, out p2, out p3, out distanceMult);

            Vector3 goalDist = m_Controllable.Team.OpponentGoal.Position - m_Controllable.Position;
            goalDist.y = 0.0f;

            Vector3 opponentDist = m_Controllable.Team.OpponentTeam.Avatars[0].Position - m_Controllable.Position;
            opponentDist.y = 0.0f;

            float angle = Mathf.Acos(Vector3.Dot(goalDist.NormalizedSafe(), opponentDist.NormalizedSafe()))*Mathf.Rad2Deg;
            float direction = Vector3.Cross(goalDist.NormalizedSafe(), opponentDist.NormalizedSafe()).y;
            // Dividing by its own magnitude reduces the cross product's y to a sign of ±1.
            direction /= Mathf.Abs(direction);

            float deltaMin = coneAngle*.25f;

            float min = 0f;
            float max = 0f;

            if (direction < 0)
            {
                if (angle <= deltaMin)
                {
                    float r = Random.Range(0f, 2f);
                    if (r <= 1)
                    {
                        min = 0f;
                        max = coneAngle*0.5f;
                    }
                    else
                    {
                        min = -coneAngle*0.5f;
                        max = -angle;
                    }
                }
                else 
                {
                    min = -angle;
                    max = coneAngle*0.5f;
                }
            }
            else 
            {
                if (angle <= deltaMin)
                {
                    float r = Random.Range(0f, 2f);
                    if (r <= 1)
                    {
                        min = -coneAngle*0.5f;
                        max = 0f;
                    }
                    else
                    {
                        min = angle;
                        max = coneAngle*0.5f;
                    }
                } 
                else 
                {
                    min = -coneAngle*0.5f;
                    max = angle;
                }
            }

            m_ShootTargetDelta = Random.Range(min,max);
        }


        #endregion

        #region Special cases: KickOff, ReceiveReservedPass

        /// <summary>
        /// During the AI kick-off phase, the pass button is used up entirely. Only a release edge,
        /// while the phase is active and a receiver is set, passes to that receiver at gauge 0.4. A
        /// call with neither pressed nor transit returns false.
        /// </summary>
        private bool KickOff(bool pressed, bool transit)
        {
            if (pressed || transit)
            {
                Ai.AiTeam aiTeam = m_Controllable.Team.AiBrain;
                if (aiTeam != null && aiTeam.CurrentPhase == MelvoNia.Constants.Game.EGamePhase.KickOff)
                {
                    if (aiTeam.IsInPhase() && Ai.Team.KickOffPhase.s_Reciever != null && !pressed && transit)
                    {
                        m_Controllable.PreparePass(Ai.Team.KickOffPhase.s_Reciever.AvatarControlled, 0.4f, false);
                        Pass();
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A press edge in the receive-pass context hands a directional target, chosen with gauge
        /// 0.75, to the AI receive state. The input is used up even when the current state is not a
        /// ReceivePass.
        /// </summary>
        private bool ReceivePass(bool pressed, bool transit)
        {
            if (m_RestrictionContext == HumanPlayer.EContext.ReceivePass && pressed && transit)
            {
                Ai.Avatar.ReceivePass receivePass = m_Controllable.AiBrain.CurrentState as Ai.Avatar.ReceivePass;
                if (receivePass != null)
                {
                    Vector3 direction = m_LastAxis;
                    if (direction.sqrMagnitude < 0.0001f)
                        direction = m_Controllable.Forward;
                    else
                        direction = direction.NormalizedSafe();

                    IAvatar avatar = GetAvatarPassToInDirection(m_Controllable, direction, 0.75f);
                    receivePass.ChoosePass(avatar);
                }

                return true;
            }
            return false;
        }
        #endregion
    }

}
