namespace MelvoNia.View
{
	using UnityEngine;
	using System.Collections;
	using Sports.View;
	using JalbeVio;

	/// <summary>
	/// Represents the main menu, containing the mode choice.
	/// </summary>
	public class MainMenu : GuiView
	{
        public MainMenu () : base("MainMenu")
		{
		}

		/// <summary>
		/// The first time the game is launch, the backGround is DestroyImmediate so we have a empty movie, if we launch a second time
		/// the game from intro the movie is re-enable and play movie X (defined in the prefab View Gui) but doesn't play the movie
		/// on then next update, so the purple screen appear for a short time. So we use a static boolean to know if this is the first time
		/// we launch the game inside the session or not.
		/// </summary>
		public static bool s_FirstEnter = true;

		/// <summary>
		/// Seconds after the view starts before the Press Start prompt may be shown, and only
		/// during the first entry of the session.
		/// </summary>
		private const float	c_TimeToStart = 5f;
		
		private MoviePlayer		m_Movie					= null;
		private bool			m_IsMenuEnabled			= false;
		private float			m_TimerBeforeStart		= 0;

		/// <summary>
		/// Gets the game mode selected, default is Arcade.
		/// </summary>
		private MelvoNia.Constants.Game.EGameMode	m_GameMode = DebugComponent_Game.GameMode;

		private GameObject m_PressStartGO = null;

		/// <summary>
		/// Called when the view is loaded.
		/// </summary>
		public override void					Enter()
		{
			base.Enter();
			// Publishes the selected game mode to the shared exchange table on every entry, before
			// the save and lock table are loaded.
			s_ExchangeTable.AddElement(MelvoNia.Constants.ExchangeTable.EMenu_Key.GameMode, m_GameMode);
            
            //Set current save 
			m_SaveManager.SetCurrentSave("SolleriaGlobalParameters");
			m_LockTableManager.LoadLockTable();

			if (m_BackGround != null)
			{
				m_Movie = m_BackGround.GetComponentInChildren<MoviePlayer>();
			}

			m_GuiFSM.ActivateHeader();

			if (s_FirstEnter)
			{
			}
			else if ((m_Movie != null) && m_Movie.IsValid("MainMenu.m_Movie"))
			{
				// On re-entry the intro must not start by itself; OnFirstUpdate loads and plays
				// the looping menu movie instead.
				m_Movie.m_StartAutomatically = false;
			}
		}

		/// <summary>
		/// Called when the first update is done on the ViewFSM.
		/// </summary>
		public override void					OnFirstUpdate()
		{
			base.OnFirstUpdate();

			m_GuiFSM.ActivateState(new Gui.FooterLegendMainMenu());

			m_GuiFSM.SetHeaderScrollingText(Localization.GetLocalizedText("MelvoNia.View.MainMenu_HeaderText"));
			m_GuiFSM.SetHeaderTitle(Localization.GetLocalizedText("MainMenu"));

			if (s_FirstEnter)
			{
				// On the first entry, buttons stay locked and hidden until the intro has played
				// once and EnableMenuOnStartPressed runs.
				EnableMenu(false);
				if (m_Movie.IsValid("MainMenu.m_BackGround.m_Movie"))
				{
					m_Movie.transform.localPosition = new Vector3(0, 0, -0.3f);
				}
			}
			else
			{
				m_IsMenuEnabled = true;
			}

			m_PressStartGO = Finder.FindGameObject(m_GuiManager.GuiGoRoot, "PressStart");
			if (! s_FirstEnter)
			{
				// Re-entry skips the intro by putting the menu movie material straight onto the
				// background movie.
				Material mat = (Material)Resources.Load("Graphics/Movies/IntroMainMenu");

				if ((m_Movie != null)
				&&	(m_Movie.gameObject != null)
				&&	m_Movie.gameObject.renderer.IsValid("MainMenu.m_BackGround.m_Movie.gameObject.renderer")
				&&	(m_Movie.gameObject.renderer.material != null))
				{
					m_Movie.gameObject.renderer.material = mat;
					m_Movie.m_Loop = true;

					if (m_Movie.audio.IsValid("MainMenu.m_BackGround.m_Movie.audio"))
					{
						// Clearing the clip makes the looping menu movie play without its own
						// sound.
						m_Movie.audio.clip = null;
					}
					m_Movie.PlayMovie();
				}
			}
		}

        /// <summary>
        /// Called when the state is exited.
        /// </summary>
        public override void	Exit()
        {
            if (m_BackGround != null && m_Movie != null)
            {
                // Stops playback and hides the movie so it is not left on screen once this view is
                // gone.
                m_Movie.StopMovie();
                m_Movie.renderer.enabled = false;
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
		/// Updates this instance.
		/// </summary>
		public override void					Update()
		{
			base.Update();

		    // The exchange table is saved every frame, so a change made by any state is kept
		    // without an explicit save.
		    ViewFSM.SaveExchangeTable(s_ExchangeTable);

			m_TimerBeforeStart += Time.deltaTime;

            //pressStart GameObject can be null
			if (m_PressStartGO != null)
			{
				// Shown only on the first entry and only after c_TimeToStart; for example, at 4.9
				// s it is hidden and at 5.0 s it appears.
				m_PressStartGO.renderer.enabled = (s_FirstEnter && (m_TimerBeforeStart >= c_TimeToStart));
			    if (!m_Glowing)
			    {
					// The m_Glowing guard keeps one glow coroutine per prompt instead of starting
					// one every frame.
					Singleton<CoroutineManager>.Instance.StartCoroutine(this.coGlowOnOff(m_PressStartGO.GetComponent<tk2dTextMesh>(), 0.1f, 1f, 0.7f), this);
			    }
			}

			// Runs once. EnableMenuOnStartPressed clears s_FirstEnter right away, while
			// m_IsMenuEnabled is only set after the movie swap finishes.
			if ((m_Movie != null) && m_Movie.AlreadyPlayOnce && (!m_IsMenuEnabled) && (s_FirstEnter))
			{
				EnableMenuOnStartPressed();
			}
		}

		/// <summary>
		/// Fixed Updates this instance.
		/// </summary>
		public override void					FixedUpdate()
		{
			base.FixedUpdate();
		}

		/// <summary>
		/// Lates the update.
		/// </summary>
		public override void					LateUpdate()
		{
			base.LateUpdate();
		}
		/// <summary>
		/// Init the view's properties.
		/// </summary>
		protected override void					Init()
		{
			base.Init();
			m_PageView	= MelvoNia.Constants.ExchangeTable.EGuiPagesId.MainPage;
			s_ExchangeTable = ExchangeTable.Instance();

		}

		/// <summary>
		/// Loads the MainMenu's prefab.
		/// </summary>
		/// <param name="resPath"></param>
		protected override void					LoadPrefab(string resPath)
		{
			// The argument is ignored; this view always loads its own prefab path.
			base.LoadPrefab("MasterViews/MainMenu");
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

			string language = (string)m_SaveManager.GetValue("Langage");
			Localization.LoadLanguage(language);
		}

		
		/// <summary>
		/// Enables the menu.
		/// </summary>
		/// <param name="enable">If set to <c>true</c> enable.</param>
		private void								EnableMenu(bool enable)
		{
			EnableMenu(enable, false);
		}

		/// <summary>
		/// Enables the menu.
		/// </summary>
		/// <param name="enable">If set to <c>true</c> enable.</param>
		/// <param name="fade">If set to <c>true</c> fade.</param>
		private void								EnableMenu(bool enable, bool fade)
		{
			if (m_GuiManager.GuiGoRoot != null)
			{
				MenuButton[] buttons = m_GuiManager.GuiGoRoot.GetComponentsInChildren<MenuButton>();
				
                foreach (MenuButton button in buttons)
				{
					// Buttons are both disabled and locked while hidden, so neither input nor
					// state handling can trigger them.
					button.enabled = enable;
					button.locked = !enable;
				}

				Renderer[] renderers = m_GuiManager.GuiGoRoot.GetComponentsInChildren<Renderer>();
                foreach (Renderer renderer in renderers)
				{
				    // The background movie and the Press Start prompt are left as they are; only
				    // the menu itself is shown or hidden.
				    if (renderer.name != "BackGroundMovie" && renderer.name != "PressStart")
				    {
				        if (fade)
				        {
							Singleton<CoroutineManager>.Instance.StartCoroutine(this.FadeMenu(0.5F));
				        }
				        else
				        {
				            renderer.enabled = enable;
				        }
				    }
				}
			}
		}

		/// <summary>
		/// Method called when the user press the start button at the begin of the game.
		/// We activate the GUI and button which are inside in the MainMenu.
		/// </summary>
		/// <returns>true if it is the first time the menu is pressed</returns>
		public bool EnableMenuOnStartPressed()
		{
			// Returns whether this call was the first Start press. The flag is cleared before the
			// coroutine starts, so Update and MoveAxis treat the menu as entered in the same
			// frame.
			bool returnValue = s_FirstEnter;

			if (s_FirstEnter)
			{
				// After the press start button is pressed for the first time
				s_FirstEnter = false;
			}

			Singleton<CoroutineManager>.Instance.StartCoroutine(this.SwapIntroToMainMenu());

			return returnValue;
		}

		/// <summary>
		/// Coroutine to change the movie from Intro to the main menu
		/// </summary>
		/// <returns>IEnumerator to use in coroutine</returns>
		private IEnumerator								SwapIntroToMainMenu()
		{
			if ((m_Movie != null) && m_Movie.renderer.IsValid("MainMenu.m_BackGround.m_Movie.renderer") && (m_Movie.renderer.material != null))
			{
				// Loop, audio and playback are set only after the movie change has finished.
				yield return Singleton<CoroutineManager>.Instance.StartCoroutine(m_Movie.ChangeMovie((Material)Resources.Load("Graphics/Movies/IntroMainMenu")));
			}

			if (m_Movie != null)
			{
				m_Movie.m_Loop = true;
				if (m_Movie.audio.IsValid("MainMenu.m_BackGround.m_Movie.audio"))
				{
					m_Movie.audio.clip = null;
				}
				m_Movie.PlayMovie();
			}

			m_MusicManager.EnterInMenu();

			m_IsMenuEnabled = true;

			EnableMenu(true, true);

			if (m_Movie != null)
			{
				// Once the menu is shown the movie moves down from the intro position (0, 0, -0.3)
				// to y = -0.66.
				m_Movie.transform.localPosition = new Vector3(0, -0.66f, -0.3f);
			}

			yield return new WaitForEndOfFrame();

		}

		/// <summary>
		/// Coroutine to fade the menu in and out
		/// </summary>
		/// <param name="fadeTime">Time during the fade is played</param>
		/// <returns>IEnumerator to use in coroutine</returns>
		private IEnumerator								FadeMenu(float fadeTime)
        {
            float currTime = 0;
            tk2dSprite[] sprites = m_GuiManager.GuiGoRoot.GetComponentsInChildren<tk2dSprite>();
            tk2dTextMesh[] texts = m_GuiManager.GuiGoRoot.GetComponentsInChildren<tk2dTextMesh>();

			// Alpha is currTime / fadeTime. With fadeTime 0.5, alpha is 0.5 after 0.25 s.
			while (currTime < fadeTime) {
                currTime += Time.smoothDeltaTime;
                
                //Fade sprites
                foreach (tk2dSprite sprite in sprites)
                {
                    if (!sprite.renderer.enabled)
                        sprite.renderer.enabled = true;
                    sprite.color = new Color(1F, 1F, 1F, currTime / fadeTime);
                }

                //Fade texts
                foreach (tk2dTextMesh text in texts)
                {
                    if (!text.renderer.enabled)
                        text.renderer.enabled = true;
                    // The colour is reset here: ScrollingText becomes black and every other text
                    // becomes white, whatever colour it had before.
                    Color col = text.name == "ScrollingText" ? Color.black : Color.white;
                    text.color = new Color(col.r, col.g, col.b, currTime / fadeTime);
                    // A 2D Toolkit text mesh must be committed before a colour change shows.
                    text.Commit();
                }
				
                yield return new WaitForEndOfFrame();
            }

			yield return new WaitForEndOfFrame();
        }

		/// <summary>
		/// Move Axis on the menu.
		/// </summary>
		/// <param name="axis">The axis used to move.</param>
		/// <param name="menuController">The controller moving the axis.</param>
		public override void					MoveAxis(Vector3 axis, MelvoNia.HumanPlayer.MenuController menuController)
		{
			// Menu navigation is ignored until the first Start press has been handled.
			if (!s_FirstEnter)
			{
				base.MoveAxis(axis, menuController);
			}
		}

	}
}
