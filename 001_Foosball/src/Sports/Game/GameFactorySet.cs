/*
 * Singleton-managed registry of game factories: InitializeSetWith sizes a fixed array, AddFactory
 * appends to it, and FindFactoryForGame returns the first factory, in order of adding, that
 * accepts an exchange table, or null if none does. Shutdown clears the array.
 */
using JalbeVio;
using Sports.View;

namespace Sports.Game
{
	public class GameFactorySet : ManagerBase<GameFactorySet>
	{
		IGameFactory[] m_GameFactories;
		int m_FactoriesMaxCount;
		int m_FactoriesCount;

		
		private GameFactorySet() 
		{
		}
		
		public static TalreVia CreateInstance()
		{
			// Returns the existing instance when one is registered; otherwise registers this
			// method as creator if it is missing, then builds a new set.
			if (SingletonConstructor.ContainsInstance(typeof(GameFactorySet)) == true)
			{
				return SingletonConstructor.GetInstanceTable(typeof(GameFactorySet));
			}
			else if (SingletonConstructor.ContainsConstructor(typeof(GameFactorySet)) == false)
			{
				Logger.Log("Warning", "GameFactorySet.CreateInstance() was called without being defined in SingletonCreator tables."
						+ " This function is not meant to be used directly!");
							
				SingletonConstructor.PushCreatorTable(typeof(GameFactorySet), CreateInstance);
			}
			
			return new GameFactorySet();
		}
		
		// ---
		
		public override void Shutdown ()
		{
			base.Shutdown ();
			
			for (int i = 0; i < m_FactoriesMaxCount; ++i)
			{
				m_GameFactories[i] = null;
			}
			
			m_GameFactories = null;
		}
		
		// ---
		
		public void InitializeSetWith(int factoriesCount)
		{
			m_FactoriesMaxCount = factoriesCount;
			m_GameFactories = new IGameFactory[m_FactoriesMaxCount];
		}
		
		public void AddFactory(IGameFactory gameFactory)
		{
			// Requires InitializeSetWith first; each call fills the next free slot.
			m_GameFactories[m_FactoriesCount++] = gameFactory;
		}
		
		// ---
		
		public IGameFactory FindFactoryForGame(ExchangeTable exchangeTable)
		{
			for (int i = 0; i < m_FactoriesCount; ++i)
			{
				if (m_GameFactories[i].CanFactoryCreateGame(exchangeTable))
				{
					return m_GameFactories[i];
				}
			}
			
			return null;
		}
	}
}
