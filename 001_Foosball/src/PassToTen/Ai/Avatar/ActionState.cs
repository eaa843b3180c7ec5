namespace PassToTen.Ai.Avatar
{
  using UnityEngine;
  using JalbeVio.Steering;
  using PassToTen.Avatar;
  using PassToTen.Team;
  using JalbeVio;

  /// <summary>
  /// Two-phase action: a priming wait that only advances toward the action while PrepareAction
  /// holds, then MakeAction is called every update until it reports done.
  /// </summary>
  public class ActionState : TimedAvatarState
  {
    protected float m_ActionTimer;
    protected bool m_ActionStarted;
    protected bool m_ActionDone;
    protected float m_LastTimeToWait = float.MaxValue;

    #region State

    public override void Enter()
    {
      base.Enter();

      m_ActionTimer = 0;
      m_ActionStarted = false;
      m_ActionDone = false;
    }

    public override void Update()
    {
      base.Update();

      if (!m_ActionDone)
      {
        m_ActionDone = TryMakeAction();
      }
      else
      {
        Brain.SteersOff();
      }
    }

    public override Color GetStateColor()
    {
      if (!m_ActionStarted)
      {
        return base.GetStateColor();
      }

      return Color.Lerp(Color.blue, Color.red, m_ActionTimer/m_LastTimeToWait);
    }
    #endregion

    /// <summary>
    /// Implement that method for "priming" before an action
    /// </summary>
    public virtual bool PrepareAction()
    {
      return true;
    }

    /// <summary>
    /// Implement that method for the action itself
    /// </summary>
    public virtual bool MakeAction()
    {
      return false;
    }

    /// <summary>
    /// This method maintains a priming when we want to make an action
    /// </summary>
    /// <returns>true if the action has been done</returns>
    protected bool TryMakeAction()
    {
      if (!m_ActionStarted)
      {
        // The timer counts on every priming frame, even when PrepareAction fails, so priming time
        // accumulates rather than restarting.
        m_ActionTimer += Time.deltaTime;
        if (PrepareAction())
        {
          // The wait is rebuilt from the constant on each priming frame. With a constant of 0.5,
          // Perfect waits 0.5 - 0.5*0.5 = 0.25 s and Useless waits 0.5 + 0.25 = 0.75 s.
          m_LastTimeToWait = Brain.GetConstant("ActionWaitTime");
          // modulates the time to wait according to the avatar's efficiency
          if (AvatarControlled.Stats.GetEfficienty() == PassToTen.Avatar.AvatarStats.EEfficienty.Perfect)
          {
            m_LastTimeToWait -= m_LastTimeToWait*Brain.GetConstant("ActionWaitTime");
          }
          else if (AvatarControlled.Stats.GetEfficienty() == PassToTen.Avatar.AvatarStats.EEfficienty.Useless)
          {
            m_LastTimeToWait += m_LastTimeToWait*Brain.GetConstant("ActionWaitTime");
          }

          // Strictly greater, so a zero wait still needs one frame of elapsed time.
          if (m_ActionTimer > m_LastTimeToWait)
          {
            m_ActionStarted = true;
            m_ActionDone = MakeAction();
          }
        }
      }
      else
      {
        m_ActionDone = MakeAction();
      }

      return m_ActionDone;
    }
  }
}
