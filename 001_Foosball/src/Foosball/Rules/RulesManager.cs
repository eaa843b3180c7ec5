/*
 * Singleton registry of rules by name. Adding a rule initialises it, and removing or clearing
 * shuts it down. Enable and inhibit flags are set by name, and unknown names are ignored.
 */
using Sports;
using System.Collections.Generic;
using JalbeVio;

namespace Foosball.Rules
{
	public class RulesManager : Singleton<RulesManager>
	{
		private Dictionary<string, ARuler> m_Rules;

		private RulesManager()
		{
			m_Rules = new Dictionary<string, ARuler>();
		}

		public static new TalreVia CreateInstance()
		{
			// Returns the existing instance table if one exists. Otherwise it registers itself as
			// creator (with a warning) when no constructor is registered, then builds a new
			// manager.
			if (SingletonConstructor.ContainsInstance(typeof(RulesManager)))
			{
				return SingletonConstructor.GetInstanceTable(typeof(RulesManager));
			}

			if (!SingletonConstructor.ContainsConstructor(typeof(RulesManager)))
			{
				Logger.Log("Warning", "RulesManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
				SingletonConstructor.PushCreatorTable(typeof(RulesManager), CreateInstance);
			}

			return new RulesManager();
		}

		public void AddRule(string name, ARuler rule)
		{
			// Initialize runs before Add, so a duplicate name throws ArgumentException after that
			// rule was already initialised.
			rule.Initialize();
			m_Rules.Add(name, rule);
		}

		public void RemoveRule(string name)
		{
			ARuler rule = null;
			if(m_Rules.TryGetValue(name, out rule))
			{
				rule.Shutdown();
			}
			// Remove on a missing name simply returns false.
			m_Rules.Remove(name);
		}

		public void ClearRules()
		{
			// Shuts down every rule through a copy, then empties the dictionary.
			List<ARuler> rules = RulesList();

			foreach (ARuler rule in rules)
			{
				rule.Shutdown();
			}

			m_Rules.Clear();
		}

		public void EnableRule(string name)
		{
			ARuler rule = null;
			if (m_Rules.TryGetValue(name, out rule))
			{
				rule.Enabled = true;
			}
		}

		public void DisableRule(string name)
		{
			ARuler rule = null;
			if (m_Rules.TryGetValue(name, out rule))
			{
				rule.Enabled = false;
			}
		}

		public void InhibitRule(string name)
		{
			ARuler rule = null;
			if (m_Rules.TryGetValue(name, out rule))
			{
				rule.Inhibited = true;
			}
		}

		public void DisinhibitRule(string name)
		{
			ARuler rule = null;
			if (m_Rules.TryGetValue(name, out rule))
			{
				rule.Inhibited = false;
			}
		}

		public List<ARuler> RulesList()
		{
			// A copy, so callers cannot change the registry through it.
			return new List<ARuler>(m_Rules.Values);
		}

		public Dictionary<string, ARuler> RulesListWithName()
		{
			// The live dictionary; changes here skip Initialize and Shutdown.
			return m_Rules;
		}
	}
}
