/*
 * Provides the base states of the goalkeeper FSM. GoalState exposes the owning AiGoalKeeper as
 * Brain, captured when the FSM is assigned, along with reflex and interception tests.
 * TimedGoalState adds a countdown, read from the Ai config for each state type, that calls
 * FallBack when it expires. GoalActionState builds on that with a wait-then-act sequence that
 * subclasses fill in by overriding PrepareAction and MakeAction.
 */
using System;
using UnityEngine;
using JalbeVio.FSM;
using JalbeVio.Steering;
using JalbeVio.Physics;
using Metegol.Ai.Avatar;

namespace Metegol.Ai.GoalKeeper
{
    /// <summary>
    /// Runs TryMakeAction each frame until it reports done, then turns the steers off. Enter clears
    /// the timer and flags, so a re-entered state waits again.
    /// </summary>
    public class GoalActionState : TimedGoalState
    {
        protected float m_ActionTimer = 0f;
        protected bool m_ActionStarted = false;
        protected bool m_ActionDone = false;
        protected float m_LastTimeToWait = Single.MaxValue;

        public GoalActionState() : base() { }

        public override void Enter()
        {
            base.Enter();
            m_ActionTimer = 0f;
            m_ActionStarted = false;
            m_ActionDone = false;
        }

        public override void Update()
        {
            base.Update();

            if (!m_ActionDone)
            {
                m_ActionDone = TryMakeAction(); // Try and waits a little before shooting
                return;
            }
            else
            {
                // Let your speed be null
                Brain.SteersOff();
            }
        }

        public override Color GetStateColor()
        {
            if (!m_ActionStarted)
                return base.GetStateColor();
            // Once the action has started, the color moves from blue to red as m_ActionTimer
            // approaches the last computed wait.
            return Color.Lerp(Color.blue, Color.red, m_ActionTimer / m_LastTimeToWait);
        }

        /// <summary>
        /// The default preparation always succeeds and the default action never completes, so
        /// subclasses override both.
        /// </summary>
        public virtual bool PrepareAction()
        {
            return true;
        }

        public virtual bool MakeAction()
        {
            return false;
        }

        // Try and waits a little before shooting
        protected bool TryMakeAction()
        {
            if (!m_ActionStarted)
            {
                // The timer grows every frame before the action starts, even on frames where
                // PrepareAction fails.
                m_ActionTimer += Time.deltaTime;
                if (PrepareAction())
                {
                    // The wait is recomputed each frame as ActionWaitTime × (1 − GoalSkill), then
                    // shortened or lengthened by that wait times ActionWaitTime for Perfect or
                    // Useless efficiency. With ActionWaitTime 0.5 and GoalSkill 0.6 the base wait
                    // is 0.2 s, Perfect gives 0.1 s and Useless gives 0.3 s.
                    m_LastTimeToWait = Brain.GetConstant("ActionWaitTime") * (1f - AvatarControlled.Stats.GoalSkill);
                    if (AvatarControlled.Stats.GetEfficienty() == Metegol.Avatar.AvatarStats.EEfficienty.Perfect)
                    {
                        m_LastTimeToWait -= m_LastTimeToWait * Brain.GetConstant("ActionWaitTime");
                    }
                    else if (AvatarControlled.Stats.GetEfficienty() == Metegol.Avatar.AvatarStats.EEfficienty.Useless)
                    {
                        m_LastTimeToWait += m_LastTimeToWait * Brain.GetConstant("ActionWaitTime");
                    }
                    if (m_ActionTimer > m_LastTimeToWait)
                    {
                        m_ActionStarted = true; // Quit prepare state, go to action state
                        m_ActionDone = MakeAction();
                    }
                }
            }
            else
            {
                // After the wait, MakeAction is retried every frame until it returns true.
                m_ActionDone = MakeAction();
            }

            return m_ActionDone;
        }
    }

    public class GoalState : AvatarState
    {
        protected AiGoalKeeper m_AiGoalKeeper; 

        protected bool m_OutOfZone = false; // Flag

        public GoalState() : base()
        {

        }

        public override void Enter()
        {
            base.Enter();
        }
        /// <summary>
        /// A ball holder dispatches at once. Otherwise, when no one holds the ball and no dive is
        /// in progress, a predicted goal-bound ball sends the keeper to PlaceForDive with isAction
        /// false.
        /// </summary>
        protected override bool ReflexPass()
        {
            if (IsBallHolder())
            {
                Brain.DispatchBall();
                return true;
            }

            if (!Brain.IsPlacingForDive() && !Brain.IsDiving())
            {
                Vector3 goalDir = Vector3.zero;
                float goalPass = 0f;
                if (!SomebodyHasBall() && Brain.MustDiveOnBall(ref goalDir, ref goalPass))
                {
                    Brain.PlaceForDive(goalDir, false);
                    return true;
                }
            }
            return false;
        }

        #region Accessors

        public override IFiniteStateMachine FSM
        {
            get
            {
                return base.FSM;
            }
            // Brain is only set when the FSM is an AiGoalKeeper; for any other FSM the cast yields
            // null.
            set
            {
                base.FSM = value;
                m_AiGoalKeeper = value as AiGoalKeeper; 
            }
        }

        #endregion

        protected bool DoesInterceptBall()
        {
            // The InterceptBall clock must allow it before the ball prediction is tested.
            return Brain.GetClock(AiAvatar.EClockName.InterceptBall) && CanInterceptBall();
        }

        /// <summary>
        /// Only loose balls qualify. The ball is predicted GoalBallPredictionTime ahead and must
        /// stay in the field and within the squared radius SqrGoalKeeperGoalMaxDistance of the
        /// goal.
        /// </summary>
        protected bool CanInterceptBall()
        {
            // Out of the field, will be thrown at us
            Vector3 ballFuturePosition = Ball.Vehicle.PredictFuturePosition(Brain.GetConstant("GoalBallPredictionTime"));

            if (Brain.BallHolder == null)
            {
                if (Field.IsOutOfField(ballFuturePosition))
                    return false;
            
                // The ball is coming towards my goal and I have a chance to catch it before the enemy
                float dtgSqr = (ballFuturePosition - Goal.Position).sqrMagnitude;
                // The intercepted ball is located not too far from the goal (I can't leave my goal zone. This is a trap!)
                if (dtgSqr < Brain.GetConstant("SqrGoalKeeperGoalMaxDistance"))
                {                    
                    float dSqr = (ballFuturePosition - Position).sqrMagnitude; // My distance from the predicted ball position
                    // enemyDSqr is the closest enemy's squared distance from the keeper. The
                    // outlet margin is added to squared distances here and subtracted in the next
                    // test, which uses the enemy's squared distance to the predicted ball.
                    float enemyDSqr = (Brain.ClosestEnnemy.Position - Position).sqrMagnitude; // The closest enemy ball from him

                    // Is the ball more close to my player than the enemy players, of security margin distance
                    if (dSqr < enemyDSqr + Brain.GetConstant("DistanceAdvantageForOutlet"))
                    {
                        float enemyDSqrBall = (Brain.ClosestEnnemy.Position - ballFuturePosition).sqrMagnitude;
                        if (dSqr < enemyDSqrBall - Brain.GetConstant("DistanceAdvantageForOutlet"))
                        {
                            return true; // Then i can run to my ball
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Requires an opponent holding the ball while the first team's brain is not in phase.
        /// </summary>
        protected bool CanInterceptPlayer()
        {
            // Confirmed that the ball holder has the ball
            if (OpponentTeamHasBall() && !DataTable.Teams[0].AiBrain.IsInPhase())
            {
                // Either vehicle may see the other within the squared interception distance, with
                // 0.707 passed to IsInNeighborhood. The keeper must also not be behind the holder,
                // but a holder within 5 units of the goal (25 squared) counts as in range
                // regardless.
                bool inRange = BallHolder.Vehicle.IsInNeighborhood(AvatarVehicle, 0f, Brain.GetConstant("SqrMaxPlayerInterceptionDistance"), 0.707f);
                inRange |= AvatarVehicle.IsInNeighborhood(BallHolder.Vehicle, 0f, Brain.GetConstant("SqrMaxPlayerInterceptionDistance"), 0.707f);

                // He's coming towards you
                inRange &= !BallHolder.Vehicle.isBehind(Position);

                inRange |= (BallHolder.Position - Goal.Position).sqrMagnitude < (5f * 5f);
            
                if (inRange)
                {
                    // The ball holder is in your goal zone
                    if (Goal.IsInGoalKeeperZone(BallHolder.Position))
                    {
                        // A blocker other than the holder on the line from the keeper cancels the
                        // interception.
                        Metegol.Avatar.IAvatar blocker = Brain.HaveNothingBetweenMeAnd(BallHolder.Position);
                        if(blocker == null || (blocker == BallHolder))
                            return true; // So catch him! he's a smart one
                    }
                }
            }

            return false;
        }

        public AiGoalKeeper Brain
        {
            get { return m_AiGoalKeeper; }
        }
    }

    /// <summary>
    /// The timeout comes from the Ai config key formed by TypeNameClean plus "TimeOut", so each
    /// concrete state reads its own key; the float constructor adds extra time on top.
    /// </summary>
    public class TimedGoalState : GoalState
    {
        private float m_Time = 0f;
        private float m_TimeOut = 1f;

        public TimedGoalState() : base()
        {
            MelvoNia.Config.ConfigAi config = JalbeVio.Singleton<JalbeVio.ConfigManager>.Instance.GetConfigFile(MelvoNia.Constants.Game.EConfigFile.Ai) as MelvoNia.Config.ConfigAi;
            m_TimeOut = config.TryGetvalue(TypeNameClean + "TimeOut");
        }

        public TimedGoalState(float additionnalTime)
            : this()
        {
            m_TimeOut += additionnalTime;
        }

        public override void Enter()
        {
            base.Enter();
            // Restarts the countdown on every entry.
            m_Time = m_TimeOut;
        }

        public override void Update()
        {
            base.Update();

            m_Time -= Time.deltaTime;
            if (m_Time < 0f)
            {
                FallBack();
            }
        }

        /// <summary>
        /// The default fallback returns the keeper to DefaultState and then calls Dump; subclasses
        /// may override it.
        /// </summary>
        public virtual void FallBack()
        {
            Brain.DefaultState();
            Brain.Dump();
        }
    }
}
