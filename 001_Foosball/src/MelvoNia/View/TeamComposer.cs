namespace MelvoNia.View
{
	using Sports.View;

	/// <summary>
	/// Represents the team composer which is displayed at the start
	/// of every game AND at halftime in arcade mode.
	/// </summary>
	public class TeamComposer : GuiView
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TeamComposer"/> class.
		/// Empty constructor.
		/// </summary>
		public TeamComposer() : base("TeamComposer")
		{
			// Both constructors make the composer use the shared exchange table instance.
			GuiView.s_ExchangeTable = Sports.View.ExchangeTable.Instance();
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="TeamComposer"/> class.
        /// Constructor with story mode state.
        /// </summary>
		public TeamComposer(bool storyMode) : base(storyMode, "TeamComposer")
		{
			GuiView.s_ExchangeTable = Sports.View.ExchangeTable.Instance();
		}

		/// <summary>
		/// Handles what to do when the view is displayed.
		/// Like loading the background.
		/// </summary>
		public override void Enter()
		{
			base.Enter();
		}

		/// <summary>
		/// Called when the state is exited.
		/// </summary>
		public override void Exit()
		{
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
		/// Called each frame.
		/// </summary>
		public override void Update()
		{
			base.Update();

			// This view lasts a single update: free memory, save the exchange table, then switch
			// to Game. The save has to come before the state change.
			JalbeVio.Misc.FreeMem(true);
			
			ViewFSM.SaveExchangeTable(s_ExchangeTable);
			ViewFSM.CurrentState = new Game(m_IsStoryMode);

		}

		/// <summary>
		/// Called each X milliseconds.
		/// </summary>
		public override void FixedUpdate()
		{
			base.FixedUpdate();
		}

		/// <summary>
		/// Called after all updates have been called.
		/// </summary>
		public override void LateUpdate()
		{
			base.LateUpdate();
		}

		/// <summary>
		/// Loads no prefab at all; the path argument is ignored.
		/// </summary>
		protected override void LoadPrefab(string resPath)
		{
            // No background anymore on the Team Composer !!!!
		}
	}
}
