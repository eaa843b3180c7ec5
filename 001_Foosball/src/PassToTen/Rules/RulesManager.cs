using System.Collections.Generic;
using UnityEngine;
using JalbeVio;
using Sports;
using PassToTen.Team;

namespace PassToTen.Rules
{
	/// <summary>
	/// RulesManager dispatch functions to 3D objects from a list of rules until list is empty.
	/// Make sure you add rules in the right order and with the right functions defined.
	/// Each time a rule is added, its Initialize method is called to ensure it has been properly set up.
	/// Don't forget to inherit a rule from Ruler class.
	/// </summary>
	public class RulesManager : JalbeVio.Singleton<RulesManager>
	{
		/// <summary>
		/// Create Instance of RulesManager when no instance was found in scene.
		/// Should not be called separately but by the singleton constructor.
		/// </summary>
		/// <returns>JalbeVio.TalreVia</returns>
		public static new TalreVia CreateInstance()
		{
			// If an instance has already been created
			if(SingletonConstructor.ContainsInstance(typeof(RulesManager)))
			{
				// Returns the registered instance, so a second RulesManager is never created here.
				return SingletonConstructor.GetInstanceTable(typeof(RulesManager));
			}

			// If function was directly called, it must not be done
			if(!SingletonConstructor.ContainsConstructor(typeof(RulesManager)))
			{
				JalbeVio.Logger.Log("Warning", "RulesManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
				// Registers itself as the constructor and still goes on to build an instance, so
				// later calls go through the table.
				SingletonConstructor.PushCreatorTable(typeof(RulesManager), new SingletonConstructor.Construct(RulesManager.CreateInstance));
			}

			// Else return new instance
			return new RulesManager();
		}

		/// <summary>
		/// Add rule to RulesManager list. Rule is inserted at last position. Initialize method is called to ensure rule has been correctly set up properly.
		/// </summary>
		public void AddRule(string name, ARuler rule)
		{
            // Initialize runs before the insert, so a duplicate name makes Dictionary.Add throw
            // after the rule has already been initialized.
            rule.Initialize();

            m_Rules.Add(name, rule);
		}

		/// <summary>
		/// Remove rule from RulesManager rules list.
		/// </summary>
		/// <param name="name">Rule name.</param>
		public void RemoveRule(string name)
		{
            ARuler rule = null;
            if (m_Rules.TryGetValue(name, out rule))
            {
                // Shutdown runs only for a known name; an unknown name makes the whole call a
                // no-op.
                rule.Shutdown();
            }

			m_Rules.Remove(name);
		}

		/// <summary>
		/// Clear all the rules in the rules list.
		/// </summary>
		public void ClearRules()
		{
            // Iterates a copy, so a Shutdown that changes m_Rules cannot break this loop.
            List<ARuler> rules = RulesList();
            foreach (ARuler rule in rules)
            {
                rule.Shutdown();
            }
            
            m_Rules.Clear();
		}

		/// <summary>
		/// Enable a rule.
		/// </summary>
		/// <param name="name">Rule name.</param>
		public void EnableRule(string name)
		{
            ARuler rule = null;
            if (m_Rules.TryGetValue(name, out rule))
            {
                // Unknown names are silently ignored here and in DisableRule, InhibitRule and
                // DisinhibitRule.
                rule.Enabled = true;
            }
		}

		/// <summary>
		/// Disable a rule.
		/// </summary>
		/// <param name="name">Rule name.</param>
		public void DisableRule(string name)
		{
            ARuler rule = null;
            if (m_Rules.TryGetValue(name, out rule))
            {
                rule.Enabled = false;
            }
		}

		/// <summary>
		/// Restricts user input on a rule.
		/// </summary>
		/// <param name="name">Rule name.</param>
		public void InhibitRule(string name)
		{
            ARuler rule = null;
            if (m_Rules.TryGetValue(name, out rule))
            {
                rule.Inhibited = true;
            }
		}
		
		/// <summary>
		/// Disable input inhibition on a rule.
		/// </summary>
		/// <param name="name">Rule name.</param>
		public void DisinhibitRule(string name)
		{
            ARuler rule = null;
            if (m_Rules.TryGetValue(name, out rule))
            {
                rule.Inhibited = false;
            }
		}
		
		/// <summary>
		/// Get rules list.
		/// </summary>
		/// <returns>Rules rules copy.</returns>
		public List<ARuler> RulesList()
		{
			// A new list: adding or removing entries in it does not change the manager's rules.
			return new List<ARuler>(m_Rules.Values);
		}

		/// <summary>
		/// Get rules list with their associated names.
		/// </summary>
		/// <returns>Rules rules copy with names.</returns>
		public Dictionary<string, ARuler> RulesListWithName()
		{
			// Returns the live dictionary, so changes made through it skip Initialize and
			// Shutdown.
			return m_Rules;
		}

        #region Singleton Stuff
        /// <summary>
        /// RulesManager constructor.
        /// </summary>
        private RulesManager()
        {

            // Private: instances come only through CreateInstance and the singleton tables.
            m_Rules = new Dictionary<string, ARuler>();
        }

        private Dictionary<string, ARuler> m_Rules;
        #endregion

    }
}
