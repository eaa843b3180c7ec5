/*
 * Runs one match as a GUI view. Entering starts a loading coroutine that shows a loading screen
 * and picks a game factory from the shared exchange table. It then builds the data table, rulers
 * list and game FSM, preloads sounds, and waits for the player to press A before handing control
 * to the FSM. Until that load completes, the frame callbacks skip the rulers and FSM.
 * ReturnToMainMenu, Retry and ClearPanYQuesoAndStartFoosball tear the match down through ruler
 * shutdown, ClearScene, factory clearing and Main.ClearManagers, and Retry then calls Enter to
 * load again. A static pause flag lets other code wait on pause changes through Sync and
 * SyncPause.
 */
using JalbeVio;
using JalbeVio.FSM;

using UnityEngine;

using System.Collections;

using System.Collections.Generic;

using Sports;
using Sports.View;
using Sports.Game;

using Sports.Camera;
using Sports.Ai;
using CameraManager = Sports.Camera.CameraManager;

using MelvoNia.Constants;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.ExchangeTable;

using Gui;

namespace MelvoNia.View
{
	/// <summary>
	/// A view whose per-frame callbacks drive the rulers and the game FSM once LoadGame has
	/// finished. The public HUD fields are never assigned in this class; only Retry nulls some of
	/// them.
	/// </summary>
	public class Game : GuiView
	{
		/**
		 *
		 */
		private	IGameFactory		m_Factory;
		
		/**
		 *
		 */
		private	GameFSM				m_GameFSM;

		/**
		 * Game datatable
		 */
		private	ADataTable			m_DataTable;

		/**
		 * 
		 */
		private	List<ARuler>		m_RulersList;

		/**
		 * 
		 */
		public GuiInGameHUD			m_FoosballingameHUD;
		 
		/**
		 * 
		 */
		public GuiInGameHUD_FootVolley			m_FootVolleyingameHUD;

		/**
		 * 
		 */
        public GuiInGameHUD_Jokgu   m_JokguInGameHUD;

        /**
         * 
         * */
        public GuiInGameHUD_PassToTen m_PassToTenInGameHUD;

        /**
         * 
         * */
        public GuiInGameHUD_Metegol m_MetegolInGameHUD;

        /**
         * 
         * */
        public GuiInGameHUD_PanYQueso m_PanYQuesoInGameHUD;

		/**
		 * 
		 */
		private	CoroutineManager	m_CoroutineManager;

		/**
		 * 
		 */
		private	bool				m_IsLoaded;

		/**
		 * 
		 */
		private	GameState			m_InGame;
		
		/**
		 * 
		 */
		public Game( )
		: base("Game")
		{
		}

		/// <summary>
		/// Passes the story-mode flag to the base view along with the same view name the
		/// parameterless constructor uses.
		/// </summary>
		public Game( bool storyMode )
		: base(storyMode, "Game")
		{}

		/**
		 * 
		 */
		private static bool s_IsPaused = false;

		/**
		 * 
		 */
		public override void Enter( )
		{
			// Cleared before anything else so the frame callbacks stay away from the FSM, which
			// Retry has just dropped, until LoadGame sets the flag again.
			m_IsLoaded = false;
			
			/*
			 * Enter in container
			 * */
			base.Enter();		

            // Both managers are fetched into fields here, and LoadGame relies on them being set
            // before it starts.
            Singleton<CoroutineManager>.GetInstance(ref m_CoroutineManager);

			Singleton<GuiManager>.GetInstance( ref m_GuiManager );
			
			// if we dont have any controller now
			m_GuiManager.DisableAllControllers();

			// Loading runs as a coroutine owned by this view, so Enter returns at once and the
			// match starts only after the loading sequence completes.
			m_CoroutineManager.StartCoroutine(LoadGame(), this);
		}
		
		/**
		 * 
		 */
		public override void Exit( )
		{
			base.Exit();
		}
		
		/**
		 * 
		 */
		public override void OnDelete( )
		{
			base.OnDelete();
		}
		
		/**
		 * 
		 */
		public override void Update( )
		{
			/*
			 * Standalone update
			 * */
			base.Update();
			
			/*
			 * Subclass code here.
			 * */
			if(m_IsLoaded)
			{
				{
			        // Once loaded, every ruler is updated before the FSM within each Update.
			        foreach(ARuler r in m_RulersList)
			        {
			            r.Update();
			        }
				}
				
		        m_GameFSM.Update();
			}
		}
		
		/**
		 * 
		 */
		public override void FixedUpdate( )
		{
			/*
			 * Standalone fixedUpdate
			 * */
			base.FixedUpdate();
			
			/*
			 * Subclass code here.
			 * */
			if(m_IsLoaded)
			{
		        // FixedUpdate, LateUpdate, OnGUI and OnDrawGizmos forward to the FSM only after
		        // LoadGame has set m_IsLoaded.
		        m_GameFSM.FixedUpdate();
			}
		}

		/**
		 * 
		 */
		public override void LateUpdate( )
		{
			/*
			 * Standalone lateUpdate
			 * */
			base.LateUpdate();
			
			/*
			 * Subclass code here.
			 * */
			if(m_IsLoaded)
			{
		        m_GameFSM.LateUpdate();
			}
		}
		
		/**
		 * 
		 */
		public override void OnGUI( )
		{
			if(m_IsLoaded)
			{
				m_GameFSM.OnGUI();
			}
		}

		/**
		 * 
		 */
		public override void OnDrawGizmos( )
		{
			// Gizmos are also drawn in the editor outside play mode, and returning here keeps the
			// FSM out of that case.
			if(false == Application.isPlaying)
			{
				return;
			}
			
			if(m_IsLoaded)
			{
				m_GameFSM.OnDrawGizmos();
			}
		}
		
		/**
		 * 
		 */
		protected override void LoadPrefab( string resPath )
		{
			
		}

		/**
		 * 
		 */
		public void ReturnToMainMenu( )
		{
			// Controller input is paused for the whole teardown and resumed near the end.
			m_GuiManager.PauseController(this);
				
			// Restore the ET to its default values
			DataTable.ExchangeTableReference.RemoveElement(ESelection_Key.UsingCustomTeam0);
			DataTable.ExchangeTableReference.RemoveElement(ESelection_Key.UsingCustomTeam1);
			DataTable.ExchangeTableReference.SetElement(ESelection_Key.TeamsFromPanYQueso, false);
            DataTable.ExchangeTableReference.RemoveElement(ESelection_Key.UsingPanYQuesoTeam0);
            DataTable.ExchangeTableReference.RemoveElement(ESelection_Key.UsingPanYQuesoTeam1);

		    // Restores the shared static exchange table by ref, after the custom-team and
		    // PanYQueso keys have been removed through DataTable's exchange table reference.
		    ViewFSM.RestoreExchangeTable( ref Sports.View.View.s_ExchangeTable );
				
		   	GuiManager gm = null;
		   	Singleton<GuiManager>.GetInstance(ref gm);
			// The master view switches to a new MainMenu before the scene and managers below are
			// torn down.
			gm.GetGuiFSM.ChangeMasterView(new MainMenu(), true);

			CameraManager cm = null;
	        Singleton<CameraManager>.GetInstance(ref cm);
			// The camera FSM is resumed first, then all its states are dropped.
			cm.CameraFSM.Resume();
			cm.CameraFSM.DropAll();

		    // The null check covers a failed InitGame that returned before the rulers list was
		    // created.
		    if(null != m_RulersList)
		    {
		        foreach(ARuler r in m_RulersList)
		        {
		            r.Shutdown();
		        }

		        m_RulersList.Clear();
		    }
		        
			// Destroys the Game root, drops and nulls the game FSM, and clears the AI manager.
			// LoadGame checks that null FSM to stop after a failed InitGame.
			ClearScene();

			// m_Factory is null when InitGame found no factory.
			if(null != m_Factory)
			{
				m_Factory.Clear();
			}

			m_GuiManager.ResumeController(this);
			
			// LimitClearMode is set before Main.ClearManagers, in the same order that Retry uses.
			m_GuiManager.LimitClearMode = true;
			
			Main.ClearManagers();
			
			// Starts the fade without waiting for it, so the method returns while it runs.
			MonoBehaviourPersistantSingleton<ScreenFader>.Instance.StartFade(ScreenFader.EFade.FadeOut);

			m_MusicManager.EnterInMenu();
		}

        /// <summary>
        /// Tears down camera states, rulers, the scene, the factory and the managers without
        /// changing the view, restoring the exchange table or pausing the controller. The rulers
        /// list and GameFactory are used without null checks, so InitGame must have created them
        /// first.
        /// </summary>
        public void ClearPanYQuesoAndStartFoosball()
        {
            CameraManager cm = null;
            Singleton<CameraManager>.GetInstance(ref cm);
            cm.CameraFSM.Resume();
            cm.CameraFSM.DropAll();

            foreach (ARuler r in m_RulersList)
            {
                r.Shutdown();
            }

            m_RulersList.Clear();

            ClearScene();

            GameFactory.Clear();

            Main.ClearManagers();
        }

		/**
		 * 
		 */
		public void Retry( )
		{			
			// The mode is read from the debug component and cast to EGameMode. The foosball HUD is
			// reset only in Foosball mode.
			m_GuiManager.PauseController(this);
			
			if ((EGameMode)DebugComponent_Game.GameMode == EGameMode.Foosball)
				m_FoosballingameHUD.ResetHUD(false);

		    foreach(ARuler r in m_RulersList)
		    {
		        r.Shutdown();
		    }

		    m_RulersList.Clear();

		    // ClearScene nulls m_GameFSM while m_IsLoaded is still true. No frame callback can run
		    // before Enter clears the flag, because the rest of Retry runs synchronously.
		    ClearScene();
		    
		    /**
			 * The ET has been cleared in PreProcessGame()
			 * (GameController::PreProcessGame).
			 * 
			 * Don't cry for the loss, and
			 * restore it!
			 */
		    ViewFSM.RestoreExchangeTable(ref Sports.View.View.s_ExchangeTable);
		    
		    // force clear of guistates
		   	GuiManager gm = null;
		   	Singleton<GuiManager>.GetInstance(ref gm);
		   	// Clears every GUI FSM state before Enter activates a new loading state.
		   	gm.GetGuiFSM.ClearAllStates();

            // Drops the foosball, foot-volley, jokgu and pass-to-ten HUD references.
            m_FoosballingameHUD = null;
            m_FootVolleyingameHUD = null;
            m_JokguInGameHUD = null;
            m_PassToTenInGameHUD = null;

			m_Factory.Clear();
			
			m_GuiManager.ResumeController(this);
			
			m_GuiManager.LimitClearMode = true;
			
			Main.ClearManagers();
			
			// Re-entering resets m_IsLoaded and restarts LoadGame. That looks up a factory again
			// from the restored exchange table.
			Enter();
		}
		
		/**
		 * 
		 */
		public ADataTable	DataTable
		{
			get { return m_DataTable; }
		}
		
		/**
		 * 
		 */
		public List<ARuler>		Rulers
		{
			get { return m_RulersList; }
		}
		
		/**
		 * 
		 */
		public IGameFactory	GameFactory
		{
			get { return m_Factory; }
		}

		/**
		 * 
		 */
		private void StartGame( )
		{
			object 	obj	= null;
			
			// The state returned here is stored and made current only at the end of LoadGame,
			// after the player has confirmed.
			m_InGame	= m_Factory.StartGame();

		   	/* Field and teams keys are optional, we must check if the
		   	 * dictionary has the keys
		   	 */
		   	ETeam eField = ETeam.Ultimate;
		   	// Each key is optional: a missing key keeps the default, Ultimate for the field and
		   	// Stripped for each team. A found value is unboxed as int before the cast to ETeam.
		   	bool found = DataTable.ExchangeTableReference.GetElement(ESelection_Key.Field, ref obj);
	        if(found)
	        {
	            eField = (ETeam)(int)obj;
	        }
	        
			ETeam eTeam0 = ETeam.Stripped;
		   	found = DataTable.ExchangeTableReference.GetElement(ESelection_Key.Team0, ref obj);
	        if(found)
	        {
	            eTeam0 = (ETeam)(int)obj;
	        }
	        
			ETeam eTeam1 = ETeam.Stripped;
		   	found = DataTable.ExchangeTableReference.GetElement(ESelection_Key.Team1, ref obj);
	        if(found)
	        {
	            eTeam1 = (ETeam)(int)obj;
	        }
            
		    // At this point found holds only the Team1 lookup, so sounds are preloaded whenever
		    // Team1 is present, whatever the Field and Team0 lookups returned.
		    if(Scene.CheckAssertion(found, "Field key, Team0 key or Team1 key not found in exchange table"))
		    {   
		        PreloadSounds(eField, eTeam0, eTeam1);
            }
		}
		
		/**
		 * 
		 */
		private void ClearScene( )
		{
	        // The root named Game is unregistered from Finder and then destroyed immediately, so
	        // it is gone before this call returns.
	        Transform root = Finder.FindRoot("Game");
	        if(null != root)
	        {
	            Finder.RemoveRoot("Game");
	            GameObject.DestroyImmediate(root.gameObject);
	        }
	        
	        /**
	         * Drop all game states
	         */
	        if(null != m_GameFSM)
	        {
	            // Nulling the FSM after dropping its states is what LoadGame's null check relies
	            // on.
	            m_GameFSM.DropAll();
	            m_GameFSM = null;
	        }
	        
	        /**
	         * Clear Ai Manager
	         */
	        AiManager aiMgr = null;
	        Singleton<AiManager>.GetInstance(ref aiMgr);
	        // The AI manager is cleared on every call, whether or not a Game root existed.
	        aiMgr.Clear();
		}
		
		/**
		 * 
		 */
		private void InitGame( )
		{		
			/**
			 * Better way:
			 * We don't know about the derivated factory we build.
			 */
			GameFactorySet	set = null;
			Singleton<GameFactorySet>.GetInstance(ref set);
			// The factory is chosen from the static exchange table, so the game built depends on
			// the selections stored there.
			m_Factory = set.FindFactoryForGame(Sports.View.View.s_ExchangeTable);
		    // Each failure path below returns to the main menu and stops. ReturnToMainMenu clears
		    // the scene, so m_GameFSM always ends null on failure.
		    if (!Scene.CheckAssertion(m_Factory, "Game : Cannot build the Game. No factory found."))
		    {
		        ReturnToMainMenu();
		        return;
		    }
		    
		    /*
			 * Building the rulers list
			 * */
		    m_RulersList = new List<ARuler>();
		    
		    /* Prepare the instance of the data table from an exchange table */
			m_DataTable = m_Factory.PrepareDataTableFromExchangeTable(Sports.View.View.s_ExchangeTable);
		    if(!Scene.CheckAssertion(m_DataTable, "Game : Cannot build the Game. DataTable corrupted."))
		    {
		        ReturnToMainMenu();
		        return;
		    }
		    
			// ConfigureGame receives this view. The FSM is initialized before its DataTable is
			// assigned and before StartGame fetches the in-game state.
			m_GameFSM = m_Factory.ConfigureGame(this);
			if(m_GameFSM.IsValid("Game.m_GameFSM"))
			{
				m_GameFSM.Initialize();
				
				m_GameFSM.DataTable = DataTable;
				StartGame();
			}
			else
			{
		        ReturnToMainMenu();
		        return;
			}
		}
		
		/**
		 * 
		 */
		private void	PreloadSounds( ETeam eField, ETeam eTeam1, ETeam eTeam2 )
		{
		    // The Common set loads for every match, followed by the two selected teams. If both
		    // teams are the same, their clips are requested twice.
		    PreloadMatchSounds();
		    PreloadFieldSounds (eField);
		    PreloadTeamSounds (ETeam.Common);
		    PreloadGoalKeeperSounds();
		    PreloadTeamSounds (eTeam1);
		    PreloadTeamSounds (eTeam2);
		}

		/**
		 * 
		 */
		private void	PreloadGoalKeeperSounds( )
		{
			
		}
		
		/// <summary>
		/// Loads numbered clips named from the team, the action and a 1-based index: a PinkGang
		/// fall-voice count of 3 requests PinkGang_Fall_Voice_1 to PinkGang_Fall_Voice_3. Counts
		/// come from SoundConfig per team. Any count a team's case does not set stays 0 and loads
		/// nothing, and a team without a case, such as Stripped or Ultimate, loads no clips.
		/// </summary>
		private void	PreloadTeamSounds( ETeam eTeam )
		{
		    int 	n;
			int		dribbleVoiceCount			= 0;
			int		dribbleEffectCount			= 0;
			int		dribbleJumpVoiceCount		= 0;
			int		fallVoiceCount				= 0;
			int		giveBallCount				= 0;
			int		jumpVoiceCount				= 0;
			int		impactBallCount				= 0;
			int		runWithBallCount			= 0;
			int		stopBallCount				= 0;
			int		tackleEffectCount			= 0;
			int		tackleVoiceCount			= 0;
			int		specialSkillVoiceCount		= 0;
			int		specialSkillEffectCount		= 0;
			
			switch (eTeam)
			{
			case MelvoNia.Constants.Game.ETeam.Common:
		    	// Only the Common set loads an unnumbered clip, Common_SpecialSkill_Activation.
		    	m_SoundManager.LoadClip(eTeam + "_SpecialSkill_Activation");
			
		        dribbleVoiceCount			= SoundConfig.ActionSound_Common_DribbleVoice;
		        dribbleJumpVoiceCount		= SoundConfig.ActionSound_Common_DribbleJumpVoice;
		        fallVoiceCount				= SoundConfig.ActionSound_Common_FallVoice;
		        giveBallCount				= SoundConfig.ActionSound_Common_GiveBall;
		        jumpVoiceCount				= SoundConfig.ActionSound_Common_JumpVoice;
		        impactBallCount				= SoundConfig.ActionSound_Common_ImpactBall;
		        runWithBallCount			= SoundConfig.ActionSound_Common_RunWithBall;
		        tackleEffectCount			= SoundConfig.ActionSound_Common_TackleEffect;
		        tackleVoiceCount			= SoundConfig.ActionSound_Common_TackleVoice;
				break;
			
			case MelvoNia.Constants.Game.ETeam.EasternIceCubes:
				dribbleEffectCount			= SoundConfig.ActionSound_MultiTeams_DribbleEffect;				
		        
		        dribbleVoiceCount			= SoundConfig.ActionSound_EasternIceCubes_DribbleVoice;
		        fallVoiceCount				= SoundConfig.ActionSound_EasternIceCubes_FallVoice;
		        giveBallCount				= SoundConfig.ActionSound_EasternIceCubes_GiveBall;
		        tackleVoiceCount			= SoundConfig.ActionSound_EasternIceCubes_TackleVoice;
		        specialSkillEffectCount		= SoundConfig.ActionSound_MultiTeams_SSEffect;
				break;
			
			// Unibrownies and IntentionalFoolers fall through to the Granates case and share only
			// its special-skill effect count.
			case MelvoNia.Constants.Game.ETeam.Unibrownies:
				
			case MelvoNia.Constants.Game.ETeam.IntentionalFoolers:
				
			case MelvoNia.Constants.Game.ETeam.Granates:
				specialSkillEffectCount		= SoundConfig.ActionSound_MultiTeams_SSEffect;
				break;
			
			case MelvoNia.Constants.Game.ETeam.PinkGang:
				dribbleEffectCount			= SoundConfig.ActionSound_MultiTeams_DribbleEffect;					
		        fallVoiceCount				= SoundConfig.ActionSound_PinkGang_FallVoice;
		        giveBallCount				= SoundConfig.ActionSound_PinkGang_GiveBall;
		        specialSkillVoiceCount		= SoundConfig.ActionSound_PinkGang_SSVoice;
				break;
			
			case MelvoNia.Constants.Game.ETeam.RollingPlayers:
				specialSkillEffectCount		= SoundConfig.ActionSound_RollingPlayers_SSEffect;
				break;
			
			case MelvoNia.Constants.Game.ETeam.Tanneds:
				dribbleEffectCount			= SoundConfig.ActionSound_Tanneds_DribbleEffect;
				break;
			}			
			   
		    for(n = 0; n < dribbleVoiceCount; ++n)
		    {
		        m_SoundManager.LoadClip(eTeam + "_Dribble_Voice_" + (n + 1));
		    }
		    
		    for(n = 0; n < dribbleEffectCount; ++n)
		    {
		        m_SoundManager.LoadClip(eTeam + "_Dribble_Effect_" + (n + 1));
		    }
		    
		    for(n = 0; n < dribbleJumpVoiceCount; ++n)
		    {
		        m_SoundManager.LoadClip(eTeam + "_Dribble_Jump_Voice_" + (n + 1));
		    }
		    
		    for(n = 0; n < fallVoiceCount; ++n)
		    {
		        m_SoundManager.LoadClip(eTeam + "_Fall_Voice_" + (n + 1));
		    }
		    
		    for(n = 0; n < giveBallCount; ++n)
		    {
		        m_SoundManager.LoadClip(eTeam + "_GiveBall_" + (n + 1));
		    }
		    
		    for(n = 0; n < jumpVoiceCount; ++n)
		    {
		        m_SoundManager.LoadClip(eTeam + "_Jump_" + (n + 1));
		    }
		    
		    for(n = 0; n < runWithBallCount; ++n)
		    {
		        m_SoundManager.LoadClip(eTeam + "_RunWithBall_" + (n + 1));
		    }
		    
		    for(n = 0; n < impactBallCount; ++n)
		    {
		        m_SoundManager.LoadClip(eTeam + "_ImpactBall_" + (n + 1));
		    }
		    
		    for(n = 0; n < stopBallCount; ++n)
		    {
		        m_SoundManager.LoadClip(eTeam + "_StopBall_Voice_" + (n + 1));
		    }
		    
		    for(n = 0; n < tackleEffectCount; ++n)
		    {
		        m_SoundManager.LoadClip(eTeam + "_Tackle_Effect_" + (n + 1));
		    }
		    
		    for(n = 0; n < tackleVoiceCount; ++n)
		    {
		        m_SoundManager.LoadClip(eTeam + "_Tackle_Voice_" + (n + 1));
		    }
		    
		    for(n = 0; n < specialSkillVoiceCount; ++n)
		    {
		        m_SoundManager.LoadClip(eTeam + "_SpecialSkill_Voice_" + (n + 1));
		    }
		    
		    for(n = 0; n < specialSkillEffectCount; ++n)
		    {
		        m_SoundManager.LoadClip(eTeam + "_SpecialSkill_Effect_" + (n + 1));
		    }
		}
		
		/// <summary>
		/// Always loads the two shared avatar ground impact clips, then clips specific to the
		/// field, then localCount numbered clips prefixed with the field name. For PinkGang that is
		/// PinkGangPoison plus PinkGang_AvatarGroundImpact_1 to _3. The default field Ultimate has
		/// no case, so only the two shared clips load.
		/// </summary>
		private void	PreloadFieldSounds( ETeam eField )
		{
		    int n;
		    int localCount = 0;
	    
		    for(n = 0; n < 2; ++n)
		    {
		        m_SoundManager.LoadClip("Common_AvatarGroundImpact_" + (n + 1));
		    }
		    
			switch (eField)
			{
			case MelvoNia.Constants.Game.ETeam.EasternIceCubes:
				localCount           = 1;
				

		        m_SoundManager.LoadClip("IceSpike_Impact");
		        m_SoundManager.LoadClip("MiniIceSpike_Impact");
		        m_SoundManager.LoadClip("RotatingScrew");
		        m_SoundManager.LoadClip("ValveDown");
		        m_SoundManager.LoadClip("ValveUp");
				break;
			
			case MelvoNia.Constants.Game.ETeam.IntentionalFoolers:
				localCount           = 4;
				break;
			
			case MelvoNia.Constants.Game.ETeam.PinkGang:
				localCount           = 3;
				m_SoundManager.LoadClip("PinkGangPoison");
				break;
			
			case MelvoNia.Constants.Game.ETeam.RollingPlayers:
				localCount           = 1;
				m_SoundManager.LoadClip("CanImpact");
				m_SoundManager.LoadClip("MovingCar");
				break;
			
			case MelvoNia.Constants.Game.ETeam.Tanneds:
				localCount           = 2;
				break;
			
			// Only Unibrownies loads the four ambient sounds and two each of the ball impact and
			// ball launch clips.
			case MelvoNia.Constants.Game.ETeam.Unibrownies:
				localCount           = 2;
		        m_SoundManager.LoadClip("BallFieldImpact");
		        for(n = 0; n < 4; ++n)
		        {
		            m_SoundManager.LoadClip("AmbientSound_" + (n + 1));
		        }
		        
		        for(n = 0; n < 2; ++n)
		        {
		            m_SoundManager.LoadClip("BallImpact_" + (n + 1));
		        }
		        
		        for(n = 0; n < 2; ++n)
		        {
		            m_SoundManager.LoadClip("BallLaunch_" + (n + 1));
		        }
		        
				break;
			}
			
	        for(n = 0; n < localCount; ++n)
	        {
	            m_SoundManager.LoadClip(eField + "_AvatarGroundImpact_" + (n + 1));
	        }
		}
		
		/// <summary>
		/// Whistles with variants are loaded as the value's string form plus a 1-based index: a
		/// start-whistle count of 2 requests two clips ending in _1 and _2. The foul whistle and
		/// the strong shot are loaded as single clips.
		/// </summary>
		private void	PreloadMatchSounds( )
		{
			int n;
			int	count;
			
			count = SoundConfig.GetMatchSoundCount(SoundConfig.EMatchSound.StartWhistle);			
			for (n = 0; n < count; ++n)
            {
            	m_SoundManager.LoadClip(SoundConfig.EMatchSound.StartWhistle + "_" + (n + 1));
            }
			
			count = SoundConfig.GetMatchSoundCount(SoundConfig.EMatchSound.OutWhistle);			
			for (n = 0; n < count; ++n)
            {
            	m_SoundManager.LoadClip(SoundConfig.EMatchSound.OutWhistle + "_" + (n + 1));
            }
			
		    m_SoundManager.LoadClip(SoundConfig.EMatchSound.FoulWhistle);
		    m_SoundManager.LoadClip(SoundConfig.EMatchSound.StrongShoot);
		}

		/**
		 * 
		 */
		public static bool IsPaused
		{
			// A static flag shared by all Game instances and polled by PauseRoutine.
			get { return s_IsPaused; }
			set { s_IsPaused = value; }
		}
		
		/**
		 *
		 */
		private IEnumerator LoadGame( )
		{
			// Half a second is used for both the fade before loading and the fade after
			// confirmation.
			float fadeTime = 0.5f;

			m_IsLoaded = false;

			// The loading state is activated before the fade and stays active while InitGame runs.
			m_GuiFSM.ActivateState( new GuiLoading(), true, false );
			
        // Yielding on the started coroutine waits until the fade has finished.
        yield return m_CoroutineManager.StartCoroutine(MonoBehaviourPersistantSingleton<ScreenFader>.Instance.coFader(ScreenFader.EFade.FadeOut, fadeTime));
			
			// Lets the current frame finish rendering before the blocking InitGame call.
			yield return new WaitForEndOfFrame();

			float loadingTime;
			loadingTime = Time.realtimeSinceStartup;
			InitGame();
			loadingTime = Time.realtimeSinceStartup - loadingTime;
			// Logs how many seconds InitGame took, measured with realtimeSinceStartup so the time
			// scale does not affect it.
			JalbeVio.Logger.Log (string.Empty, "InitGame ends: " + loadingTime.ToString());

			// A failed InitGame has already returned to the main menu and cleared the game FSM.
			if(null == m_GameFSM)
			{
				yield break;
			}


			yield return new WaitForEndOfFrame();

            // Loading continues only once the loading screen reports button A pressed. If the
            // state fails validation, the wait is skipped.
            GuiLoading loadingState = m_GuiFSM.GetState("GuiLoading") as GuiLoading;
            if(loadingState.IsValid("loadingState doesn't exist!"))
            {
                loadingState.ShowA(true);
                while(false == loadingState.ButtonAPressed)
                {
                    yield return null;
                }
            }

            yield return m_CoroutineManager.StartCoroutine(MonoBehaviourPersistantSingleton<ScreenFader>.Instance.coFader(ScreenFader.EFade.FadeIn, fadeTime));

			yield return new WaitForEndOfFrame();
			
			// The loading state is removed and the menu exited only after the second fade.
			m_GuiFSM.DeactiveCurrentState();
			m_GuiManager.ExitMenu();
			
			object o = null;
			ETeam eField = ETeam.Ultimate;
		    // Game music starts only when the Field key exists; otherwise the music manager is not
		    // called.
		    bool found = DataTable.ExchangeTableReference.GetElement(ESelection_Key.Field, ref o);
		    if(found)
		    {
		        eField = (ETeam)(int)o;
		        m_MusicManager.EnterInGame(eField);
		    }
		
			// From here the frame callbacks drive the rulers and FSM. m_InGame is made current in
			// the same step, so no callback sees the FSM without it.
			m_IsLoaded = true;
				
			m_GameFSM.CurrentState = m_InGame;
				
			yield return null;
		}

		/**
		 * 
		 */
		private static IEnumerator PauseRoutine( bool b )
		{
			// Polls once per fixed-update step while s_IsPaused still equals b, then waits one end
			// of frame. With b true it waits for unpause, with b false for pause.
			while(b == s_IsPaused) { yield return new WaitForFixedUpdate();}
			yield return new WaitForEndOfFrame();
		}

		/**
		 * 
		 */
		private static Coroutine SyncInternal( bool b )
		{
            // Runs on the shared CoroutineManager and returns the Coroutine so callers can yield
            // on it.
            return Singleton<CoroutineManager>.Instance.StartCoroutine(PauseRoutine(b));
		}

		/**
		 * 
		 */
		public static Coroutine Sync( )
		{
			// Yield on this to wait until the game is not paused. If it already is, the wait lasts
			// only one end of frame.
			return SyncInternal(true);
		}

		/**
		 * 
		 */
		public static Coroutine SyncPause( )
		{
			// Yield on this to wait until the game becomes paused.
			return SyncInternal(false);
		}

        /// <summary>
        /// Waits until the key is pressed, checking once per fixed-update step, and logs at error
        /// level before and after.
        /// </summary>
        public static IEnumerator WaitForKeycode(KeyCode k )
        {
            Debug.LogError("Waiting for: " + k);
            while(false == Input.GetKeyDown(k)) { yield return new WaitForFixedUpdate(); }
            Debug.LogError("Done");
        }
	}
}
