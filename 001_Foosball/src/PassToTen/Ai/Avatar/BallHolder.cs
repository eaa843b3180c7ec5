/*
 * Drives an AI avatar while it holds the ball. Each frame it first leaves for the default state if
 * it no longer has the ball. It then tries to pass, and only if no pass is made does it react to
 * marking: it dodges when it will be marked, or evades the closest enemy when it already is.
 */
namespace PassToTen.Ai.Avatar
{
  using Foosball.Ai.Avatar;
  using UnityEngine;
  using PassToTen.Steering;
  using JalbeVio;

  class BallHolder : AvatarState
  {
    private float bugTime;
    private string debugString = string.Empty;

    #region State
    /// <summary>
    /// Turns on avoidance of all players and freeing for the whole time the avatar carries the
    /// ball.
    /// </summary>
    public override void Enter()
    {
      base.Enter();

      Brain.Avoidance = true;
      Brain.AvoidMask = RadarPTT.EFilterMask.AllPlayer;
      Brain.Freeing = true;
    }

    // ------------------------------------------------------------------------

    public override void Update()
    {
      if (!IsBallHolder())
      {
        Brain.DefaultState();
        return;
      }

      // Try to make a pass
      if (TryPass())
        return;

      // The dodge check comes first, so evasion runs only when no marking is expected yet but the
      // avatar is already marked.
      if (Brain.WillBeMarked())
      {
        // Am I really going to be marked?
        if (TryDodge())
          return;
      }
      else
      {
        // Am I marked?
        if (Brain.IsMarked())
        {
          if (TryDemark())
            return;
        }
      }
    }
    #endregion
    // ------------------------------------------------------------------------

    #region Methods
    public override void OnDrawGizmos()
    {

    }

    /// <summary>
    /// bugTime counts how long the same message has been repeated; any new message resets it to
    /// zero.
    /// </summary>
    private void SetDebugString(string msg)
    {
      if (debugString == msg)
        bugTime += Time.deltaTime;
      else
        bugTime = 0;

      debugString = msg;
    }
    #endregion
    // ------------------------------------------------------------------------

    #region Implementation & helpers

    protected bool IsBallHolderSinceLongTime()
    {
      return (Brain.TimeSinceHasTheBall() > Brain.GetConstant("BallHolderMaxDuration"));
    }

    /// <summary>
    /// Pass types are tried in a fixed order: Tactical, then Pressing, then ByDefault. The first
    /// non-null target wins. The random draw happens every frame, so with a PassChoice of 0.3 each
    /// frame has a 30% chance to pass. Once BallHolderMaxDuration is exceeded, the pass is forced.
    /// </summary>
    private bool TryPass()
    {
      bool passTypeIsTactical;
      AiAvatar passTarget = Brain.WhoToGiveTheBall(AiAvatar.EPassType.Tactical, out passTypeIsTactical);
      if (passTarget == null)
        passTarget = Brain.WhoToGiveTheBall(AiAvatar.EPassType.Pressing, out passTypeIsTactical);

      if (passTarget == null)
        passTarget = Brain.WhoToGiveTheBall(AiAvatar.EPassType.ByDefault, out passTypeIsTactical);

      if (passTarget != null)
      {
        float passChance = Brain.GetConstant("PassChoice");
        if (Random.value < passChance || IsBallHolderSinceLongTime())
        {
          Brain.Passing(passTarget, passTypeIsTactical);
          return true;
        }
      }

      return false;
    }

    private bool TryDodge()
    {
      Brain.Dodging(Brain.ClosestEnnemy);
      return true;
    }

    /// <summary>
    /// With a squared distance of 9, evasion starts while the closest enemy is within 3 units. A
    /// true result from EvadeFrom means it is already out of range, so the method returns false and
    /// Update carries on.
    /// </summary>
    private bool TryDemark()
    {
      if (EvadeFrom(Brain.ClosestEnnemy.AvatarControlled.Vehicle, 9))
        return false;

      return true;
    }
    #endregion
  }
}
