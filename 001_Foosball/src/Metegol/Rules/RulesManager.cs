/*
 * Singleton registry of rules keyed by name. Rules are initialised when added and shut down when
 * removed or cleared. Enabling and inhibiting only flip flags on a stored rule and silently ignore
 * unknown names.
 */
using UnityEngine;
using System.Collections.Generic;
using Sports;
using JalbeVio;

namespace Metegol.Rules
{
	public class RulesManager : Singleton<RulesManager>
	{	
		private RulesManager()
		{
			
			m_Rules = new Dictionary<string, ARuler>();
		}
		
		/// <summary>
		/// Returns the stored instance if one exists. Otherwise it registers itself as the creator
		/// for RulesManager, with a warning, and builds a new manager.
		/// </summary>
		public static TalreVia CreateInstance()
        {			
			if( SingletonConstructor.ContainsInstance( typeof(RulesManager) ) )
				return SingletonConstructor.GetInstanceTable( typeof(RulesManager) );
			
			
			if( !SingletonConstructor.ContainsConstructor( typeof(RulesManager) ) )
			{
				JalbeVio.Logger.Log( "Warning", "RulesManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!" );
				SingletonConstructor.PushCreatorTable( typeof (RulesManager), new SingletonConstructor.Construct( RulesManager.CreateInstance ) );
			}	

			return new RulesManager();
		}

		public void AddRule( string name, ARuler rule)
		{
			// Initialize runs before the insert, so a duplicate name makes Dictionary.Add throw
			// after the new rule has already been initialised.
			rule.Initialize();
			
			m_Rules.Add( name, rule );	
		}
		
		public void RemoveRule( string name)
		{
			ARuler rule = null;
			if( m_Rules.TryGetValue( name, out rule ) )
			{
				rule.Shutdown();
			}	
			
			// Remove is a no-op for an unknown name, so removing a name twice does nothing the
			// second time.
			m_Rules.Remove( name );	
		}
		
		public void ClearRules()
		{
			// The loop runs over a copy of the values, so a Shutdown that changes the registry
			// does not break it.
			List<ARuler> rules = RulesList();
			
			foreach( ARuler rule in rules )
			{
				rule.Shutdown();	
			}	
			
			m_Rules.Clear();	
		}
		
		public void EnableRule( string name )
		{
			ARuler rule = null;
			if( m_Rules.TryGetValue( name, out rule ) )
			{
				rule.Enabled = true;
			}
		}
		
		public void DisableRule( string name )
		{
			ARuler rule = null;
			if( m_Rules.TryGetValue( name, out rule ) )
			{
				rule.Enabled = false;
			}
		}
		
		public void InhibitRule( string name )
		{
			ARuler rule = null;
			if( m_Rules.TryGetValue( name, out rule ) )
			{
				rule.Inhibited = true;
			}
		}
		
		public void DisinhibitRule( string name )
		{
			ARuler rule = null;
			if( m_Rules.TryGetValue( name, out rule ) )
			{
				rule.Inhibited = false;
			}
		}
		
		public List<ARuler> RulesList()
		{
			// Builds a new list on each call, a snapshot of the current rules.
			return new List<ARuler>(m_Rules.Values);	
		}
		
		public Dictionary<string, ARuler> RulesListWithName()
		{
			// Returns the live dictionary; changes made through it skip Initialize and Shutdown.
			return m_Rules;
		}
		
		private Dictionary<string, ARuler> m_Rules;
	}
}
