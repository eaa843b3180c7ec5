/*
 * Reads an XML unlock table into rows keyed by name and answers typed lookups on them.
 * LoadConfigProperties hands the document to LoadXMLTable, which stores six attribute strings for
 * each child of the UnlockTable root, in the fixed order Team, Field, Skill, Dribble, Spirit,
 * GameMode. Each public getter picks one of those columns by index and turns its string into an
 * enum value through GetUnlockElement. When the string is not a defined name, the getter returns
 * the enum's default. Lookups by ETeam take no single key; they build three row keys from the team
 * name and the EAchievement names.
 */
using JalbeVio;
using System.Collections.Generic;
using System;
using System.Xml;
using static MelvoNia.Constants.Game;

namespace Gui
{
    public class UnlockTable : ConfigFileBase
    {
        /// <summary>
        /// Order matters: the ETeam lookups walk these values from AchievementWinMatch up to, but
        /// not including, the Count sentinel.
        /// </summary>
        enum EAchievement {
            AchievementWinMatch,
            Achievement1,
            Achievement2,
            Count
        };

        /// <summary>
        /// Maps a row name to its six column strings; Add throws on a repeated Name, so names must
        /// be unique in the file.
        /// </summary>
        private Dictionary<string, string[]> m_UnlockTable = new Dictionary<string, string[]>();

        public UnlockTable(string path)
            : base(path)
        {
        }

        protected override void LoadConfigProperties(XmlNode document)
        {
            // The override only delegates, so all table parsing lives in LoadXMLTable.
            LoadXMLTable(document);
        }

        /// <summary>
        /// Carga la tabla de unlocks 
        /// </summary>
        private void LoadXMLTable(XmlNode document)
        {
            // Get the base tag, but the nodes tag
            XmlNode node = document.SelectSingleNode("/UnlockTable");

            // Every child must carry all six attributes; for a missing one the indexer yields null
            // and reading Value throws.
            foreach (XmlNode n in node.ChildNodes)
            {
                m_UnlockTable.Add(n.Attributes["Name"].Value, new string[6]);
                m_UnlockTable[n.Attributes["Name"].Value][0] = n.Attributes["Team"].Value;
                m_UnlockTable[n.Attributes["Name"].Value][1] = n.Attributes["Field"].Value;
                m_UnlockTable[n.Attributes["Name"].Value][2] = n.Attributes["Skill"].Value;
                m_UnlockTable[n.Attributes["Name"].Value][3] = n.Attributes["Dribble"].Value;
                m_UnlockTable[n.Attributes["Name"].Value][4] = n.Attributes["Spirit"].Value;
                m_UnlockTable[n.Attributes["Name"].Value][5] = n.Attributes["GameMode"].Value;
            }
        }

        private T GetUnlockElement<T>(string key, int index)
        {
            // An unknown key throws KeyNotFoundException rather than returning a default.
            string stringToParse = m_UnlockTable[key][index];
            T parsed = default(T);
            // IsDefined matches enum names only, so a number or an empty string leaves the result
            // at default(T), the enum's zero value.
            if (Enum.IsDefined(typeof(T), stringToParse))
            {
                parsed = (T)System.Enum.Parse(typeof(T), stringToParse);
            }
            return parsed;
        }

        private T GetUnlockElement<T>(ETeam teamKey, int index)
        {
            T parsed = default(T);

            // Three rows are read in order and a later match overwrites an earlier one, so the
            // last row holding a defined name wins; for a team named Foo the keys are
            // FooAchievementWinMatch, FooAchievement1 and FooAchievement2, and each of them must
            // exist.
            for (EAchievement i = EAchievement.AchievementWinMatch; i < EAchievement.Count; i++)
            {
                string key = teamKey.ToString()+i.ToString();
                string stringToParse = m_UnlockTable[key][index];
                if (Enum.IsDefined(typeof(T), stringToParse))
                {
                    parsed = (T)Enum.Parse(typeof(T), stringToParse);
                }
            }
            return parsed;
        }

        public bool IsThereAnythingToUnlock(string key)
        {
            bool b = false;
            foreach (string s in m_UnlockTable[key])
            {
                // Entries are never null after loading, so the result is true as soon as at least
                // one of the six columns is non-empty.
                b |= s.Length > 0;

            }

            return b;
        }

        /// <summary>
        /// Hands out the stored array itself, so writes by the caller change the table.
        /// </summary>
        public string[] GetUnlockArray(string key) {   return m_UnlockTable[key];   }

        /// <summary>
        /// Column indices 0 to 5 follow the load order above; each getter has a row-key form and a
        /// per-team form.
        /// </summary>
        public ETeam GetUnlockTeam(string key) { return GetUnlockElement<ETeam>(key, 0); }
        public ETeam GetUnlockTeam(ETeam key) { return GetUnlockElement<ETeam>(key, 0); }

        public ETeam GetUnlockField(string key) { return GetUnlockElement<ETeam>(key, 1); }
        public ETeam GetUnlockField(ETeam key) { return GetUnlockElement<ETeam>(key, 1); }

        public ETeam GetUnlockSkill(string key) { return GetUnlockElement<ETeam>(key, 2); }
        public ETeam GetUnlockSkill(ETeam key) { return GetUnlockElement<ETeam>(key, 2); }

        public ETeam GetUnlockDribble(string key) { return GetUnlockElement<ETeam>(key, 3); }
        public ETeam GetUnlockDribble(ETeam key) { return GetUnlockElement<ETeam>(key, 3); }

        public ETeam GetUnlockSpirit(string key) { return GetUnlockElement<ETeam>(key, 4); }
        public ETeam GetUnlockSpirit(ETeam key) { return GetUnlockElement<ETeam>(key, 4); }

        public EGameMode GetUnlockGameMode(string key) { return GetUnlockElement<EGameMode>(key, 5); }
        public EGameMode GetUnlockGameMode(ETeam key) { return GetUnlockElement<EGameMode>(key, 5); }
    }
}
