/*
 * Shared base for goalkeeper FSM states. It caches the owning brain as an AiGoalKeeper when the
 * FSM is assigned and offers reflex and interception tests to subclasses. ReflexPass dispatches a
 * held ball or, when nobody holds the ball, places for a dive on its predicted path.
 * CanInterceptBall and CanInterceptPlayer decide whether leaving the goal to chase the loose ball
 * or the opposing carrier is worthwhile.
 */
using UnityEngine;
using JalbeVio;
using Foosball.Avatar;

using Foosball.Team;
using Foosball.Ai.Avatar;
using Foosball.Observation;
using JalbeVio.Physics;
using JalbeVio.FSM;

namespace Foosball.Ai.GoalKeeper
{
  public class GoalState : AvatarState
	{
    protected AiGoalKeeper m_AiGoalKeeper;
    protected bool m_OutOfZone;

		public GoalState() 
		{
		}
		
		override public void Enter() 
		{
      base.Enter();
		}

    protected override bool ReflexPass()
    {
      if (IsBallHolder())
      {
        Brain.DispatchBall();
        return true;
      }

      // Skipped while already placing or diving, so a reflex never restarts a dive.
      if (false == Brain.IsPlacingForDive() && false == Brain.IsDiving())
      {
        Vector3 divingPoint = Vector3.zero;
        float time = 0;

        if (false == SomebodyHasBall())
        {
          if (Brain.MustDiveOnBall(ref divingPoint, ref time))
          {
            Brain.PlaceForDive(divingPoint, false);
            return true;
          }
        }
      }

      return false;
    }


		/// <summary>
		/// Brain is only set through this setter; it is null if the FSM is not an AiGoalKeeper.
		/// </summary>
		public override JalbeVio.FSM.IFiniteStateMachine FSM 
		{
			get 
			{
				return base.FSM;
			}
			set 
			{
        base.FSM = value;
        m_AiGoalKeeper= value as AiGoalKeeper;
      }
    }

    protected bool DoesInterceptBall()
    {
      if (Brain.GetClock(AiAvatar.EClockName.InterceptBall))
      {
        return CanInterceptBall(); 
      }

      return false;
    }

    /// <summary>
    /// Only a loose ball qualifies, judged at its position GoalBallPredictionTime ahead.
    /// </summary>
    protected bool CanInterceptBall()
    {
      Vector3 ballPos = Ball.Vehicle.PredictFuturePosition(Brain.GetConstant("GoalBallPredictionTime"));

      // Do we have to take the ball?
      if (Brain.BallHolder == null)
      {
        // don't touch the ball when ennemy is controling it and may exit field
        if (DataTable.LatestBallToucher != null && DataTable.LatestBallToucher.Team.TeamIdentifier != Team.TeamIdentifier && Field.IsOutOfField(ballPos))
        {
          return false;
        }

        // The keeper goes only if that point is close enough to the goal and the keeper wins both
        // comparisons by DistanceAdvantageForOutlet. With advantage 4, keeper-ball 9, and the
        // enemy 16 from the keeper and 20 from the ball (all squared), 9 < 16 + 4 and 9 < 20 − 4,
        // so it returns true.
        float ballGoalDistSqr = (ballPos - Goal.Position).sqrMagnitude;
        if (ballGoalDistSqr < Brain.GetConstant("SqrGoalKeeperGoalMaxDistance"))
        {
          float meBallDistSqr = (ballPos - Position).sqrMagnitude;
          float closestEnnemyBallDistSqr = (Brain.ClosestEnnemy.Position - Position).sqrMagnitude;

          // Am I an outlet?
          if (meBallDistSqr < closestEnnemyBallDistSqr + Brain.GetConstant("DistanceAdvantageForOutlet"))
          {
            // Does closest ennemy won't beat me?
            float closestEnnemyMeDistSqr = (Brain.ClosestEnnemy.Position - ballPos).sqrMagnitude;
            if (meBallDistSqr < closestEnnemyMeDistSqr - Brain.GetConstant("DistanceAdvantageForOutlet"))
            {
              return true;
            }      
          }
        }
      }

      return false;
    }

    /// <summary>
    /// The carrier is a target only when the opponent holds the ball and the own team is not in
    /// phase. A duel exists when either vehicle is in the other's neighborhood and the keeper is
    /// not behind the carrier, or whenever the carrier is within 5 units (25 squared) of the goal.
    /// The carrier must also be in the keeper zone, with nothing but itself in line.
    /// </summary>
    protected bool CanInterceptPlayer()
    {
      if (OpponentTeamHasBall() && false == Brain.AiTeam.IsInPhase())
      {
        bool isduelIntercept = BallHolder.Vehicle.IsInNeighborhood(AvatarVehicle, 0f, Brain.GetConstant("SqrMaxPlayerInterceptionDistance"), 0.707f);
        isduelIntercept |= AvatarVehicle.IsInNeighborhood(BallHolder.Vehicle, 0f, Brain.GetConstant("SqrMaxPlayerInterceptionDistance"), 0.707f);
        isduelIntercept &= false == BallHolder.Vehicle.isBehind(Position);

        isduelIntercept |= (BallHolder.Position - Goal.Position).sqrMagnitude < 5 * 5;

        if (isduelIntercept && Goal.IsInGoalKeeperZone(BallHolder.Position))
        {
          IAvatar avatarInMiddle = Brain.HaveNothingBetweenMeAnd(BallHolder.Position);
          if (avatarInMiddle == null || avatarInMiddle == BallHolder)
          {
            return true;
          }
        }
      }

      return false;
    }

    public AiGoalKeeper Brain { get { return m_AiGoalKeeper; } }
	}
}
