/*
 * Reads campaigns from XML and stores them by campaign Name. Each campaign is a list of matches,
 * each with a team triple and a handicap, plus a pair of target values. LoadCampaign collects the
 * matches through LoadMatch and LoadValueToReach, and a campaign is kept only when at least one
 * match loaded. The accessors then index these lists by campaign name and match number.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using static MelvoNia.Constants.Game;
using JalbeVio;

namespace MelvoNia.Config
{
    public class ConfigCampaigns : ConfigFileBase
    {
        public struct SCampaign
        {
            public string Name;
            public List<ETeam[]> Matches;
            public List<int> Handicaps;
            public int[] ValueToReach;

            /// <summary>
            /// Allocates empty match and handicap lists and a ValueToReach array of conditionsCount
            /// zeros; a default-constructed SCampaign has all three null instead.
            /// </summary>
            public SCampaign(int conditionsCount)
            {
                Name = null;
                Matches = new List<ETeam[]>();
                Handicaps = new List<int>();
                ValueToReach = new int[conditionsCount];
            }
        }

        private Hashtable m_Campaigns = new Hashtable();

        public ConfigCampaigns(string path)
            : base(path)
        { }

        /// <summary>
        /// An unknown name is logged and answered with a default SCampaign whose lists are null,
        /// whereas the other accessors throw on an unknown name.
        /// </summary>
        public SCampaign GetCampaign(string campaign)
        {
            if (m_Campaigns.ContainsKey(campaign))
            {
                return (SCampaign)m_Campaigns[campaign];
            }

            Logger.Log("Error", "Unable to find campaign: " + campaign);
            return new SCampaign();
        }

        public ETeam[] GetMatch(string campaign, int match)
        {
            // The match number wraps modulo 8, so match 9 reads entry 1. The campaign must exist
            // and hold more than match % 8 entries, or the lookup throws.
            return ((SCampaign)m_Campaigns[campaign]).Matches[match % 8];
        }

        public int[] GetValueToReach(string campaign)
        {
            return ((SCampaign)m_Campaigns[campaign]).ValueToReach;
        }

        public int GetHandicap(string campaign, int match)
        {
            return ((SCampaign)m_Campaigns[campaign]).Handicaps[match % 8];
        }

        protected override void LoadConfigProperties(XmlNode document)
        {
            XmlNode camapignsNodes = document.SelectSingleNode("/Campaigns");
            XmlNodeList campaignListNodes = camapignsNodes.ChildNodes;

            foreach (XmlNode campaignNode in campaignListNodes)
            {
                string campaignName = campaignNode.Attributes["Name"].Value;
                // Sized for two target values, matching the count that LoadCampaign passes to
                // LoadValueToReach.
                SCampaign campaign = new SCampaign(2);

                if (LoadCampaign(campaignNode, ref campaign))
                {
                    // Hashtable.Add throws if two campaigns share a Name.
                    m_Campaigns.Add(campaignName, campaign);
                }
            }
        }

        private bool LoadCampaign(XmlNode campaign, ref SCampaign scampaign)
        {
            // Matches and Handicaps are appended together, so the same index gives a match and its
            // handicap. ValueToReach is replaced by each match that supplies both values, so the
            // last such match wins.
            foreach (XmlNode match in campaign)
            {
                ETeam[] matchProps = null;
                int[] valToReach = null;

                int handicap = 0;

                if (LoadMatch(match, out matchProps, out handicap))
                {
                    scampaign.Matches.Add(matchProps);
                    scampaign.Handicaps.Add(handicap);

                    if (LoadValueToReach(match, ref valToReach, 2))
                    {
                        scampaign.ValueToReach = valToReach;
                    }
                    else
                    {
                        Logger.Log("Error", "Unable to read valueToReach values at node: " + campaign.Name);
                    }
                }
                else
                {
                    Logger.Log("Error", "Unable to read matchProps values at node: " + campaign.Name);
                }
            }

            // With SCampaign(2) and a count of 2, ValueToReach has two entries on every path, so
            // success here rests on at least one match loading.
            return ((scampaign.Matches.Count > 0) && (scampaign.ValueToReach.Length > 0));
        }

        /// <summary>
        /// Reads Field, TeamA, TeamB and then Handicap, stopping at the first failure with null and
        /// 0 in the outputs. On success the array holds field, team A and team B in that order.
        /// </summary>
        private bool LoadMatch(XmlNode match, out ETeam[] matchProps, out int handicapValue)
        {
            ETeam field = ETeam.Count;
            ETeam team1 = ETeam.Count;
            ETeam team2 = ETeam.Count;

            int handicap = 0;

            if (!Constants.Game.ReadTeamValue(match, "Field", ref field))
            {
                matchProps = null;
                handicapValue = 0;
                return false;
            }
            if (!Constants.Game.ReadTeamValue(match, "TeamA", ref team1))
            {
                matchProps = null;
                handicapValue = 0;
                return false;
            }
            if (!Constants.Game.ReadTeamValue(match, "TeamB", ref team2))
            {
                matchProps = null;
                handicapValue = 0;
                return false;
            }
            if (!Constants.Game.ReadHandicapValue(match, "Handicap", ref handicap))
            {
                matchProps = null;
                handicapValue = 0;
                return false;
            }

            matchProps = new ETeam[]{field, team1, team2};
            handicapValue = handicap;

            return true;
        }

        /// <summary>
        /// Reads ValueToReach0 up to ValueToReach{count-1}; a count of 2 reads ValueToReach0 and
        /// ValueToReach1. The output is assigned only once every value has been read, so a failure
        /// leaves valueToReach as it was.
        /// </summary>
        public bool LoadValueToReach(XmlNode match, ref int[] valueToReach, int count)
        {
            int[] values = new int[count];

            for (int i = 0; i < count; i++)
            {
                string name = "ValueToReach" + i;

                if (!Constants.Game.ReadValToReachValue(match, name, ref values[i]))
                {
                    return false;
                }
            }

            valueToReach = values;

            return true;
        }   
    }
}
