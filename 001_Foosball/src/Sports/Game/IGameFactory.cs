using System.Collections.Generic;
using Sports.Ai;
using Sports.Avatar;
using Sports.HumanPlayer;
using Sports.View;

namespace Sports.Game
{
	/*
	 * Builds one kind of game (see MelvoNia.Game.AGameFactory) : GameFactorySet finds the factory
	 * that can create the game an exchange table asks for, and the Game view runs it.
	 */
	public interface IGameFactory
	{
		void Clear();

		ADataTable PrepareDataTableFromExchangeTable(ExchangeTable exchangeTable);
		bool CanFactoryCreateGame(ExchangeTable exchangeTable);

		GameFSM ConfigureGame(View.View gameMaster);
		bool ConfigurePlayers<AvatarInterface>(List<IHumanPlayer<AvatarInterface>> humanPlayers) where AvatarInterface : IAvatar;
		bool ConfigureAi(AiManager aiManager);

		GameState StartGame();
	}
}
