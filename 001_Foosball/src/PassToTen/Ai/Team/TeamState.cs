/*
 * Base team AI states built on the FSM. TeamState reaches the team, field, ball and holder through
 * its owning AiTeam. Its default update refreshes home positions around the ball holder and sends
 * the nearest avatar after a loose ball. Its helpers swap the current catcher, blocker or marker
 * and return the previous one to its default state. TimedTeamState adds a countdown read from the
 * Ai config and calls TimeOut when it expires.
 */
using System.Collections.Generic;
using System.Linq;
using PassToTen.Avatar;
using PassToTen.Field;
using PassToTen.Ai.Avatar;


using PassToTen.Team;
using JalbeVio.FSM;
using static MelvoNia.Constants.Game;
using JalbeVio;
using PassToTen.Ball;

namespace PassToTen.Ai.Team
{
    //--------------------------------------------------------------
    // TeamState
    //--------------------------------------------------------------

    internal class TeamState : FSMState
    {
        private AiTeam m_AiTeam;
        /// <summary>
        /// Starts 100 units above the field, away from any real ball position, until the first
        /// formation update records one.
        /// </summary>
        private UnityEngine.Vector3 m_LastBallposition = UnityEngine.Vector3.up * 100f;

        public TeamState()
        {
        }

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
        /// When not forced, the refresh is skipped unless the ball has moved at least
        /// FieldFormationChangeStep since the last one. Otherwise the ball point is pushed ahead by
        /// its horizontal velocity times FieldFormationPredictionTime and clamped into the field.
        /// </summary>
        public virtual void UpdateFormation(bool force)
        {
            UnityEngine.Vector3 ballPosition = Ball.Position;

            UnityEngine.Vector3 prediction = UnityEngine.Vector2.zero;
            if (!force)
            {
                if (UnityEngine.Vector3.Distance(ballPosition, m_LastBallposition) < AiTeam.Constants["FieldFormationChangeStep"])
                {
                    return;
                }

                prediction = new UnityEngine.Vector3(Ball.Velocity.x, 0f, Ball.Velocity.z);
                prediction *= AiTeam.Constants["FieldFormationPredictionTime"];
                // Rescales z by the field's aspect: velocity (4,_,2), time 0.5 and FieldSize
                // (20,10) give a prediction of (2,0,0.5).
                prediction.z *= Field.FieldSize.y / Field.FieldSize.x;
            }
            m_LastBallposition = ballPosition;
            UnityEngine.Vector3 ballPrediction = ballPosition + prediction;
            ballPrediction = Field.ClampPositionInField(ballPrediction);

            UpdateFormation(ballPrediction);
        }

        protected virtual void BasePass()
        {
            UpdateFormation(false);
            UpdateBallCatch();
        }

        /// <summary>
        /// Resets the team's previous catcher when it differs from the new one, then starts the new
        /// one catching unless it already is; null only clears the previous one.
        /// </summary>
        protected void SetCurrentBallCatcher(AiAvatar catcher)
        {
            if (AiTeam.BallCatcher != catcher && AiTeam.BallCatcher != null)
            {
                AiTeam.BallCatcher.DefaultState();
            }

            if (catcher != null && !catcher.IsCatchingBall())
            {
                catcher.CatchBall();
            }
        }

        protected void SetCurrentBlocker(AiAvatar blocker)
        {
            if (AiTeam.Blocker != blocker && AiTeam.Blocker != null)
            {
                AiTeam.Blocker.DefaultState();
            }

            if (blocker != null && !blocker.IsBlocking())
            {
                blocker.Blocking();
            }
        }

        protected void SetCurrentMarker(AiAvatar marker, AiAvatar target)
        {
            if (AiTeam.Marker != marker && AiTeam.Marker != null)
            {
                AiTeam.Marker.DefaultState();
            }

            if (marker != null)
            {
                marker.MarkPlayer(target);
            }
        }

        /// <summary>
        /// When the ball is loose and no team action runs, picks the avatar closest to either the
        /// ball or the point a quarter of the velocity ahead. Otherwise it drops any current
        /// catcher.
        /// </summary>
        protected void UpdateBallCatch()
        {
            if (BallHolder == null && !AiTeam.ActionInProgress)
            {
                float sqrDistClosest = float.MaxValue;
                AiAvatar closestToBall = null;

                UnityEngine.Vector3 ballNextPos = Ball.Velocity;
                ballNextPos *= 0.25f;
                ballNextPos += Ball.Position;
                ballNextPos.y = 0f;

                foreach (AiAvatar avatar in AvatarsAi)
                {
                    float curSqrDist = (avatar.AvatarControlled.Position - ballNextPos).sqrMagnitude;
                    // A ball at the origin moving at (8,0,0) gives a next point of (2,0,0); an
                    // avatar at (3,0,0) scores min(1, 9) = 1. Ties keep the earlier avatar.
                    curSqrDist = UnityEngine.Mathf.Min(curSqrDist, (avatar.AvatarControlled.Position - Ball.Position).sqrMagnitude);

                    if (curSqrDist < sqrDistClosest)
                    {
                        sqrDistClosest = curSqrDist;
                        closestToBall = avatar;
                    }
                }

                if (closestToBall != null)
                {
                    SetCurrentBallCatcher(closestToBall);
                }
            }

            else if (AiTeam.BallCatcher != null)
            {
                SetCurrentBallCatcher(null);
            }
        }

        private void UpdateFormation(UnityEngine.Vector3 ballPrediction)
        {
            // No formation is set while the ball is loose.
            if (BallHolder == null)
            {
                return;
            }

            List<AiAvatar> homable = new List<AiAvatar>();
            homable.AddRange(AvatarsAi);
            // In Defense, the holder's two closest friends give offsets s1 and s2. Points are
            // handed out in order, so the intercept point gets first pick from homable.
            if (AiTeam.CurrentPhase == EGamePhase.Defense)
            {
                UnityEngine.Vector3 s1 = AiBallHolder.ClosestFriends.ElementAt(0).Value.Position - AiBallHolder.Position;
                UnityEngine.Vector3 s2 = AiBallHolder.ClosestFriends.ElementAt(1).Value.Position - AiBallHolder.Position;

                // Unit offsets (1,0,0) and (0,0,1) average to (0.5,0,0.5), and doubling puts the
                // intercept point at (1,0,1) from the holder.
                UnityEngine.Vector3 positionIntercept = BallHolder.Position + UnityEngine.Vector3.Lerp(UnityEngineExtensions.NormalizedSafe(s1), UnityEngineExtensions.NormalizedSafe(s2), 0.5f) * 2f;
                SetFormationToAI(ref homable, positionIntercept);

                UnityEngine.Vector3 positionNormal = AiBallHolder.Position + s1 / 2f;
                SetFormationToAI(ref homable, positionNormal);

                UnityEngine.Vector3 positionNormal2 = AiBallHolder.Position + s2 / 2f;
                SetFormationToAI(ref homable, positionNormal2);
            }
            else
            {
                UnityEngine.Vector3 vContactPointNormalized = UnityEngineExtensions.NormalizedSafe(BallHolder.Position);

                // In Attack, the holder's home is 1 unit inside the edge along its direction from
                // the center, and it is removed so it is not used for the support points.
                homable.Remove(AiBallHolder);

                UnityEngine.Vector3 ballHolderPos = vContactPointNormalized * (Field.Radius - 1.0f);
                DataTable.AiBallHolder.HomePosition = ballHolderPos;

                // Ball Catch Support
                UnityEngine.Vector3 vertical = UnityEngine.Vector3.up;
                UnityEngine.Vector3 horizontal = UnityEngine.Vector3.zero;
                // Produces a horizontal unit vector at right angles to the holder's direction.
                UnityEngine.Vector3.OrthoNormalize(ref vContactPointNormalized, ref vertical, ref horizontal);
                // Slerp 0.33 of the 90 degrees between the tangent and the inward direction turns
                // about 30 degrees, so each support point sits on the Radius-1 circle about 120
                // degrees around from the holder, one on each side.
                UnityEngine.Vector3 targetRight = (UnityEngine.Vector3.Slerp(horizontal, -vContactPointNormalized, 0.33f)) * (Field.Radius - 1.0f);
                SetFormationToAI(ref homable, targetRight);

                UnityEngine.Vector3 targetLeft = (UnityEngine.Vector3.Slerp(-horizontal, -vContactPointNormalized, 0.33f)) * (Field.Radius - 1.0f);
                SetFormationToAI(ref homable, targetLeft);
            }
        }

        /// <summary>
        /// Gives the position to the avatar that GetClosestAvatar picks from the shared list;
        /// nothing changes when it finds none.
        /// </summary>
        protected virtual void SetFormationToAI(ref List<AiAvatar> avatars, UnityEngine.Vector3 position)
        {
            AiAvatar closestAi = null;

            closestAi = AiTeam.GetClosestAvatar(ref avatars, position);
            if (closestAi != null)
            {
                closestAi.HomePosition = position;
            }
        }

        public override IFiniteStateMachine FSM
        {
            get
            {
                return base.FSM;
            }
            // Caches the owner as an AiTeam; every accessor below reads through that cache, so the
            // FSM must be an AiTeam.
            set
            {
                base.FSM = value;
                m_AiTeam = value as AiTeam;
            }
        }

        public AiTeam AiTeam
        {
            get
            {
                return m_AiTeam;
            }
        }

        public ITeam Team
        {
            get
            {
                return m_AiTeam.Team;
            }
        }

        public List<AiAvatar> AvatarsAi
        {
            get
            {
                return m_AiTeam.AvatarsAi;
            }
        }

        public DataTable DataTable
        {
            get
            {
                return m_AiTeam.DataTable;
            }
        }

        public IField Field
        {
            get
            {
                return m_AiTeam.DataTable.Field;
            }
        }

        public IAvatar BallHolder
        {
            get
            {
                return m_AiTeam.DataTable.BallHolder;
            }
        }

        public AiAvatar AiBallHolder
        {
            get
            {
                return m_AiTeam.DataTable.AiBallHolder;
            }
        }

        public IBall Ball
        {
            get
            {
                return m_AiTeam.DataTable.Ball;
            }
        }

        public ITeam OpponentTeam
        {
            get
            {
                return m_AiTeam.Team.OpponentTeam;
            }
        }
    }

    //--------------------------------------------------------------
    // TimedTeamState <= TeamState
    //--------------------------------------------------------------

    internal class TimedTeamState : TeamState
    {
        protected float m_Time;
        /// <summary>
        /// Countdown length, loaded per instance from the Ai config under TypeNameClean followed by
        /// "TimeOut".
        /// </summary>
        protected float m_TimeOut = 1.0f;

        public TimedTeamState()
        {
            var config = Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Ai) as MelvoNia.Config.ConfigAi;
            m_TimeOut = config.TryGetvalue(TypeNameClean + "TimeOut");
        }

        /// <summary>
        /// Adds extra seconds on top of the configured time-out.
        /// </summary>
        public TimedTeamState(float additionnalTime)
            : this()
        {
            m_TimeOut += additionnalTime;
        }

        public override void Enter()
        {
            base.Enter();
            m_Time = m_TimeOut;
        }

        public override void Update()
        {
            // TimeOut keeps being called on every later update while m_Time stays below zero,
            // until something changes the state.
            base.Update();
            m_Time -= UnityEngine.Time.deltaTime;

            if (m_Time < 0f)
            {
                TimeOut();
            }
        }

        protected virtual void TimeOut() { }
    }
}
