/*
 * Base state for an AI team's state machine. Setting FSM caches the owner as an AiTeam, and every
 * accessor reads through that team and its DataTable, so none works until FSM holds an AiTeam.
 * Enter forces a formation, and Update runs the shared pass: it picks a loose-ball catcher, then
 * switches the team between attack, defend and goal kick by possession. Subclasses also use the
 * role setters, which hand blocker, marker, presser, catcher and center-caller roles to avatars,
 * and the formation code, which turns a predicted ball position into home positions.
 */
using System.Collections.Generic;
using System.Linq;
using Metegol.Avatar;
using static MelvoNia.Constants.Game;
using Metegol.Field;
using JalbeVio.FSM;
using Metegol.Team;
using JalbeVio;
using Metegol.Ball;
using UnityEngine;

namespace Metegol.Ai.Team
{
    class TeamState : FSMState
    {
        private AiTeam m_AiTeam;

        public override IFiniteStateMachine FSM
        {
            get
            {
                return base.FSM;
            }
            set
            {
                base.FSM = value;
                // Null when the machine is not an AiTeam, which makes every accessor below throw.
                m_AiTeam = value as AiTeam;
            }
        }

        public AiTeam AiTeam
        {
            get { return m_AiTeam; }
        }

        public ITeam Team
        {
            get { return m_AiTeam.Team; }
        }

        public List<AiAvatar> AvatarsAi
        {
            get { return m_AiTeam.AvatarsAi; }
        }

        public DataTable DataTable
        {
            get { return m_AiTeam.DataTable; }
        }

        public IField Field
        {
            get { return m_AiTeam.DataTable.Field; }
        }

        public IAvatar BallHolder
        {
            get { return m_AiTeam.DataTable.BallHolder; }
        }

        public AiAvatar AiBallHolder
        {
            get { return m_AiTeam.DataTable.AiBallHolder; }
        }

        public IBall Ball
        {
            get { return m_AiTeam.DataTable.Ball; }
        }

        public GoalME Goal
        {
            get { return m_AiTeam.DataTable.Goal; }
        }

        public ITeam OpponentTeam
        {
            get { return m_AiTeam.Team.OpponentTeam; }
        }

        /// <summary>
        /// Starts 100 units above the field so an unforced formation update right after
        /// construction normally passes the step check.
        /// </summary>
        private Vector3 m_LastBallposition = Vector3.up * 100;

        public override void Enter()
        {
            UpdateFormation(true);
        }

        public override void Update()
        {
            BasePass();
        }

        public virtual void OnDrawGizmos()
        {
        }

        /// <summary>
        /// Skips unforced calls until the ball has moved at least FieldFormationChangeStep from the
        /// last used position. Unforced calls also project the ball along its horizontal velocity
        /// for FieldFormationPredictionTime: velocity (2, 1, 4) over 0.5 gives an offset of (1, 0,
        /// 2). The result is clamped into the field before use.
        /// </summary>
        public virtual void UpdateFormation(bool force)
        {
            Vector3 ballPrediction = Ball.Position;
            Vector3 diff = Vector2.zero;

            if (!force)
            {
                if (Vector3.Distance(ballPrediction, m_LastBallposition) < AiTeam.Constants["FieldFormationChangeStep"])
                {
                    return;
                }

                diff = new Vector3(Ball.Velocity.x, 0f, Ball.Velocity.z);
                diff *= AiTeam.Constants["FieldFormationPredictionTime"];

            }
            // Stores the unprojected position, so the next step check measures actual ball travel
            // rather than the prediction.
            m_LastBallposition = ballPrediction;
            ballPrediction += diff;
            ballPrediction = Field.ClampPositionInField(ballPrediction, 0.1f);
            UpdateFormation(ballPrediction);
        }

        protected virtual void BasePass()
        {
            UpdateBallCatch();
            EvaluateSituation();
        }

        /// <summary>
        /// Gives the position to the avatar that AiTeam.GetClosestAvatar picks from the list; the
        /// list is passed by reference so consecutive calls share it.
        /// </summary>
        protected virtual void SetFormationToAI(ref List<AiAvatar> avatars, Vector3 position)
        {
            AiAvatar avatarFormation = AiTeam.GetClosestAvatar(ref avatars, position);
            if (avatarFormation != null)
            {
                avatarFormation.HomePosition = position;
            }
        }

        private void UpdateFormation(Vector3 ballPrediction)
        {
            // No formation while the ball is loose or held by a goalkeeper.
            if (BallHolder == null || BallHolder.IsGoalKeeper())
                return;

            List<AiAvatar> avatars = new List<AiAvatar>();
            avatars.AddRange(AvatarsAi);

            if (AiTeam.CurrentPhase == EGamePhase.Defense)
            {
                // In defense, pos1 sits up to 2 units from the carrier along the average of the
                // directions to its closest friend and to the goal, and pos2 halfway between the
                // carrier and that friend.
                Vector3 vecBH2Closest = AiBallHolder.ClosestFriend.Position - AiBallHolder.Position;
                Vector3 vecBH2Goal = Goal.Position - AiBallHolder.Position;

                Vector3 pos1 = BallHolder.Position + Vector3.Lerp(vecBH2Closest.NormalizedSafe(), vecBH2Goal.NormalizedSafe(), 0.5f) * 2;
                SetFormationToAI(ref avatars, pos1);

                Vector3 pos2 = BallHolder.Position + vecBH2Closest / 2;
                SetFormationToAI(ref avatars, pos2);
            }
            else
            {
                Vector3 goalToBallHolder = (BallHolder.Position - Goal.Position).NormalizedSafe();

                // The carrier is taken out of the candidates and given its own home 5 units from
                // the goal along the goal-to-carrier line.
                avatars.Remove(AiBallHolder);
                Vector3 bhPosition = Goal.Position + goalToBallHolder * 5;
                DataTable.AiBallHolder.HomePosition = bhPosition;

                Vector3 n1 = Vector3.up;
                Vector3 n2 = Vector3.zero;

                // OrthoNormalize rewrites all three vectors in place; n2 then gives the side
                // direction that the formation spot leans toward.
                Vector3.OrthoNormalize(ref goalToBallHolder, ref n1, ref n2);


                // Formation that repulse a little when charging in the side
                float magicValue = 1f;

                // Within 9 units of TopRightCorner, or of the corner at (BottomLeftBound.x,
                // TopRightBound.y), magicValue drops with distance: 4.5 units gives 0.5, placing
                // the spot halfway between Goal6m and the computed point.
                if ((Field.TopRightCorner.position - BallHolder.Position).sqrMagnitude < 9 * 9)
                {
                    magicValue -= (Field.TopRightCorner.position - BallHolder.Position).magnitude / 9f;
                }
                else if ((new Vector3(Field.BottomLeftBound.x, 0, Field.TopRightBound.y) - BallHolder.Position).sqrMagnitude < 9 * 9)
                {
                    magicValue -= (new Vector3(Field.BottomLeftBound.x, 0, Field.TopRightBound.y) - BallHolder.Position).magnitude / 9f;
                }

                // Starts 8 units from the goal along a blend two thirds of the way from the side
                // direction, flipped against the carrier's x sign, to the goal-to-carrier
                // direction.
                Vector3 formationPosition = Goal.Position + Vector3.Slerp(-Mathf.Sign(BallHolder.Position.x) * n2, goalToBallHolder, 0.66f) * 8;
                formationPosition = Vector3.Lerp(Field.Goal6m.position, formationPosition, magicValue);

                // Keeps the spot at least 4 units from the carrier; a spot 2 units away is pushed
                // out to 4 along the same direction.
                if ((formationPosition - BallHolder.Position).sqrMagnitude < (4 * 4))
                {
                    formationPosition = BallHolder.Position + (formationPosition - BallHolder.Position).NormalizedSafe() * 4;
                }

                Vector3 p = default(Vector3);
                bool contain = default(bool);
                float dist = default(float);

                // When Matht.GetSqrDistance, given the carrier, goal and spot, returns under 9
                // with contain set, the spot is pushed to 3 units from the returned point p, away
                // from it.
                if (Matht.GetSqrDistance(BallHolder.Position, Goal.Position, formationPosition, out contain, out dist, out p) < 9 && contain)
                {
                    formationPosition = p + (formationPosition - p).NormalizedSafe() * 3;
                }

                SetFormationToAI(ref avatars, formationPosition);
            }
        }

        /// <summary>
        /// Each role setter first returns the previous holder of that role to its default state
        /// when the role changes, then gives the role to the new avatar only if it is not null, not
        /// the AI ball holder and not controlled by a human player.
        /// </summary>
        protected void SetCurrentBallCatcher(AiAvatar catcher)
        {
            if (AiTeam.BallCatcher != catcher && AiTeam.BallCatcher != null)
            {
                AiTeam.BallCatcher.DefaultState();
            }

            if (catcher != null && catcher != AiBallHolder && DataTable.GetHumanPlayer(catcher.AvatarControlled) == null)
            {
                catcher.CatchBall();
            }
        }

        protected void SetCurrentPresser(AiAvatar presser)
        {
            if (AiTeam.Presser != presser && AiTeam.Presser != null)
            {
                AiTeam.Presser.DefaultState();
            }

            // The presser also must not already be pressing and needs the TeamTackleClock to be
            // ready; the clock is not reset here.
            if (presser != null && !presser.IsPressingPlayer() && presser != AiBallHolder && DataTable.GetHumanPlayer(presser.AvatarControlled) == null && AiTeam.GetClock("TeamTackleClock"))
                presser.PressPlayer();
        }

        protected void SetCurrentBlocker(AiAvatar blocker)
        {
            if (AiTeam.Blocker != blocker && AiTeam.Blocker != null)
            {
                AiTeam.Blocker.DefaultState();
            }

            // Skipped when the avatar is already blocking.
            if (blocker != null && !blocker.IsBlocking() && blocker != AiBallHolder && DataTable.GetHumanPlayer(blocker.AvatarControlled) == null)
                blocker.Blocking();
        }

        protected void SetCurrentMarker(AiAvatar marker, AiAvatar target)
        {
            if (AiTeam.Marker != marker && AiTeam.Marker != null)
            {
                AiTeam.Marker.DefaultState();
            }

            if (marker != null && marker != AiBallHolder && DataTable.GetHumanPlayer(marker.AvatarControlled) == null)
                marker.MarkPlayer(target);
        }

        protected void SetCurrentCenterCaller(AiAvatar caller)
        {
            if (AiTeam.CenterCaller != caller && AiTeam.CenterCaller != null)
            {
                AiTeam.CenterCaller.DefaultState();
            }

            if (caller != null && caller != AiBallHolder && DataTable.GetHumanPlayer(caller.AvatarControlled) == null)
            {
                caller.CallCenter();
            }
        }

        protected List<AiAvatar> GetAttacker()
        {
            // Builds the list from DataTable.AiGoalKeeper's closest enemies, keeping this team's
            // avatars and dropping any holding the ball. Null means no goalkeeper or no enemy
            // entries, which callers must tell apart from an empty list.
            AiAvatar ennemyGk = DataTable.AiGoalKeeper;

            if (ennemyGk != null && ennemyGk.ClosestEnnemies != null && ennemyGk.ClosestEnnemies.Count > 0)
            {
                List<AiAvatar> result = new List<AiAvatar>();

                for (int i = 0; i < ennemyGk.ClosestEnnemies.Count; i++)
                {
                    if (ennemyGk.ClosestEnnemies[i].Team.TeamIdentifier == Team.TeamIdentifier)
                        result.Add(ennemyGk.ClosestEnnemies.Values[i]);
                }

                result.RemoveAll(T => T.AvatarControlled.HasTheBall() == true);

                return result;
            }

            return null;
        }

        /// <summary>
        /// Returns a copy of this team's avatars sorted by ascending z; the team list itself is not
        /// reordered.
        /// </summary>
        protected List<AiAvatar> GetDefender()
        {
            List<AiAvatar> avatars = new List<AiAvatar>(AvatarsAi);

            return (from T in avatars orderby T.Position.z select T).ToList();
        }

        /// <summary>
        /// Only looks for a catcher while the ball is loose, inside the field and no team action is
        /// running; otherwise it drops any current catcher.
        /// </summary>
        protected void UpdateBallCatch()
        {
            if (BallHolder == null && !AiTeam.ActionInProgress && !Field.IsOutOfField(Ball.Position))
            {
                float sqrClosestDistance = float.MaxValue;
                AiAvatar catcher = null;
                // Projects the ball 0.25 seconds ahead and flattens it to the ground: velocity (8,
                // 0, 4) at position (0, 1, 0) gives (2, 0, 1).
                Vector3 predictedPosition = Ball.Velocity;
                predictedPosition *= 0.25f;
                predictedPosition += Ball.Position;
                predictedPosition.y = 0;

                foreach (AiAvatar item in AvatarsAi)
                {
                    if (item.IsGoal)
                    {
                        continue;
                    }

                    float sqrDist = (item.AvatarControlled.Position - predictedPosition).sqrMagnitude;

                    // Scores each non-goal avatar by the nearer of the predicted and current ball
                    // spots, so an avatar already beside the ball still counts as close when the
                    // ball moves fast.
                    sqrDist = Mathf.Min(sqrDist, (item.AvatarControlled.Position - Ball.Position).sqrMagnitude);

                    if (sqrDist < sqrClosestDistance)
                    {
                        sqrClosestDistance = sqrDist;
                        catcher = item;
                    }
                }


                if (catcher != null)
                {
                    SetCurrentBallCatcher(catcher);
                }
            }
            else if (AiTeam.BallCatcher != null)
            {
                SetCurrentBallCatcher(null);
            }
        }

        /// <summary>
        /// Does nothing in EndGame. Otherwise possession picks attack or defend, switching only
        /// when the team is not already in that mode, and a goalkeeper holding the ball while
        /// neither team reports possession starts a goal kick.
        /// </summary>
        protected void EvaluateSituation()
        {
            if (AiTeam.CurrentState is EndGame)
            {
                return;
            }

            if (Team.HasTheBall())
            {
                if (!AiTeam.IsAttacking())
                    AiTeam.Attack();
            }
            else if (Team.OpponentTeam.HasTheBall())
            {
                if (!AiTeam.IsDefending())
                    AiTeam.Defend();
            }
            else if (BallHolder != null && BallHolder.IsGoalKeeper())
            {
                AiTeam.GoalKick();
            }
        }


    }
}
