/*
 * Base for goalkeeper states that run one delayed action. While the action has not started, the
 * timer grows each frame. Once PrepareAction succeeds and the timer passes a wait scaled by the
 * keeper's goal skill and efficiency, MakeAction is called every update until it returns true.
 * After that the state only switches steering off, and the inherited timeout still applies
 * throughout.
 */
using System;
using UnityEngine;
using JalbeVio;
using Foosball.Avatar;

using Foosball.Team;
using Foosball.Ai.Avatar;
using Foosball.Observation;
using static MelvoNia.Constants.Game;


namespace Foosball.Ai.GoalKeeper
{
  public class GoalActionState : TimedGoalState 
  {
    protected float m_ActionTimer = 0f;
    protected bool m_ActionStarted = false;
    protected bool m_ActionDone = false;
    protected float m_LastTimeToWait = float.MaxValue;

		public GoalActionState() 
		{
		}
		
		override public void Enter() 
		{
      base.Enter();

      m_ActionTimer = 0f;
      m_ActionStarted = false;
      m_ActionDone = false;
		}

		override public void Update() 
		{
      base.Update();

      if (false == m_ActionDone)
      {
        m_ActionDone = TryMakeAction();
      }
      else
      {
        Brain.SteersOff();
      }
		}

    /// <summary>
    /// After the start, the color runs from blue to red as the timer nears the wait; the timer
    /// stops growing once the action starts.
    /// </summary>
    override public Color GetStateColor()
    {
      if (false == m_ActionStarted)
      {
        return base.GetStateColor();
      }

      return Color.Lerp(Color.blue, Color.red, m_ActionTimer/ m_LastTimeToWait);
    }

    #region Action Methods

    public virtual bool PrepareAction()
    {
      return true;
    }

    public virtual bool MakeAction()
    {
      return false;
    }

    #endregion
    
    protected bool TryMakeAction()
    {
      if (false == m_ActionStarted)
      {
        m_ActionTimer += Time.deltaTime;

        if (PrepareAction())
        {
          // Wait = ActionWaitTime × (1 − GoalSkill), then reduced or raised by that same factor.
          // With 0.5 and skill 0.6 the wait is 0.2, becoming 0.1 for Perfect or 0.3 for Useless.
          // The timer keeps counting while PrepareAction fails, so a long preparation can start
          // the action at once.
          m_LastTimeToWait = Brain.GetConstant("ActionWaitTime") * (1.0f - AvatarControlled.Stats.GoalSkill);

          if (AvatarControlled.Stats.GetEfficienty() == AvatarStats.EEfficienty.Perfect)
          {
            m_LastTimeToWait -= m_LastTimeToWait * Brain.GetConstant("ActionWaitTime");
          }
          else if (AvatarControlled.Stats.GetEfficienty() == AvatarStats.EEfficienty.Useless)
          {
            m_LastTimeToWait += m_LastTimeToWait * Brain.GetConstant("ActionWaitTime");
          }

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
