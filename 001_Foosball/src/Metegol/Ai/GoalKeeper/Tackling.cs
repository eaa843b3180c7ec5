using UnityEngine;
using Sports.Observation;
using JalbeVio.FSM;
using JalbeVio.Physics;
using JalbeVio.Steering;
using Metegol.Observation;
using Metegol.Avatar;
using Metegol.Ai.Avatar;
using Metegol.Ai;
using Metegol.HumanPlayer;
using MelvoNia.Constants;
using MelvoNia.Config;

namespace Metegol.Ai.GoalKeeper
{
    /// <summary>
    /// Goalkeeper state that closes on the opponent holding the ball and tackles once in reach. It
    /// ends through Brain.DefaultState when the holder is lost, out of range or outside the
    /// goalkeeper zone, when the Tackle action finishes, or when the TimedGoalState timeout runs
    /// out.
    /// </summary>
    class Tackling : TimedGoalState, IFinishableState
    {
        Vector3 m_Prediction = Vector3.zero;
        IAvatar m_Target;
        bool m_ActionDone = false;
        bool m_FreezedTarget = false;

        public Tackling(IAvatar target) : base()
        {
            Target = target;
        }

        public override void Enter()
        {
            base.Enter();

            // Avoidance, containment and look steering are off so the run is not pulled back
            // toward the goal or deflected by nearby players.
            Brain.Avoidance = false;
            AvatarVehicle.HasInertia = true;
            Brain.Containment = false;
            AvatarVehicle.LookEnabled = false;

            JalbeVio.Singleton<JalbeVio.NotifierManager>.Instance.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_KeepIntercept, null);
        }

        public override void Update()
        {
            // Inertia is only set on Enter; every frame of the pursuit runs without it.
            AvatarVehicle.HasInertia = false;

            // Check state
            if (IsBallHolder() || BallHolder == null || !CanInterceptPlayer() || !Goal.IsInGoalKeeperZone(Ball.Position))
            {
                Brain.DefaultState();
                return;
            }            

            base.Update();

            if(PrepareAction())// We are right in front of the player, the attack can start
            {
                // The tackle is issued once per state; afterwards the state only keeps the ball
                // close.
                if (!m_ActionDone)
                {
                    m_ActionDone = MakeAction();
                }
                else
                {
                    // The action is done, keep the ball within reach
                    AvatarControlled.Transform.LookAt(Ball.Position.NoY(), Vector3.up); // Even when blocked in a tackle, we must observe the ball
                    // The ball direction scaled to the horizontal keeper-to-catch-point distance.
                    // For example, with the catch point 0.8 units from the keeper, this is a
                    // 0.8-long vector pointing at the ball.
                    Vector3 catchLimit = (Ball.Position - Position).NoY().NormalizedSafe() * (AvatarControlled.Position - AvatarControlled.CatchPosition).NoY().magnitude;
                    if (AvatarVehicle.isAhead(Ball.Position - catchLimit)) // Catch by foot reach
                        AvatarControlled.Transform.MoveTowards((Ball.Position - catchLimit).NoY(), 7f * Time.deltaTime);
                    else // Ball catch reach
                        Ball.Transform.MoveTowards(AvatarControlled.CatchPosition.NoY(), 7f * Time.deltaTime);
                }
            }
        }

        public override void Exit()
        {
            base.Exit();
            // Clears inertia here too, in case the state exits before any Update.
            AvatarVehicle.HasInertia = false;
        }

        public bool PrepareAction()
        {
            if(GoToVehicle(Ball.Vehicle, Brain.GetConstant("TackleWithHandLaunchDistance")))
            {                
                return true;
            }
            else
            {
                // Set while still approaching, so it applies to the pursuit from the next frame
                // on.
                Brain.PursuitSteer.PredictionTime = Brain.GetConstant("TacklePredictionTime");
            }

            return false;
        }

        public bool MakeAction()
        {
            // m_Prediction stays zero unless RefreshPrediction has run, in which case the tackle
            // aims straight at the ball.
            Brain.Tackle((Ball.Position + m_Prediction - Position).NormalizedSafe());

            return true;
        }

        public override void OnDrawGizmos()
        {
        }

        public void OnActionFinished(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
        {
            // Only the Tackle action ends the state; other finished actions are ignored.
            if (evt.m_Action == AvatarActionEvent.EValue.Tackle)
                Brain.DefaultState();
        }

        /// <summary>
        /// Human players lose all input and AI players lose their brain. The vehicle is still
        /// allowed to move along its current forward.
        /// </summary>
        void FreezeTarget()
        {
            m_FreezedTarget = true;

            // Stop the player for getting ready for contact
            HumanPlayer.HumanPlayer humanPlayer = DataTable.GetHumanPlayer(Target) as HumanPlayer.HumanPlayer;
            if(humanPlayer != null)
                humanPlayer.RestrictToContext(HumanPlayer.HumanPlayer.EContext.NoInput);
            else
                Target.AiBrain.Enable = false;
            Target.Vehicle.CanMove = true; // Be sure he can move
            Target.AiBrain.DirectionSteer.Active = true; // He has a deviation vector, used at the restart of his motion
            Target.AiBrain.DirectionSteer.Direction = Target.Forward; // Give a direction
            Target.AiBrain.Avoidance = false; // No need to avoid anything, he's just in front of the ball
        }

        void UnfreezeTarget()
        {
            // Only undoes a freeze made by FreezeTarget; the flag is cleared, so a second call
            // does nothing.
            if (m_FreezedTarget)
            {
                HumanPlayer.HumanPlayer humanPlayer = DataTable.GetHumanPlayer(Target) as HumanPlayer.HumanPlayer;
                if (humanPlayer != null)
                {
                    humanPlayer.RestrictToContext(HumanPlayer.HumanPlayer.EContext.AllInput);                    
                    Target.Vehicle.CanMove = false;
                    Target.AiBrain.Enable = false;
                }
                else
                    Target.AiBrain.Enable = true;
                Target.AiBrain.DirectionSteer.Active = false; // Remove the deviation vector
            }

            m_FreezedTarget = false;
        }

        bool StillCanTackle()
        {
            // The player is walking out of his goal
            if(AvatarVehicle.isAhead(Goal.Position))
            {
                if ((Goal.Position - Position).sqrMagnitude < Brain.GetConstant("TackleWithHandLaunchDistance"))
                {
                    return false; // You are standing no more than a dist (not aside)
                }
            }

            if(!CanInterceptPlayer())
                return false; // The player got away from his dribble, can't catch...

            return true;
        }

        void RefreshPrediction()
        {
            // For example, velocity (4, 0, 2) with a TacklePredictionTime of 0.5 gives an offset
            // of (2, 0, 1).
            m_Prediction = Ball.Velocity;
            m_Prediction *= Brain.GetConstant("TacklePredictionTime");
        }

        bool isTargetStatic()
        {
            return !Target.IsMoving();
        }

        #region Accessors

        public IAvatar Target
        {
            get { return m_Target; }
            set { m_Target = value; }
        }

        #endregion
    }
}
