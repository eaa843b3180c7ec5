/*
 * Drives an AI ball carrier past an opponent by keeping it at a sideways offset from that opponent
 * until it gets beyond it or comes close enough to the opposing goal. Enter makes two random
 * choices once: whether to feint, and whether to use a fixed team-side direction. Every Update
 * then recomputes the offset through ComputeOverflowPosition and steers toward the threat's
 * position plus that offset. The state returns the brain to its default state as soon as the
 * avatar loses the ball or MakeAction reports completion. Exit flags replacement and restarts the
 * overflow clock.
 */
namespace Foosball.Ai.Avatar
{
  using System;
  using UnityEngine;
  using JalbeVio.Steering;
  using Foosball.Avatar;

  class Overflowing : TimedAvatarState
  {
    /// <summary>
    /// The opponent being overflowed; its position anchors both the target point and the stop test.
    /// </summary>
    private Vehicle m_Threat;
    private bool m_OverflowWithFeint;
    private bool m_OverflowInTeamSide;
    /// <summary>
    /// Adds deltaTime on every ComputeOverflowPosition call, including the one made in Enter, and
    /// is never reset in this class.
    /// </summary>
    private float m_FeintTimer;

    /// <summary>
    /// Offset from the threat to the point to reach, with length OverflowDist before any clamping
    /// to the field.
    /// </summary>
    Vector3 m_OverflowOffset = Vector3.zero;

    #region Constructors and Destructors

    public Overflowing(Vehicle threat)
    {
      m_Threat = threat;
    }

    #endregion

    #region Methods From State

    public override void Enter()
    {
      base.Enter();
      this.Brain.Containment = true;
      // Each roll happens once per entry, so the choice holds for the whole overflow.
      this.m_OverflowWithFeint = (UnityEngine.Random.value < this.Brain.GetConstant("FeintProbability"));
      this.m_OverflowInTeamSide = (UnityEngine.Random.value < this.Brain.GetConstant("OverflowInTeamSide"));
      ComputeOverflowPosition();
    }

    public override void Update()
    {
      if (!this.IsBallHolder())
      {
        this.Brain.DefaultState();
      }
      else
      {
        base.Update();
        if (MakeAction())
        {
          this.Brain.DefaultState();
        }
      }
    }

    public override void Exit()
    {
      base.Exit();
      this.Brain.Replacment = true;
      this.Brain.ResetClock(AiAvatar.EClockName.Overflow);
    }

    #endregion

    #region Debug Methods

    public override void OnDrawGizmos()
    {
      Vector3 offset = 0.1f * Vector3.up;

      if (this.m_OverflowInTeamSide)
      {
        Gizmos.color = Color.green;
      }
      else
      {
        Gizmos.color = Color.yellow;
      }
      Gizmos.DrawLine(offset + Position, offset + Brain.HomePosition);

      if (this.m_OverflowWithFeint)
      {
        if (this.m_FeintTimer < this.Brain.GetConstant("FeintDuration"))
        {
          Gizmos.color = Color.red;
        }
        else
        {
          Gizmos.color = Color.green;
        }
      }
      else
      {
        Gizmos.color = Color.green;
      }

      Gizmos.DrawLine(offset + Position, offset + Position + m_OverflowOffset);
    }

    #endregion

    #region Private Methods

    #region Actions

    /// <summary>
    /// Returns true when the overflow is over. For a left-side team that happens once its x exceeds
    /// the threat's x by more than 1, or once it is within OverflowStopDist of the opponent goal
    /// along x. The right-side test mirrors both signs.
    /// </summary>
    private bool MakeAction()
    {
      ComputeOverflowPosition();

      if (this.Team.IsLeftSide)
      {
        if ((this.Position.x - m_Threat.Position.x > 1f)
          || (this.OpponentGoal.Position.x - this.Position.x < this.Brain.GetConstant("OverflowStopDist")))
        {
          return true;
        }
      }
      else
      {
        if ((this.Position.x - m_Threat.Position.x < -1f)
          || (this.Position.x - this.OpponentGoal.Position.x < this.Brain.GetConstant("OverflowStopDist")))
        {
          return true;
        }
      }
      // Because of the short-circuit, LookAt is only called after GoToPosition returns true, and
      // both must succeed to finish.
      if (GoToPosition(m_Threat.Position + this.m_OverflowOffset) &&
        LookAt(this.OpponentGoal.Position))
      {
        return true;
      }

      return false;
    }

    #endregion

    /// <summary>
    /// Builds m_OverflowOffset from the part of the vector to the threat that is perpendicular to
    /// the direction home, negated so that it points away from the threat.
    /// </summary>
    private void ComputeOverflowPosition()
    {
      // calcul de la position où suivre le rod de l'adversaire
      Vector3 b = UnityEngineExtensions.NormalizedSafe(this.Brain.HomePosition - this.Position);
      Vector3 v = m_Threat.Position - this.Position;
      // Example: with b = (1,0,0) and v = (2,0,3), Dot(b,v) = 2 and v - 2b = (0,0,3), so offset =
      // (0,0,-3).
      Vector3 offset = -(v - (Vector3.Dot(b, v) * b));

      // The team-side choice replaces the computed direction with plus z for the left side and
      // minus z for the right side; any other side value keeps the computed one.
      if (this.m_OverflowInTeamSide)
      {
        if (this.Brain.AiTeam.CurrentSide == MelvoNia.Constants.Game.ESide.Left)
        {
          offset = new Vector3(0f, 0f, 1f);
        }
        else if (this.Brain.AiTeam.CurrentSide == MelvoNia.Constants.Game.ESide.Right)
        {
          offset = new Vector3(0f, 0f, -1f);
        }
      }

      if (this.m_OverflowWithFeint)
      {
        this.m_FeintTimer += UnityEngine.Time.deltaTime;
        // While the feint lasts the offset is flipped, so the avatar first heads to the opposite
        // side.
        if (this.m_FeintTimer < this.Brain.GetConstant("FeintDuration"))
        {
          offset = -offset;
        }
      }

      this.m_OverflowOffset = this.Brain.GetConstant("OverflowDist") * UnityEngineExtensions.NormalizedSafe(offset);

      // An unmarked avatar has the offset shortened per axis so that the threat's position plus
      // the offset stays inside the field; the field's 2D y bound is used for world z. Example:
      // threat z = 4, offset z = 3 and a top bound of 5 give 7 > 5, so offset z becomes 1.
      if (!this.Brain.IsMarked())
      {
        if (m_Threat.Position.z + this.m_OverflowOffset.z < this.Field.BottomLeftBound.y)
        {
          this.m_OverflowOffset.z = this.Field.BottomLeftBound.y - m_Threat.Position.z;
        }
        if (m_Threat.Position.z + this.m_OverflowOffset.z > this.Field.TopRightBound.y)
        {
          this.m_OverflowOffset.z = this.Field.TopRightBound.y - m_Threat.Position.z;
        }
        if (m_Threat.Position.x + this.m_OverflowOffset.x < this.Field.BottomLeftBound.x)
        {
          this.m_OverflowOffset.x = this.Field.BottomLeftBound.x - m_Threat.Position.x;
        }
        if (m_Threat.Position.x + this.m_OverflowOffset.x > this.Field.TopRightBound.x)
        {
          this.m_OverflowOffset.x = this.Field.TopRightBound.x - m_Threat.Position.x;
        }
      }
    }

    #endregion
  }
}
