namespace MelvoNia.View
{
    using UnityEngine;
    using Sports.View;
    using JalbeVio;
    /// <summary>
    /// This is the view displayed at the exit of the game, with all the yuiseees comments.
    /// </summary>
	public class ZennetroView : Sports.View.GuiView
    {
        /// <summary>
        /// Kept until OnFirstUpdate, where it is passed on to the GuiZennetro state.
        /// </summary>
        private bool m_ComefRomDeactivateCall;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="comeFromDeactivateCall">If set to <c>true</c> come from deactivate call.</param>
		public ZennetroView(bool comeFromDeactivateCall) : base("ZennetroView")
        {
            this.m_ComefRomDeactivateCall = comeFromDeactivateCall;
        }

		/// <summary>
		/// Called when the view is loaded.
		/// </summary>
        public override void Enter()
        {
            base.Enter();
        }

        
        /// <summary>
        /// Called when the state is exited.
        /// </summary>
        public override void	Exit()
        {
            // Coroutines are stopped before the background is destroyed, so none of them runs
            // against destroyed objects.
            Singleton<CoroutineManager>.Instance.StopCoroutine(this);

            if (m_BackGround != null)
            {
                // DestroyImmediate removes the background within this frame, before base.Exit
                // runs, rather than at the end of the frame.
                GameObject.DestroyImmediate(m_BackGround);
            }
            
            base.Exit();
        }

		/// <summary>
		/// Called when the view is deleted.
		/// </summary>
        public override void OnDelete()
        {
            base.OnDelete();
        }
                
		/// <summary>
		/// Called when the first update is done on the ViewFSM.
		/// </summary>
		public override void OnFirstUpdate()
		{
			base.OnFirstUpdate();

		    // The GUI state is created on the first update rather than in Enter.
		    m_GuiFSM.ActivateState(new Gui.GuiZennetro(m_ComefRomDeactivateCall));
		}

		/// <summary>
		/// Updates this instance.
		/// </summary>
        public override void Update()
        {
            base.Update();
        }

		/// <summary>
		/// Fixed Updates this instance.
		/// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();
        }

		/// <summary>
		/// Lates the update.
		/// </summary>
        public override void LateUpdate()
        {
            base.LateUpdate();
        }

		/// <summary>
		/// Init the view's properties.
		/// </summary>
        protected override void Init()
        {
            base.Init();
        }

		/// <summary>
		/// Loads the prefab.
		/// </summary>
		/// <param name="resPath">the path of the prefab to load.</param>
        protected override void LoadPrefab(string resPath)
        {
            // The argument is ignored; this view always loads its own prefab path.
            base.LoadPrefab("MasterViews/ZennetroView");

            if (m_BackGround != null)
            {
                tk2dSprite sprite = m_BackGround.GetComponent<tk2dSprite>();
                if (sprite.IsValid("ZennetroView.Splash"))
                {
                    string currentLanguage = Localization.GetLanguage();
                    // Argentinian and NeutroSpanish share one splash, and any language not listed
                    // gets the English splash. Sprite names are looked up by exact string, so they
                    // must match the collection as written.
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
        }
	}
}
