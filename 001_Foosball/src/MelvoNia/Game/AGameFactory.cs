namespace MelvoNia.Game{
	/// <summary>
	/// DataTableType must inherit Sports.ADataTable!!
	/// !!! RealGameFactory look like that
	/// public class RealGameFactory : AGameFactory<Generic.Game.Sports.GameFactory, Generic.Game.Sports.DataTable>
	/// FinalMatch will optionnally implement :
	/// 	 StartGame
	/// TrainingStand implements :
	/// 	 ConfigureAi
	/// 	 StartGame
	/// </summary>
	using System.Collections.Generic;
	using System.Linq;

	using UnityEngine;
	
	using JalbeVio;
	
	using Ai = Sports.Ai;
	using Avatar = Sports.Avatar;
	using Game = Sports.Game;
	using HumanPlayer = Sports.HumanPlayer;
	using View = Sports.View;

	/// <summary>
	/// RealType must be the deriving class itself, so Singleton&lt;RealType&gt; hands out the
	/// concrete factory as its own type.
	/// </summary>
	public abstract class AGameFactory<RealType, DataTableType> : JalbeVio.Singleton<RealType>, Game.IGameFactory 
		where RealType : AGameFactory<RealType, DataTableType>, Game.IGameFactory
	    where DataTableType : Sports.ADataTable
	{
		#region Fields
		/// <summary>
		/// Null until a derived class assigns it. Clear dereferences it, so it must be set before
		/// Clear is called.
		/// </summary>
		protected DataTableType m_DataTable = null;

		protected JalbeVio.Asset.AssetManager m_AssetManager = null;
		protected SaveManager m_SaveManager = null;
		protected ConfigManager m_ConfigManager = null;
		#endregion

		#region Construction / Destruction
        //Call me from inherited class, it will instanciate all Managers
		protected AGameFactory()
		{
			// These managers are shared singletons fetched here, not per-factory instances. This
			// runs before any derived constructor body.
			m_AssetManager = Singleton<JalbeVio.Asset.AssetManager>.GetInstance();
			m_SaveManager = Singleton<JalbeVio.SaveManager>.GetInstance();
			m_ConfigManager = Singleton<JalbeVio.ConfigManager>.GetInstance();
		}
		#endregion
		
		#region IGameFactory
        //Call me first, my implementation for now is fair, but it could occur that it doesn't matter.
        //Also you need to implement :
        //Find the best Hardware context.
        //Optionaly also clear with resource.
        public virtual void Clear(){ m_DataTable.Clear();}
        //Create a datatable from the exchangeTable
        //**This needs to be called firstly from FinalMatch for example**
        //Depends on All Config
        public abstract Sports.ADataTable PrepareDataTableFromExchangeTable(View.ExchangeTable exchangeTable);
        //Test if we can create a game given an exchange table
        //**This needs to be called firstly from FinalMatch for example**
        //Depends on each PrepareDataTableFromExchangeTable
        public abstract bool CanFactoryCreateGame(View.ExchangeTable exchangeTable);
        //configure basic game
        //All modes requires this
        public virtual Game.GameFSM ConfigureGame(View.View gameMaster){var gameFSM = new Game.GameFSM(gameMaster); return gameFSM;}
        //Create all humanplayers
        //All modes requires this
        //Depends on the gamemode, ExchangeTable etc..
        public abstract bool ConfigurePlayers<AvatarInterface>(List<HumanPlayer.IHumanPlayer<AvatarInterface>> humanPlayers) where AvatarInterface : Avatar.IAvatar;
        //only in trainning stand
        //Depends on ExchangeTable
        public abstract bool ConfigureAi(Ai.AiManager aiManager);
        //Start Game from Asynchronous !!!!
        //All modes required*, mode needs to register to be notified** when the game starts. Then y tests make the rest
        public abstract Game.GameState StartGame();
		#endregion
	}
}
