/*
 * Brings a player onto an incoming centre and finishes it with a shot. Enter aims pursuit steering
 * at the ball, using the gap between the expected ball point and the avatar point. Each Update
 * re-runs a ball prediction, so m_CenterTime counts down to the moment the ball is nearest
 * m_BallFinalPosition. Update then controls the ball, chooses an action once, and aborts when
 * another player takes the ball or the countdown passes -0.6 s. OnActionFinished and the abort
 * path leave through Brain, and Exit clears the flags Enter raised and sends Ai_ActionFinished.
 */
using UnityEngine;

namespace Foosball.Ai.Avatar
{
    class ReceiveCenter : AvatarState, IFinishableState
    {
        const float c_HeadOffset = 0.5f;   // common offset to add to the position when heading the ball 
        const float c_LowVolleyOffset = 0.35f;   // common offset to add to the position when swifting with low ball position
        const float c_HighVolleyOffset = 0.7f;   // common offset to add to the position when swifting with high ball position

        /// <summary>
        /// Fetched in Enter; Exit and AbortRecieveCenter send through it, so they rely on Enter
        /// having run first.
        /// </summary>
        JalbeVio.NotifierManager m_NotifierManager = null;

        /// <summary>
        /// Once set, Update stops choosing, and OnActionFinished waits for Shoot or DropBall
        /// instead of CatchBall.
        /// </summary>
        bool m_ActionChoosen = false;
        /// <summary>
        /// Seconds until the ball is nearest m_BallFinalPosition; rewritten by each prediction
        /// pass, and it only goes negative once the ball is at or past that point.
        /// </summary>
        float m_CenterTime;

        Vector3 m_BallFinalPosition = Vector3.zero;
        Vector3 m_AvatarFinalPosition = Vector3.zero;
        /// <summary>
        /// Ball target minus avatar target, given to PursuitSteer as its offset; Exit resets the
        /// steering offset to zero.
        /// </summary>
        Vector3 m_Offset = Vector3.zero;

        /// <summary>
        /// The constructor already sets this, so a human-controlled receiver always shoots on its
        /// first chance.
        /// </summary>
        bool m_HumanHasChoosen = false;        
        /// <summary>
        /// True when the avatar enters moving faster than 1, or more than 1 unit from
        /// m_AvatarFinalPosition; it gates pursuit steering and the walk to the final point.
        /// </summary>
        bool m_CenterInMove = false;

        /// <summary>
        /// Smallest squared distance found in the current prediction pass; reset to float.MaxValue
        /// before each pass.
        /// </summary>
        float m_CachedDistance = 0f;

        /// <summary>
        /// In interception mode distances use the NoY gap, the target height follows the
        /// prediction, and an abort returns straight to the default state.
        /// </summary>
        bool m_Interception = false;

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public ReceiveCenter(float centerTime, Vector3 position, Vector3 ballPosition, bool interception)
        {
            m_CenterTime = centerTime;
            m_HumanHasChoosen = true;
            m_BallFinalPosition = ballPosition;
            m_AvatarFinalPosition = position;
            m_Offset = m_BallFinalPosition - m_AvatarFinalPosition;
            m_Interception = interception;
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        /// <summary>
        /// OnEnter state()
        /// </summary>
        public override void Enter()
        {
            base.Enter();
            
            //get a reference on notification manager
            m_NotifierManager = JalbeVio.Singleton<JalbeVio.NotifierManager>.Instance;
           
            //-----------------------------------------            
            Brain.AiTeam.ActionInProgress = true;

            //-----------------------------------------
            GoToVehicle(Ball.Vehicle, 0.25f);
            // Uses the constructor's time; the refined time from UpdatePredictionTime below only
            // reaches PursuitSteer on the first Update.
            Brain.PursuitSteer.PredictionTime = m_CenterTime;
            Brain.PursuitSteer.Offset = m_Offset;

            UpdatePredictionTime();

            m_CenterInMove = AvatarControlled.IsMoving() && AvatarControlled.CurrentSpeed > 1f;
            m_CenterInMove |= (m_AvatarFinalPosition - Position).sqrMagnitude > 1f;

            // Update clears inertia every frame, so this lasts only until the first update.
            AvatarVehicle.HasInertia = m_CenterInMove;
        }
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public override void OnDrawGizmos()
        {
            Vector3 YOffset = Vector3.up * .2f;
            Gizmos.color = Color.green;
            JalbeVio.GizmosTools.DrawArrow(Position + YOffset, m_AvatarFinalPosition + YOffset);

            Gizmos.color = Color.yellow;
            JalbeVio.GizmosTools.DrawArrow(Ball.Position + YOffset, m_BallFinalPosition + YOffset);

            Gizmos.color = Color.red;
            JalbeVio.GizmosTools.DrawArrow(m_AvatarFinalPosition + YOffset, m_BallFinalPosition + YOffset);
        }
        
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        /// <summary>
        /// update state()
        /// </summary>
        public override void Update()
        {
            AvatarVehicle.HasInertia = false;

            // Counting down before the prediction lets the time go negative once the prediction
            // reports the ball at its closest point.
            m_CenterTime -= Time.deltaTime;

            base.Update();
            
            UpdatePredictionTime();

            // A centre taken by any other player is lost; the return skips the rest of the frame.
            if (SomebodyHasBall() && !IsBallHolder())
            {
                AbortRecieveCenter();
                return;
            }

            // A holder keeps driving the ball with zero time left, even past the -0.6 s limit.
            if (IsBallHolder())
                AvatarControlled.ControlBall(Ball.Position, m_BallFinalPosition, 0, true);

            // The receiver gets 0.6 s after the predicted arrival; past that, one without the ball
            // aborts.
            if (m_CenterTime < -.6f)
            {
                if (!IsBallHolder())
                    AbortRecieveCenter();
            }
            else
            {
                // Order matters: GoToPosition only runs, and moves the avatar, while it is still
                // walking in without control; ControlBall starts once it reports arrival within
                // 0.1.
                if (IsBallHolder() || AvatarControlled.IsControllingBall() || !m_CenterInMove || GoToPosition(m_AvatarFinalPosition, 0.1f))
                {
                    AvatarControlled.ControlBall(Ball.Position, m_BallFinalPosition, m_CenterTime, true);
                }                

                // Retried every frame until a choice succeeds, so an AI that finds no reason to
                // shoot tries again next frame.
                if (!m_ActionChoosen)
                {
                    if (DataTable.GetHumanPlayer(AvatarControlled) == null)
                    {
                        // AI
                        if (ChooseActionWithBall()) m_ActionChoosen = true;
                    }
                    else            // Human player
                    {
                        if (ChooseHumanAction()) m_ActionChoosen = true;
                    }
                }             

                // Freezes at its last value once the -0.6 s limit has passed.
                Brain.PursuitSteer.PredictionTime = m_CenterTime;
            }

            Brain.PursuitSteer.Active = m_CenterInMove;
        }
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        /// <summary>
        /// OnExit state()
        /// </summary>
        public override void Exit()
        {
            base.Exit();

            AvatarVehicle.HasInertia = false;

            Brain.AiTeam.ActionInProgress = false;
            Brain.LockedByEvent = false;
            Brain.PursuitSteer.Offset = Vector3.zero;

            m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Ai_ActionFinished, Brain);
        }
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        /// <summary>
        /// OnActionFinished()
        /// </summary>
        /// <param name="owner">action observable</param>
        /// <param name="evt">action event</param>
        public void OnActionFinished(Sports.Observation.AObservableObject<Observation.AvatarActionEvent> owner, Observation.AvatarActionEvent evt)
        {
            // Events from other avatars are ignored.
            if (evt.m_AvatarCaller == AvatarControlled)
            {
                // After a choice, only a shot or drop ends the state; before one, the catch ends
                // it.
                if (m_ActionChoosen)
                {
                    if (evt.m_Action == Observation.AvatarActionEvent.EValue.Shoot
                        || evt.m_Action == Observation.AvatarActionEvent.EValue.DropBall)
                        EndRecieveCenter();
                }
                else
                {
                    if (evt.m_Action == Observation.AvatarActionEvent.EValue.CatchBall)
                        EndRecieveCenter();
                }

                // A fall on contact aborts whether or not an action was chosen.
                if (evt.m_Action == Observation.AvatarActionEvent.EValue.FallOnContact)
                    AbortRecieveCenter();
            }
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------              

        public void ChooseShoot()
        {
            m_HumanHasChoosen = true;
        }

        public void EndRecieveCenter()
        {
            Brain.LockedByEvent = false;
            Brain.DefaultState();
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------       
        public bool IsIntercepting()
        {
            return m_Interception;
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------                  
        void AbortRecieveCenter()
        {
            AvatarControlled.MissControlPass();

            // An interceptor returns to its default state at once; a planned receiver sends
            // AbortPass instead and makes no state change here.
            if (m_Interception)
            {
                Brain.LockedByEvent = false;
                Brain.DefaultState();
            }
            else
            {
                if (DebugComponent_AI.DisplayBritetix)
                    JalbeVio.Logger.LogYellow("AbortRecievePass " + m_CenterTime);

                m_NotifierManager.SendEvent(MelvoNia.Constants.Game.EBallEvent.AbortPass);
            }
        }

        /// <summary>
        /// Shoots when the cone is narrower than AlwaysShootMinCone, when the receiver is nearer
        /// the opponent goal than their keeper, at point blank, or when CouldShoot agrees;
        /// otherwise returns false so Update retries.
        /// </summary>
        bool ChooseActionWithBall()
        {
            //45 ° shoot = 1
            //-45 ° shoot = -1
            Vector2 cone = Brain.ComputeShootDirection();

            // Both are squared distances, so comparing them compares the true distances.
            float myDistanceToGoal = (Position - OpponentGoal.Position).sqrMagnitude;
            float opponentKeeperDistanceToGoal = (OpponentTeam.AiBrain.GoalKeeper.Position - OpponentGoal.Position).sqrMagnitude;

            if (cone.y - cone.x < Brain.GetConstant("AlwaysShootMinCone") || myDistanceToGoal < opponentKeeperDistanceToGoal)
            {
                Shoot();
                return true;
            }

            //point blank shoot
            if (myDistanceToGoal < 36f)
            {
                // 36 is squared, so this means within 6 units of the goal position.
                Shoot();
                return true;
            }

            if (Brain.CouldShoot())
            {
                Shoot();
                return true;
            }

            return false;
        }

        bool ChooseHumanAction()
        {
            if (m_HumanHasChoosen)
            {
                Shoot();
                return true;
            }

            return false;
        }

        void Shoot()
        {
            Brain.PrepareShoot();
            Brain.Shoot();
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        void UpdatePredictionTime()
        {
            // Reset so the first predicted sample always counts as the best so far.
            m_CachedDistance = float.MaxValue;
            // Saved because PredictionCondition overwrites m_CenterTime during the pass.
            float centerTime = m_CenterTime;

            JalbeVio.Physics.PhysicPrediction.PredictPhysic(Ball.Position, Ball.Velocity, PredictionCondition);

            // A ball at or past its closest point gives 0: the countdown then goes on, so the
            // give-up time after the arrival can run out.
            if (m_CenterTime <= 0f)
                m_CenterTime = centerTime;
        }

        /// <summary>
        /// Returns false while each sample is closer than the best so far, so the pass ends at the
        /// first sample that is not closer. Example: squared distances 4, 1, 0.25, 0.5 at 0.1, 0.2,
        /// 0.3, 0.4 s leave m_CenterTime at 0.3.
        /// </summary>
        protected bool PredictionCondition(Vector3 position, Vector3 velocity, float timeElapsed)
        {
            // stop predicting after 2 seconds
            if (timeElapsed >= 2f)
                return true;

            float distance = 0f;

            if (m_Interception)
                distance = (m_BallFinalPosition - position).NoY().sqrMagnitude;
            else
                distance = (m_BallFinalPosition - position).sqrMagnitude;

            if (distance < m_CachedDistance)
            {
                m_CachedDistance = distance;
                m_CenterTime = timeElapsed;

                // The interception target takes the ball's predicted height at its closest point.
                if (m_Interception)
                    m_BallFinalPosition.y = position.y;

                return false;
            }

            return true;
        }
    }
}
