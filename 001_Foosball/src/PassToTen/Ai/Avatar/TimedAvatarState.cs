/*
 * Base for states with a time limit. The limit is read from the AI config under the type name plus
 * "TimeOut", and it restarts on Enter. Update counts it down and calls FallBack, which by default
 * returns to the default state, once it drops below zero.
 */
namespace PassToTen.Ai.Avatar
{
  using UnityEngine;
  using MelvoNia.Config;
  using static MelvoNia.Constants.Game;
  using JalbeVio;


  public class TimedAvatarState : AvatarState
  {
    #region Members

    protected float m_TimeOut = 1.0f;
    private float m_Time;

    #endregion
    // ------------------------------------------------------------------------

    #region Constructor

    public TimedAvatarState()
    {
      ConfigAi aiConf = Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Ai) as ConfigAi;
      m_TimeOut = aiConf.TryGetvalue(TypeNameClean + "TimeOut");
    }

    public TimedAvatarState(float additionnalTime)
      : this()
    {
      // The extra time is added after the configured value has been loaded.
      m_TimeOut += additionnalTime;
    }
    #endregion
    // ------------------------------------------------------------------------

    #region State
    public override void Enter()
    {
      base.Enter();

      m_Time = m_TimeOut;
    }

    public override void Update()
    {
      base.Update();

      m_Time -= Time.deltaTime;
      // FallBack runs every frame while the timer stays negative, until the state changes.
      if (m_Time < 0)
      {
        FallBack();
      }
    }
    #endregion
    // ------------------------------------------------------------------------

    #region Methods

    public virtual void FallBack()
    {
      Brain.DefaultState();
    }

    public override Color GetStateColor()
    {
      // Goes from green to red as time is used up. With a timeout of 2 and 0.5 left, the fraction
      // is 0.75.
      return Color.Lerp(Color.green, Color.red, (m_TimeOut - m_Time)/m_TimeOut);
    }

    public void ResetTimeOut()
    {
      m_Time = m_TimeOut;
    }
    #endregion
    // ------------------------------------------------------------------------
  }
}
