/*
 * Base for goalkeeper states with a time limit. The limit is read from the Ai config under the
 * state's clean type name plus TimeOut, optionally lengthened by the constructor argument. It
 * restarts on each Enter and is counted down by frame time in Update; once it drops below zero,
 * FallBack returns the brain to its default state and dumps it.
 */
using UnityEngine;
using JalbeVio;
using Foosball.Avatar;

using Foosball.Team;
using Foosball.Ai.Avatar;
using Foosball.Observation;
using MelvoNia.Config;

using static MelvoNia.Constants.Game;
using JalbeVio.FSM;

namespace Foosball.Ai.GoalKeeper
{
  public class TimedGoalState : GoalState
  {
    private float m_Time;
    private float m_TimeOut = 1f;

    public TimedGoalState()
      : base()
    {
      ConfigAi configAi = Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Ai) as ConfigAi;
      m_TimeOut = configAi.TryGetvalue(TypeNameClean + "TimeOut");
    }

    public TimedGoalState(float additionnalTime)
      : this()
    {
      m_TimeOut += additionnalTime;
    }

    override public void Enter()
    {
      base.Enter();
      m_Time = m_TimeOut;
    }

    override public void Update()
    {
      base.Update();

      m_Time -= Time.deltaTime;

      if (m_Time < 0)
      {
        FallBack();
      }
    }

    public virtual void FallBack()
    {
      Brain.DefaultState();
      Brain.Dump();
    }
  }
}
