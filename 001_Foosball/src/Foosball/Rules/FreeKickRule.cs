namespace Foosball.Rules
{
using MelvoNia.Constants.Event;
using static MelvoNia.Constants.Game;
using Vector3 = UnityEngine.Vector3;
using JalbeVio;


/// <summary>
/// Turns a foul into a free kick, an advantage or nothing. A foul opens a short window, and the
/// mark must arrive within it. The marked foul then waits s_TriggerTime seconds for a goal or
/// out-of-field before it is validated on its own.
/// </summary>
public class
	FreeKickRule :
	Ruler
{
	public
		FreeKickRule(DataTable dataTable)
		: base (dataTable)
		{
		///////////////////////////////////////////////////////////////////
		// Get a reference to the notifier object.
		m_NotifierManager = Singleton<NotifierManager>.Instance;

		///////////////////////////////////////////////////////////////////
		// Register to the events this rule is interested in: _Foul, _Foul_Marked, _Goal and _OutOfField.
		m_NotifierManager.RegisterDelegate(this.OnFoul		, EEvent.Foul);
		m_NotifierManager.RegisterDelegate(this.OnFoulMarked, EEvent.Foul_Marked);
		m_NotifierManager.RegisterDelegate(this.OnGoal		, EEvent.Goal);
		m_NotifierManager.RegisterDelegate(this.OnOutOfField, EEvent.OutOfField);

		///////////////////////////////////////////////////////////////////
		// Initializes the rule.

		// Default values for the rule.
		if (!s_Initialized)
			{
			// Statics are shared by all instances, so only the first rule built writes these
			// defaults. They replace the field initializers' 1.5 and 5.0, and later changes to
			// them carry over to new rules.
			s_MinValidTime			= 2.5f;
			s_MaxValidTime			= 4.0f;
			s_ValidationProbability	= 1.0f;

			s_Initialized			= true;
			}
		
		// Initialize data in the table.

		m_ActionResult = new Foosball.Observation.ActionResultObservable();
		foreach (Foosball.Team.ITeam team in m_DataTable.Teams)
			{ AddActionResultObserver(team); }
		}


	public override void
		Shutdown()
		{
		base.Shutdown();

		m_NotifierManager.UnregisterDelegate(this.OnFoul		, EEvent.Foul);
		m_NotifierManager.UnregisterDelegate(this.OnFoulMarked	, EEvent.Foul_Marked);
		m_NotifierManager.UnregisterDelegate(this.OnGoal		, EEvent.Goal);
		m_NotifierManager.UnregisterDelegate(this.OnOutOfField	, EEvent.OutOfField);
		}


	public override void
		UpdateRule()
		{
		// The window counts down every frame, foul or not, and may go below zero. After that a
		// mark no longer triggers.
		m_ValidTime -= UnityEngine.Time.deltaTime;

		if (m_Triggered == true)
			{
			m_TriggerTime -= UnityEngine.Time.deltaTime;
			if (m_TriggerTime < 0.0f)
				{ this.ValidateFoul(); }
			}
		}


	public override void
		ApplyRule()
		{ }


	public void
		AddActionResultObserver
		(
		Sports.Observation.IObjectObserver<Foosball.Observation.ActionResultEvent> actionResultObserver
		)
		{ m_ActionResult.AddObserver(actionResultObserver); }
		
		
	//Updates the remaining time for the foul, according to the received parameters.
	//If it is too low, the time is increased again in order to have some time
	//to see the foul mark and the corresponding reaction.
	protected void
		OnFoul(object[] args)
		{
		//if is a random opportunity of generate foul
		if (UnityEngine.Random.value < s_ValidationProbability)
			{
			// For a repeat foul by the same team the longer window wins. With 3.2 s left and a
			// roll of 2.7, the window stays 3.2.
			Foosball.Avatar.IAvatar avatar =
				(Foosball.Avatar.IAvatar) args[0];
			//in case it was not the last fouler team we assign a new random time
			//bigger than the min valid time
			if (m_LastFoulerTeam != avatar.Team.TeamIdentifier)
				{ m_ValidTime = UnityEngine.Random.Range(s_MinValidTime, s_MaxValidTime); }
			else
				{
				//if is the same fouler team it will mantain the max time otherwise it
				//will assign a new time bigger than its value
				m_ValidTime =
					UnityEngine.Mathf.Max
						(m_ValidTime, UnityEngine.Random.Range(s_MinValidTime, s_MaxValidTime));
				}

			// -1 means no fouler yet, so the first foul always draws a fresh window.
			m_LastFoulerTeam = avatar.Team.TeamIdentifier;
			m_LastArgs = args;
			}
		}
		
		
	//Receives the foul mark signal, and checks if it corresponds with the registered
	//fouler and fouled avatars in the previous call (see OnFoul).
	//If corresponds, the foul state is flagged and the FoulWhistle sound is played if
	//the counter has not run out.
	protected void
		OnFoulMarked(System.Object[] args)
		{
		// Fouler and fouled are compared by reference with those stored by OnFoul. A mark for
		// another pair, a second mark while one is pending, or a mark after the window is ignored.
		if
			(!m_Triggered
			&& args[0] == m_LastArgs[0] && args[1] == m_LastArgs[1]
			&& m_ValidTime > 0.0f)
			{
			m_Triggered		= true;
			m_TriggerTime	= s_TriggerTime;

			//Play Sound
			m_SoundManager.Play(
				SoundConfig.EMatchSound.FoulWhistle, SoundConfig.EAudioGroup.SFX, JalbeVio.Pause.PauseManager.ELayer.GUI,
				0.0f, 0.0f, 1f, 64, false, false, true);

			m_ActionResult.Event.Action =
				EAction.MarkFoul;
			m_ActionResult.Event.Value =
				Foosball.Observation.ActionResultEvent.EValue.Success;
			m_ActionResult.Event.Avatar = (Foosball.Avatar.IAvatar) args[0];
			m_ActionResult.NotifyObserversOnEvent();
			}
		}
		
		
	//Receives when the ball has scored and checks if there has been a foul registered.
	//If there has been a foul and the foul time has not ended and the fouler team
	//is not the scoring team except auto goals the foul is validated otherwise it is
	//cancelled.
	protected void
		OnGoal(System.Object[] args)
		{
		if (IsFoulTriggered())
			{
			int scoringTeam	= (int) args[0];
			// A goal by the side that did not foul counts and drops the foul. A goal by the
			// fouling team becomes the free kick instead: no Goal_Validated is sent, so GameRule
			// does not score it.
			if (m_LastFoulerTeam != scoringTeam)
				{
				//send event that the goal was validated
				m_NotifierManager.SendEvent(EEvent.Goal_Validated, args);
				//cancel the current foul because otherwise it will validated the next
				//received OutOfField signal?
				CancelFoul();
				}
			else
				{
				//Validate the foul returning a free kick.
				ValidateFoul();
				}
			}
		else
			{ m_NotifierManager.SendEvent(EEvent.Goal_Validated, args); }
		}
		
		
	//Receives when the ball has been out of field and checks if there has been
	//a foul registered in order to validate it.
	protected void
		OnOutOfField(System.Object[] args)
		{
		if (IsFoulTriggered())
			{
			//Validate the foul returning a free kick.
			ValidateFoul();
			}
		else
			{
			//send event that the out of field was validated
			m_NotifierManager.SendEvent(EEvent.OutOfField_Validated, args);

			// Zoom over the out of field position.
			m_NotifierManager.SendEvent
				(EEvent.Camera_ZoomAt,
				 	EZoomAction.OutOfField, m_DataTable.Ball.Transform,
				 	Vector3.zero, 2.0f, 1.25f);
			}
		}
		
		
	private bool IsFoulTriggered()
		{ return m_Triggered && m_TriggerTime > 0.0f; }
		
		
	//It validates the foul sending the received event using the last received parameters
	//from the last foul mark.
	private void
		ValidateFoul()
		{
		// The trigger is cleared first, so UpdateRule, OnGoal and OnOutOfField cannot validate the
		// same foul twice.
		m_Triggered		= false;
		m_TriggerTime	= 0.0f;
		// Advantage is given when the fouled side holds the ball. With no holder, or a holder from
		// the fouling team, the free kick is sent with the arguments stored by OnFoul.
		if
			(	this.DataTable.BallHolder != null
			 && this.DataTable.BallHolder.Team.TeamIdentifier != m_LastFoulerTeam)
			{
			//there has been advantage
			m_NotifierManager.SendEvent(EEvent.Foul_Advantage, null);
			}
		else
			{
			//... there hasn't been advantage
			m_NotifierManager.SendEvent(EEvent.Foul_Validated, m_LastArgs);
			}
		}
		
		
	//It cancels the foul.
	private void
		CancelFoul()
		{
		m_Triggered		= false;
		m_TriggerTime	= 0.0f;
		}

		
	////////////////////////////////////////////////////////////////////////
	#region Properties

	public float
		ValidTime
		{ get { return m_ValidTime; } }
		
	#endregion
	////////////////////////////////////////////////////////////////////////
	
	////////////////////////////////////////////////////////////////////////
	#region Attributes

	//Flags used to calculate if the foul has been validated or cancelled
	//when the foul mark has been triggered.
	private int	m_LastFoulerTeam	= -1;
	private static float	s_MinValidTime = 1.5f, s_MaxValidTime = 5.0f;
	private float	m_ValidTime;

	private bool	m_Triggered = false;
	private float	m_TriggerTime;

	private static float	s_TriggerTime = 0.5f;
	private static float	s_ValidationProbability = 1.0f;

	private object[]	m_LastArgs;

	private NotifierManager		m_NotifierManager;
	private Foosball.Observation.ActionResultObservable m_ActionResult;
	
	private static bool	s_Initialized	= false;	// Default parameters setted.
	#endregion
}
}
