namespace MelvoNia.View
{
    using UnityEngine;
    using System.Collections;
    using Sports.View;
    using JalbeVio;

	/// <summary>
	/// The Splash screen to go in the main menu
	/// </summary>
	public class Splash : GuiView
	{
		/// <summary>
		/// Timer before Start
		/// </summary>
		private float		m_Timer					= 0F;
		
		/// <summary>
		/// TextMesh of the PressStart message.
		/// </summary>
		private tk2dTextMesh m_PressStartMesh		= null;
		
		/// <summary>
		/// Return true if the user has presses Start.
		/// </summary>
		private bool		m_StartPressed			= false;

		/// <summary>
		/// Time before waiting for touching the start button
		/// </summary>
		private float		m_TimeToWait			= -1f;

		/// <summary>
		/// Time before going to main menu
		/// </summary>
		private float		m_TimeToWaitOnFenmetra		= 2f;

		/// <summary>
		/// Wait for the fade in the coroutine
		/// </summary>
		private bool		m_WaitForFade			= false;

		/// <summary>
		/// Video on the splashscreen
		/// </summary>
		private MoviePlayer m_Movie					= null;

		/// <summary>
		/// The image of the Entreprise
		/// </summary>
		private tk2dSprite m_FenmetraSplash			= null;

		/// <summary>
		/// the releated class to handle coroutines
		/// </summary>
		private CoroutineManager m_CoroutineManager	= null;

		/// <summary>
		/// the releated class to handle fade in/out
		/// </summary>
		private ScreenFader m_ScreenFader			= null;

		/// <summary>
		/// Initializes a new instance of the <see cref="Splash"/> class.
		/// </summary>
		public Splash() : base("Splash")
		{
			// Both singletons are cached at construction, so they must already exist when a Splash
			// is created.
			m_CoroutineManager = Singleton<CoroutineManager>.Instance;
			m_ScreenFader = MonoBehaviourPersistantSingleton<ScreenFader>.Instance;
		}

		/// <summary>
		/// Called when the view is loaded.
		/// </summary>
		public override void	Enter()
		{
			// The saved language is loaded before the localized Press Start text and the demo
			// sprite choice below read it.
			ApplySaveParameters();
            
			base.Enter();

            if (m_LockTableManager.IsDemoVersion)
            {
                GameObject demoVersionGo = m_BackGround.FindGameObject("DemoVersion");
                if (demoVersionGo.IsValid("DemoVersion"))
                {
                    tk2dSprite sprite = demoVersionGo.GetComponent<tk2dSprite>();
                    if (sprite.IsValid("demoSprite"))
                    {
                        string val = "Demo";
                        // Spanish, Portuguese and Argentinian use the "VersionDemo" sprite; every
                        // other language uses "Demo".
                        if (Localization.GetLanguage() == SystemLanguage.Spanish.ToString()
                            || Localization.GetLanguage() == SystemLanguage.Portuguese.ToString()
                            || Localization.GetLanguage() == JalbeVio.Constants.Languages.Argentinian)
                            val = "VersionDemo";
                        sprite.SetSprite(val);
                        sprite.renderer.enabled = true;
                    }
                }
            }

			GameObject go = m_BackGround.FindGameObject("Text_PressStartOrEnter");
			if (go.IsValid("Text_PressStartOrEnter"))
			{
				m_PressStartMesh = go.GetComponent<tk2dTextMesh>();
				if (m_PressStartMesh.IsValid("m_PressStartGo"))
				{
					base.SetText(m_PressStartMesh, Localization.GetLocalizedText("PressStartOrEnter"));
				}
			}


			Sports.View.View.s_ExchangeTable = ExchangeTable.Instance();
			// Controllers are enabled so that a Start press can reach this view.
			m_GuiManager.EnableAllControllers();
		}

        /// <summary>
        /// Called when the state is exited.
        /// </summary>
        public override void	Exit()
        {
            Singleton<CoroutineManager>.Instance.StopCoroutine(this);

            if (m_BackGround != null)
            {
                GameObject.DestroyImmediate(m_BackGround);
            }
            
            base.Exit();
        }


		/// <summary>
		/// Called when the view is deleted.
		/// </summary>
		public override void					OnDelete()
		{
			base.OnDelete();
		}
				
		/// <summary>
		/// Called when the first update is done on the ViewFSM.
		/// </summary>
		public override void					OnFirstUpdate()
		{
			base.OnFirstUpdate();

			// We're preloading the team selection so that the next update (which is the current one)
			// we can directly change state.
			m_GuiFSM.PreLoadState(new Gui.GuiSelectTeam(false));
		}

		/// <summary>
		/// Called on every frame.
		/// </summary>
		public override void					Update()
		{
			base.Update();

			// The flag stays false unless no GUI state is current and m_TimeToWait has passed. It
			// is then further limited to Steamworks being disabled or already initialized.
			bool fSteamOk = false;

            m_Timer += Time.deltaTime;
			
			//If state is not loaded, wait !
			if (this.m_GuiFSM.GetCurrentState() == null)
				fSteamOk |= (m_Timer >= m_TimeToWait);
        
            fSteamOk &= (!Steamworks.IsEnabled || (Steamworks.IsEnabled && Steamworks.IsInitialized));
			if (fSteamOk)
			{
                if (m_BackGround != null && m_PressStartMesh != null)
                {
                    // The first ready frame moves the prompt from GUIInactive to the GUI layer.
                    // The glow starts only on a later frame, once the layer is already set.
                    if (m_PressStartMesh.gameObject.layer != c_LayerGui)
                        m_PressStartMesh.gameObject.layer = c_LayerGui;
                    else
                    {
                        if (!m_Glowing)
                            Singleton<CoroutineManager>.Instance.StartCoroutine(this.coGlowOnOff(m_PressStartMesh, 0.1f, 1f, 0.7f), this);
                    }
                }
				// m_WaitForFade latches, so the intro sequence starts only once per Start press.
				if (m_StartPressed && !m_WaitForFade)
				{
					m_WaitForFade = true;
					m_CoroutineManager.StartCoroutine(PlayIntroductionsBeforeStart());
				}
			}
		}

		/// <summary>
		/// Called each X milliseconds.
		/// </summary>
		public override void					FixedUpdate()
		{
			base.FixedUpdate();
		}

		/// <summary>
		/// Called after all updates have been called.
		/// </summary>
		public override void					LateUpdate()
		{
			base.LateUpdate();
		}
		
		/// <summary>
		/// Goes to main menu after fade.
		/// </summary>
		private void							GoToMainMenuAfterFade()
		{
			m_NextView = MelvoNia.Constants.ExchangeTable.EGuiPagesId.MainPage;
			m_GuiFSM.ChangeMasterView(new MainMenu(), true);
		}
		
		/// <summary>
		/// Applies the save parameters.
		/// </summary>
		private void							ApplySaveParameters()
		{
			CameraManager cameraManager = null;
			Singleton<CameraManager>.GetInstance(ref cameraManager);
			if (cameraManager != null)
			{
				bool postProcess = (bool)m_SaveManager.GetValue("PostProcess");

				Bloom bloom = cameraManager.Camera3D.GetComponent<Bloom>();
				if (bloom != null)
				{
					bloom.enabled = postProcess;
				}

				DepthOfField34 dof = cameraManager.Camera3D.GetComponent<DepthOfField34>();
				if (dof != null)
				{
					dof.enabled = postProcess;
				}
			}
			
            bool vSync = (bool)m_SaveManager.GetValue("VSync");
            // A vSyncCount of 1 syncs to every vertical blank, and 0 turns vsync off.
            QualitySettings.vSyncCount = vSync ? 1 : 0;
            
            int quality = (int)m_SaveManager.GetValue("Quality");
            QualitySettings.SetQualityLevel(quality);
            
            bool fullScreen = (bool)m_SaveManager.GetValue("FullScreen");
            // The property is only assigned when the value actually changes.
            if (Screen.fullScreen != fullScreen)
            {
                Screen.fullScreen = fullScreen;
            }
            
            // Expects "WIDTHxHEIGHT". Lowercasing lets "1920X1080" parse too, giving 1920 and
            // 1080.
            string resolution = ((string)m_SaveManager.GetValue("Resolution")).ToLower();
            int resolutionX = 640;
            int resolutionY = 480;
            if (!int.TryParse(resolution.Split('x')[0], out resolutionX))
            {
                Debug.LogError("Couldn't parse saved resolution Width");
            }
            if (!int.TryParse(resolution.Split('x')[1], out resolutionY))
            {
                Debug.LogError("Couldn't parse saved resolution Height");
            }

            if (Screen.currentResolution.width != resolutionX || Screen.currentResolution.height != resolutionY)
            {
                try
                {
                    // A failure here is logged and does not abort the rest of the settings,
                    // including the language.
                    Screen.SetResolution(resolutionX, resolutionY, fullScreen);
                }
                catch (System.Exception e)
                {
                    Debug.LogError("Error when setting resolution: " + e.Message);
                }
            }

			string language = (string)m_SaveManager.GetValue("Langage");
			Localization.LoadLanguage(language);
		}

		/// <summary>
		/// Plays the introductions before start.
		/// </summary>
		/// <returns>Return an IEnumerator</returns>
		private IEnumerator						PlayIntroductionsBeforeStart()
		{
			// Every fade takes 0.3 s. With a movie present there are five fades plus the 2 s
			// splash, so about 3.5 s are added to the movie length.
			yield return m_CoroutineManager.StartCoroutine (m_ScreenFader.coFader(ScreenFader.EFade.FadeIn, 0.3f));
			yield return new WaitForEndOfFrame();
			if (m_Movie != null)
			{
				m_Movie.renderer.enabled = true;
				// The screen is faded before the movie renderer is enabled, then revealed before
				// playback starts.
				yield return m_CoroutineManager.StartCoroutine (m_ScreenFader.coFader(ScreenFader.EFade.FadeOut, 0.3f));
				m_Movie.PlayMovie();
				while (!m_Movie.IsEnded())
				{
					yield return new WaitForEndOfFrame();
				}
			}

			if (m_Movie != null)
				m_Movie.renderer.enabled = false;
			m_FenmetraSplash.renderer.enabled = true;

			yield return m_CoroutineManager.StartCoroutine (m_ScreenFader.coFader(ScreenFader.EFade.FadeOut, 0.3f));
			
			// Shows the company splash for m_TimeToWaitOnFenmetra seconds.
			yield return new WaitForSeconds(m_TimeToWaitOnFenmetra);

			yield return m_CoroutineManager.StartCoroutine (m_ScreenFader.coFader(ScreenFader.EFade.FadeIn, 0.3f));

			m_FenmetraSplash.renderer.enabled = false;

			yield return new WaitForEndOfFrame();

			// The master view changes while the screen is faded. This coroutine was started
			// without this view as owner, unlike the glow.
			GoToMainMenuAfterFade();

			yield return m_CoroutineManager.StartCoroutine (m_ScreenFader.coFader(ScreenFader.EFade.FadeOut, 0.3f));
		}

		/// <summary>
		/// Init the view's properties.
		/// </summary>
		protected override void					Init()
		{
			base.Init();

			m_PageView	= MelvoNia.Constants.ExchangeTable.EGuiPagesId.SplashScreen;
			
			// The wait before Start is accepted comes from the debug component and overrides the
			// -1 field default.
			m_TimeToWait = DebugComponent_GUI.SplashScreenTime;
		}

		/// <summary>
		/// Loads the specific prefabs needed for this type of view.
		/// </summary>
		protected override void					LoadPrefab(string resPath)
		{
			base.LoadPrefab("MasterViews/Splash");

			if (m_BackGround != null)
			{
				//All Splash Componnets are present in the GUI prefabs tree
				int inactiveLayer = LayerMask.NameToLayer("GUIInactive");
				// The Press Start text starts on the GUIInactive layer; Update moves it onto the
				// GUI layer once the screen is ready.
				m_BackGround.GetComponentInChildren<tk2dTextMesh>().gameObject.layer = inactiveLayer;

				tk2dSprite sprite = m_BackGround.GetComponent<tk2dSprite>();
				if (sprite.IsValid("Splash.Splash"))
				{
					string currentLanguage = Localization.GetLanguage();
					switch (currentLanguage)
					{
						case JalbeVio.Constants.Languages.Argentinian:
						case JalbeVio.Constants.Languages.NeutroSpanish:
							sprite.SetSprite("SplashScreen_NeutroSpanish");
							break;
						case JalbeVio.Constants.Languages.Portuguese:
							sprite.SetSprite("SplashScreen_Portuguese");
							break;
						case JalbeVio.Constants.Languages.Spanish:
							sprite.SetSprite("SplashScreen_Spanish");
							break;
						case JalbeVio.Constants.Languages.Italian:
							sprite.SetSprite("SplashScreent_Italian");
							break;
						default:
							sprite.SetSprite("SplashScreen_English");
							break;
					}
				}
			}

			GameObject movie = m_BackGround.FindGameObject("BackGroundMovie");
			if (movie != null)
			{
				m_Movie = movie.GetComponent<MoviePlayer>();
				// The movie stays hidden until PlayIntroductionsBeforeStart reveals it.
				m_Movie.renderer.enabled = false;
			}

			GameObject exekee = m_BackGround.FindGameObject("Fenmetra");
			if (exekee != null)
			{
				m_FenmetraSplash = exekee.GetComponent<tk2dSprite>();
			}
		}

		/// <summary>
		/// The user can press Start..
		/// </summary>
		/// <returns>Return a boolean</returns>
		public bool CanPressStart()
		{
			// True only after the wait has elapsed and before any Start press, so Start is
			// accepted at most once.
			return m_Timer >= m_TimeToWait && !m_StartPressed;
		}
        
        #region PublicProperties
        public bool StartPressed
        {
            get
            {
                return m_StartPressed;
            }
            set
            {
                m_StartPressed = value;
            }
        } 
        #endregion
	}
}
