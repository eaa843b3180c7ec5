/*
 * Goalkeeper state that charges an opponent carrying the ball near the goal. It closes on the ball
 * and launches a tackle once within TackleWithHandLaunchDistance. Afterwards it keeps the keeper
 * facing the ball while moving either the keeper or the ball toward the catch position. It returns
 * to DefaultState as soon as possession changes, interception stops being possible, the ball
 * leaves the keeper zone, the timeout expires or a Tackle action finishes.
 */
using UnityEngine;
using Foosball.Avatar;
using Foosball.HumanPlayer;
using Foosball.Observation;
using Foosball.Ai.Avatar;
using JalbeVio.FSM;
using Foosball.Team;
using JalbeVio.Physics;
using JalbeVio.Steering;
using static MelvoNia.Constants.Game;
using JalbeVio;
using MelvoNia.Constants.Event;

namespace Foosball.Ai.GoalKeeper
{
  internal class Tackling : TimedGoalState, IFinishableState
	{
    private IAvatar m_Target;
    private bool m_ActionDone = false;
    private Vector3 m_Prediction = Vector3.zero;
    private bool m_FreezedTarget = false;

    public Tackling(IAvatar target)
      : base()
    {
      m_Target = target;
    }

    /// <summary>
    /// Avoidance, containment and look steering are switched off so the keeper can leave its zone
    /// rectangle and aim itself. Inertia is on only until the first Update clears it.
    /// </summary>
    override public void Enter()
    {
      base.Enter();
      Brain.Avoidance = false;
      AvatarVehicle.HasInertia = true;
      Brain.Containment = false;
      AvatarVehicle.LookEnabled = false;

      Singleton<NotifierManager>.Instance.SendEvent(EEvent.Stats_KeepIntercept, (object[])null);
    }

    override public void Update()
    {
      AvatarVehicle.HasInertia = false;

      // The exit checks run before base.Update, so a finished duel leaves immediately rather than
      // waiting for the timeout.
      if (IsBallHolder() || BallHolder == null || Team.HasTheBall())
      {
        Brain.DefaultState();
        return;
      }

      if (!CanInterceptPlayer())
      {
        Brain.DefaultState();
        return;
      }

      if (false == Goal.IsInGoalKeeperZone(Ball.Position))
      {
        Brain.DefaultState();
        return;
      }

      base.Update();


      // PrepareAction keeps pursuing until the ball is in range. The tackle is sent once, and
      // later frames run the follow-up below.
      if (PrepareAction())
      {
        if (false == m_ActionDone)
        {
          m_ActionDone = MakeAction();
        }
        else
        {
          AvatarControlled.Transform.LookAt(Ball.Position.NoY(), Vector3.up);

          // This is the point short of the ball, along the flattened direction toward it, by the
          // horizontal distance from the avatar to its catch position.
          Vector3 wantedPos = Ball.Position - (Ball.Position - Position).NoY().NormalizedSafe() * (AvatarControlled.Position - AvatarControlled.CatchPosition).NoY().magnitude;

          // If that point lies ahead, the keeper moves to it at 7 units per second; otherwise the
          // ball is pulled to the catch position at the same rate.
          if (AvatarVehicle.isAhead(wantedPos))
          {
            AvatarControlled.Transform.MoveTowards(wantedPos.NoY(), 7f * Time.deltaTime);
          }
          else
          {
            Ball.Transform.MoveTowards(
              AvatarControlled.CatchPosition.NoY(), 7f * Time.deltaTime
              );
          }
        }
      }
    }

    override public void Exit()
    {
      base.Exit();    
    }

    /// <summary>
    /// GoToVehicle is true once the ball is within TackleWithHandLaunchDistance; until then,
    /// pursuit leads the ball by TacklePredictionTime.
    /// </summary>
    public bool PrepareAction()
    {
      if (GoToVehicle(Ball.Vehicle, Brain.GetConstant("TackleWithHandLaunchDistance"))) return true;

      Brain.PursuitSteer.PredictionTime = Brain.GetConstant("TacklePredictionTime");

      return false;
    }

    /// <summary>
    /// Aims at the ball shifted by m_Prediction, which RefreshPrediction sets to the ball velocity
    /// times TacklePredictionTime.
    /// </summary>
    public bool MakeAction()
    {
      Brain.Tackle((Ball.Position + m_Prediction - Position).NormalizedSafe());
      return true;
    }

    public override void OnDrawGizmos()
    {
      
    }

    #region Events


    public void OnActionFinished(Sports.Observation.AObservableObject<Foosball.Observation.AvatarActionEvent> owner, Foosball.Observation.AvatarActionEvent evt)
    {
      if (evt.m_Action == AvatarActionEvent.EValue.Tackle)
      {
        Brain.DefaultState();
      }
    }
    #endregion

    #region properties
    /// <summary>
    /// Settable so AiGoalKeeper.Tackling can retarget the running state.
    /// </summary>
    public IAvatar Target
    {
      get { return m_Target; }
      set { m_Target = value; }
    }
    #endregion

    #region Private Methods


    /// <summary>
    /// Locks the target. A human player loses all input and an AI target has its brain disabled;
    /// either way, the target is driven along its current forward with avoidance off.
    /// </summary>
    private void FreezeTarget()
    {
      m_FreezedTarget = true;

      HumanPlayer.HumanPlayer HP = DataTable.GetHumanPlayer(m_Target) as HumanPlayer.HumanPlayer;
      if (HP != null)
      {
        HP.RestrictToContext(HumanPlayer.HumanPlayer.EContext.NoInput);
      }
      else
      {
        m_Target.AiBrain.Enable = false;
      }

      m_Target.Vehicle.CanMove = true;
      m_Target.AiBrain.DirectionSteer.Active = true;
      m_Target.AiBrain.DirectionSteer.Direction = m_Target.Forward;

      m_Target.AiBrain.Avoidance = false;
    }

    /// <summary>
    /// Undoes FreezeTarget only if it ran. Humans get input back, but their vehicle stops and their
    /// AI brain stays off; AI targets regain their brain. The direction steer is released in both
    /// cases.
    /// </summary>
    private void UnfreezeTarget()
    {
      if (m_FreezedTarget)
      {
        HumanPlayer.HumanPlayer HP = DataTable.GetHumanPlayer(m_Target) as HumanPlayer.HumanPlayer;
        if (HP != null)
        {
          HP.RestrictToContext(HumanPlayer.HumanPlayer.EContext.AllInput);
          m_Target.Vehicle.CanMove = false;
          m_Target.AiBrain.Enable = false;
        }
        else
        {
          m_Target.AiBrain.Enable = true;
        }
        m_Target.AiBrain.DirectionSteer.Active = false;
      }

      m_FreezedTarget = false;
    }



    /// <summary>
    /// False if the own team has the ball, if the carrier is the opposing keeper inside its own
    /// zone, if the keeper faces its goal with a squared distance to it below
    /// TackleWithHandLaunchDistance, or if interception is no longer possible.
    /// </summary>
    private bool StillCanTackle()
    {
      if (TeamHasBall()) return false;

      if (AiBallHolder.IsGoal && OpponentGoal.IsInGoalKeeperZone(Ball.Position)) return false;

      if (AvatarVehicle.isAhead(Goal.Position))
      {
        if ((Goal.Position - Position).sqrMagnitude < Brain.GetConstant("TackleWithHandLaunchDistance")) return false;
      }

      if (false == CanInterceptPlayer()) return false;

      return true;
    }

    private void RefreshPrediction()
    {
      m_Prediction = Ball.Velocity;
      m_Prediction *= Brain.GetConstant("TacklePredictionTime");
    }

    private bool isTargetStatic()
    {
      return false == Target.IsMoving();
    }

    #endregion

  }
}
