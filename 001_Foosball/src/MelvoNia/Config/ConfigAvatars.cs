/*
 * Builds per-team, per-avatar player statistics from an XML file in three layers, which
 * LoadConfigProperties reads in order. A single ReferenceStats row gives absolute values. Each
 * BaseStats row, keyed by its Name, scales those values by multiplication and shifts four of them
 * by addition. Each avatar row under a team element then starts from the base row named by its
 * PlayerType and applies its own factors. GetStats and GetReferenceStats only read the resulting
 * tables, falling back to default entries when a name is absent.
 */
using System;
using System.Collections;
using System.Linq;
using System.Xml;
using static MelvoNia.Constants.Game;
using UnityEngine;
using JalbeVio;


namespace MelvoNia.Config
{
    public class ConfigAvatars : ConfigFileBase
    {
        /// <summary>
        /// Divisor that turns the Cleanliness, Defense, Attack and MoveEasiness points read from
        /// XML into fractions; for example a Defense of 6 becomes 0.6.
        /// </summary>
        private const float c_MaxPoints = 10.0f;

        /// <summary>
        /// Base stats keyed by the BaseStats row Name, which avatar rows reference through their
        /// PlayerType attribute; the values are boxed SAvatarDatas.
        /// </summary>
        private Hashtable m_StatsList = new Hashtable();
        /// <summary>
        /// Two-level table from a team element name to a Hashtable that maps avatar Name to boxed
        /// SAvatarDatas; a team's inner table is created when its first avatar row is read.
        /// </summary>
        private Hashtable m_AvatarStats = new Hashtable();
        /// <summary>
        /// Absolute reference values from ReferenceStats; each BaseStats row starts as a copy of
        /// them, and GetReferenceStats returns them when a player type is unknown.
        /// </summary>
        private SAvatarDatas m_Reference = new SAvatarDatas();

        /// <summary>
        /// Value type, so each assignment or unboxing from a Hashtable yields an independent copy,
        /// and changing a copy leaves the stored entry as it was.
        /// </summary>
        public struct SAvatarDatas
        {
            public EAvatar Avatar;

            public string AvatarName;
            public string Prefab;
            public string BodyMaterial;
            public string PropsMaterial;

            // Standard life values
            public float Tenacity;
            public float Individualism;

            // Offensive values
            public float Skill;
            public float GoalSkill;
            public float Strength;
            public float Acceleration;

            // Other values
            public EPlayerType PlayerType;

            // Speed gauge and sprint
            public float SprintMaxTime;
            public float SprintCooldownTime;
            public float SprintSpeedBonus;
            public float BallHolderSpeedMalus;

            // Passes and shoots
            public float Accuracy;
            public float ShootStrength;
            public float PassStrength;
            public float HeadShootStrength;
            public float UseOfRightFootPercent;

            // Cleanliness = Offensive+/defensive-
            public float Cleanliness;
            public float Defense;
            public float Attack;
            public float MoveEasiness;
        };

        public ConfigAvatars(string path)
            : base(path)
        {}


        /// <summary>
        /// Looks up the team table by the enum name of team, falling back to the DefaultTeam group,
        /// then the avatar entry by the enum name of avatar, falling back to that group's Default
        /// row. The fallbacks only work if the file defines a DefaultTeam element and every group
        /// that is used has a Default avatar; otherwise a null table or a null entry reaches
        /// ContainsKey or the unboxing and a NullReferenceException follows.
        /// </summary>
        public SAvatarDatas GetStats(ETeam team, EAvatar avatar)
        {
            SAvatarDatas returnValue;
            Hashtable teamStats;
            string teamName = team.ToString();

            string avatarName = avatar.ToString();

            // Get the team configuration table
            if (m_AvatarStats.ContainsKey(teamName))
            {
                teamStats = (Hashtable)m_AvatarStats[teamName];
            }
            else
            {
                teamStats = (Hashtable)m_AvatarStats["DefaultTeam"];
            }

            // Get the avatar
            if (teamStats.ContainsKey(avatarName))
            {
                // Unboxing copies the struct, so callers can change the returned value without
                // touching the table.
                returnValue = (SAvatarDatas)teamStats[avatarName];
            }
            else
            {
                returnValue = (SAvatarDatas)teamStats["Default"];
            }

            return returnValue;
        }

        /// <summary>
        /// Returns true with the BaseStats row whose Name equals playerType; otherwise returns
        /// false with the raw reference values, so datas is assigned on both paths.
        /// </summary>
        public bool GetReferenceStats(string playerType, out SAvatarDatas datas)
        {
            if (m_StatsList.ContainsKey(playerType))
            {
                datas = (SAvatarDatas)m_StatsList[playerType];
                return true;
            }
            else
            {
                datas = m_Reference;
                return false;
            }
        }

        /// <summary>
        /// The order matters: base rows are built from m_Reference, and avatar rows read
        /// m_StatsList.
        /// </summary>
        protected override void LoadConfigProperties(XmlNode document)
        {
            LoadReferenceStatsProperties(document);
            LoadBaseStatsProperties(document);
            LoadAvatarsStats(document);
        }

        /// <summary>
        /// Load the reference stats, choosen arbitrarly and used as reference for 
        /// modifying the base and custom stats of an avatar.
        /// </summary>
        private void LoadReferenceStatsProperties(XmlNode document)
        {
            // SelectSingleNode takes the first matching Property; the node and every attribute
            // read below are required, since a missing one makes the access throw before any
            // parsing.
            XmlNode referenceStatsNode = document.SelectSingleNode("/Avatars/ReferenceStats/Property");

            m_Reference = new SAvatarDatas();

            // Commas are turned into dots and parsed with the invariant culture, so both 1,5 and
            // 1.5 read as 1.5 whatever the machine locale.
            m_Reference.Tenacity        = float.Parse(referenceStatsNode.Attributes["Tenacity"].Value.Replace(',', '.'),        System.Globalization.CultureInfo.InvariantCulture);
            m_Reference.Individualism   = float.Parse(referenceStatsNode.Attributes["Individualism"].Value.Replace(',', '.'),   System.Globalization.CultureInfo.InvariantCulture);

            m_Reference.Skill           = float.Parse(referenceStatsNode.Attributes["Skill"].Value.Replace(',', '.'),           System.Globalization.CultureInfo.InvariantCulture);
            m_Reference.GoalSkill       = float.Parse(referenceStatsNode.Attributes["GoalSkill"].Value.Replace(',', '.'),       System.Globalization.CultureInfo.InvariantCulture);
            m_Reference.Strength        = float.Parse(referenceStatsNode.Attributes["Strength"].Value.Replace(',', '.'),        System.Globalization.CultureInfo.InvariantCulture);
            m_Reference.Acceleration    = float.Parse(referenceStatsNode.Attributes["Acceleration"].Value.Replace(',', '.'),    System.Globalization.CultureInfo.InvariantCulture);

            m_Reference.SprintMaxTime           = float.Parse(referenceStatsNode.Attributes["SprintMaxTime"].Value.Replace(',', '.'),           System.Globalization.CultureInfo.InvariantCulture);
            m_Reference.SprintCooldownTime      = float.Parse(referenceStatsNode.Attributes["SprintCooldownTime"].Value.Replace(',', '.'),      System.Globalization.CultureInfo.InvariantCulture);
            m_Reference.SprintSpeedBonus        = float.Parse(referenceStatsNode.Attributes["SprintSpeedBonus"].Value.Replace(',', '.'),        System.Globalization.CultureInfo.InvariantCulture);
            m_Reference.BallHolderSpeedMalus    = float.Parse(referenceStatsNode.Attributes["BallHolderSpeedMalus"].Value.Replace(',', '.'),    System.Globalization.CultureInfo.InvariantCulture);

            m_Reference.Accuracy                = float.Parse(referenceStatsNode.Attributes["Accuracy"].Value.Replace(',', '.'),                System.Globalization.CultureInfo.InvariantCulture);
            m_Reference.ShootStrength           = float.Parse(referenceStatsNode.Attributes["ShootStrength"].Value.Replace(',', '.'),           System.Globalization.CultureInfo.InvariantCulture);
            m_Reference.PassStrength            = float.Parse(referenceStatsNode.Attributes["PassStrength"].Value.Replace(',', '.'),            System.Globalization.CultureInfo.InvariantCulture);
            m_Reference.HeadShootStrength       = float.Parse(referenceStatsNode.Attributes["HeadShootStrength"].Value.Replace(',', '.'),       System.Globalization.CultureInfo.InvariantCulture);
            m_Reference.UseOfRightFootPercent   = float.Parse(referenceStatsNode.Attributes["UseOfRightFoot"].Value.Replace(',', '.'),          System.Globalization.CultureInfo.InvariantCulture);

            // Scale these values to be between 0 and 1
            m_Reference.Cleanliness     = float.Parse(referenceStatsNode.Attributes["Cleanliness"].Value.Replace(',', '.'),
                                            System.Globalization.CultureInfo.InvariantCulture) / c_MaxPoints;

            m_Reference.Defense         = float.Parse(referenceStatsNode.Attributes["Defense"].Value.Replace(',', '.'),
                                            System.Globalization.CultureInfo.InvariantCulture) / c_MaxPoints;

            m_Reference.Attack          = float.Parse(referenceStatsNode.Attributes["Attack"].Value.Replace(',', '.'),
                                            System.Globalization.CultureInfo.InvariantCulture) / c_MaxPoints;

            m_Reference.MoveEasiness    = float.Parse(referenceStatsNode.Attributes["MoveEasiness"].Value.Replace(',', '.'),
                                            System.Globalization.CultureInfo.InvariantCulture) / c_MaxPoints;
        }

        /// <summary>
        /// Each BaseStats Property becomes one entry of m_StatsList keyed by its Name. Most stats
        /// are multiplied by the row's factor, which defaults to 1 when absent, while Cleanliness,
        /// Defense, Attack and MoveEasiness get an offset in points that defaults to 0 and is
        /// divided by c_MaxPoints. Example: a reference Skill of 2 with Skill="1.5" gives 3, and a
        /// reference Defense of 0.6 with Defense="-2" gives 0.4.
        /// </summary>
        private void LoadBaseStatsProperties(XmlNode document)
        {
            XmlNodeList rangeNodeList = document.SelectNodes("/Avatars/BaseStats/Property");

            foreach(XmlNode rangeNode in rangeNodeList)
            {
                // Struct copy, so m_Reference keeps its values for the following rows.
                SAvatarDatas sdata = m_Reference;

                sdata.Tenacity *= ReadFloatValue(rangeNode, "Tenacity");
                sdata.Individualism *= ReadFloatValue(rangeNode, "Individualism");

                sdata.Skill *= ReadFloatValue(rangeNode, "Skill");
                sdata.GoalSkill *= ReadFloatValue(rangeNode, "GoalSkill");
                sdata.Strength *= ReadFloatValue(rangeNode, "Strength");
                sdata.Acceleration *= ReadFloatValue(rangeNode, "Acceleration");

                sdata.SprintMaxTime *= ReadFloatValue(rangeNode, "SprintMaxTime");
                sdata.SprintCooldownTime *= ReadFloatValue(rangeNode, "SprintCooldownTime");
                sdata.SprintSpeedBonus *= ReadFloatValue(rangeNode, "SprintSpeedBonus");
                sdata.BallHolderSpeedMalus *= ReadFloatValue(rangeNode, "BallHolderSpeedMalus");

                sdata.Accuracy *= ReadFloatValue(rangeNode, "Accuracy");
                sdata.ShootStrength *= ReadFloatValue(rangeNode, "ShootStrength");
                sdata.PassStrength *= ReadFloatValue(rangeNode, "PassStrength");
                sdata.HeadShootStrength *= ReadFloatValue(rangeNode, "HeadShootStrength");
                sdata.UseOfRightFootPercent *= ReadFloatValue(rangeNode, "UseOfRightFoot");

                sdata.Cleanliness += ReadFloatValue(rangeNode, "Cleanliness", 0.0f) / c_MaxPoints;
                sdata.Defense += ReadFloatValue(rangeNode, "Defense", 0.0f) / c_MaxPoints;
                sdata.Attack += ReadFloatValue(rangeNode, "Attack", 0.0f) / c_MaxPoints;
                sdata.MoveEasiness += ReadFloatValue(rangeNode, "MoveEasiness", 0.0f) / c_MaxPoints;

                // Name is required, and Hashtable.Add throws if two rows share a Name.
                m_StatsList.Add(rangeNode.Attributes["Name"].Value, sdata);
            }
        }

        /// <summary>
        /// Treats every child of the Avatars root other than ReferenceStats and BaseStats as a team
        /// group named by its element name, and fills m_AvatarStats[group][avatar Name]. Each
        /// avatar starts from the base row of its PlayerType, takes part of the group's Default
        /// row, then applies its own factors and offsets in the same way as the base rows.
        /// </summary>
        private void LoadAvatarsStats(XmlNode document)
        {
            Hashtable avatarsConfiguration = null;
            XmlNode teamsNode = document.SelectSingleNode("/Avatars");
            XmlNodeList teamsTypesNodeList = teamsNode.ChildNodes;

            foreach (XmlNode teamsTypeNode in teamsTypesNodeList)
            {
                if (teamsTypeNode.Name != "ReferenceStats" && teamsTypeNode.Name != "BaseStats")
                {
                    XmlNodeList avatarTypesNodeList = teamsTypeNode.ChildNodes;

                    // The first pass handles only the Default row and the second pass all other
                    // rows, so Default is already stored when the other rows multiply by it,
                    // wherever it appears in the file.
                    for (int pass = 0; pass < 2; ++pass) //this is done so the "Default nodes are always parsed first"
                    {
                        foreach (XmlNode avatarsTypeNode in avatarTypesNodeList)
                        {
                            // Skips comments, whitespace and other non-element children, which
                            // carry no attributes.
                            if (avatarsTypeNode.NodeType != XmlNodeType.Element)
                                continue;

                            string avatarName = avatarsTypeNode.Attributes["Name"].Value;

                            if (pass == 0 && avatarName != "Default")
                                continue;
                            else if (pass != 0 && avatarName == "Default")
                                continue;

                            // All five attributes are required; a missing one makes the access
                            // throw.
                            string playerTypeName = avatarsTypeNode.Attributes["PlayerType"].Value;
                            string avatarType = avatarsTypeNode.Attributes["AvatarName"].Value;
                            string prefab = avatarsTypeNode.Attributes["Prefab"].Value;
                            string bodyMat = avatarsTypeNode.Attributes["BodyMaterial"].Value;
                            string propMat = avatarsTypeNode.Attributes["PropsMaterial"].Value;

                            // If does not already exists, add a new avatar to the type.
                            if (m_AvatarStats[teamsTypeNode.Name] == null)
                            {
                                m_AvatarStats[teamsTypeNode.Name] = new System.Collections.Hashtable();
                            }

                            avatarsConfiguration = (Hashtable)m_AvatarStats[teamsTypeNode.Name];


                            // PlayerType must name a BaseStats row, because a missing key yields
                            // null and the unboxing throws. The unboxing copies, so the shared
                            // base row is not changed.
                            SAvatarDatas sdata = (SAvatarDatas)m_StatsList[playerTypeName];

                            // Only Tenacity, Individualism, Skill, GoalSkill and Strength are
                            // multiplied by the group's Default values, and those already include
                            // Default's own base row and factors. Example: a base Skill of 3, a
                            // Default Skill of 6 and a row Skill of 1 give 3 × 6 × 1 = 18. The
                            // other stats come only from the base row and this row.
                            if (pass != 0 && avatarsConfiguration.ContainsKey("Default"))
                            {
                                SAvatarDatas defaultData = (SAvatarDatas)avatarsConfiguration["Default"];

                                sdata.Tenacity *= defaultData.Tenacity;
                                sdata.Individualism *= defaultData.Individualism;

                                sdata.Skill *= defaultData.Skill;
                                sdata.GoalSkill *= defaultData.GoalSkill;
                                sdata.Strength *= defaultData.Strength;
                            }

                            // Initialize static values
                            sdata.PlayerType = (EPlayerType)Enum.Parse(typeof(EPlayerType), playerTypeName);
                            // Name must be a member name of EAvatar, Default included, or
                            // Enum.Parse throws; PlayerType must likewise be a member name of
                            // EPlayerType.
                            sdata.Avatar = (EAvatar)Enum.Parse(typeof(EAvatar), avatarName);
                            sdata.AvatarName = avatarType;
                            sdata.Prefab = prefab;
                            sdata.BodyMaterial = bodyMat;
                            sdata.PropsMaterial = propMat;

                            // User defined values
                            sdata.Tenacity *= ReadFloatValue(avatarsTypeNode, "Tenacity");
                            sdata.Individualism *= ReadFloatValue(avatarsTypeNode, "Individualism");

                            sdata.Skill *= ReadFloatValue(avatarsTypeNode, "Skill");
                            sdata.GoalSkill *= ReadFloatValue(avatarsTypeNode, "GoalSkill");
                            sdata.Strength *= ReadFloatValue(avatarsTypeNode, "Strength");
                            sdata.Acceleration *= ReadFloatValue(avatarsTypeNode, "Acceleration");

                            sdata.SprintMaxTime *= ReadFloatValue(avatarsTypeNode, "SprintMaxTime");
                            sdata.SprintCooldownTime *= ReadFloatValue(avatarsTypeNode, "SprintCooldownTime");
                            sdata.SprintSpeedBonus *= ReadFloatValue(avatarsTypeNode, "SprintSpeedBonus");
                            sdata.BallHolderSpeedMalus *= ReadFloatValue(avatarsTypeNode, "BallHolderSpeedMalus");

                            sdata.Accuracy *= ReadFloatValue(avatarsTypeNode, "Accuracy");
                            sdata.ShootStrength *= ReadFloatValue(avatarsTypeNode, "ShootStrength");
                            sdata.PassStrength *= ReadFloatValue(avatarsTypeNode, "PassStrength");
                            sdata.HeadShootStrength *= ReadFloatValue(avatarsTypeNode, "HeadShootStrength");
                            sdata.UseOfRightFootPercent *= ReadFloatValue(avatarsTypeNode, "UseOfRightFoot");

                            sdata.Cleanliness += ReadFloatValue(avatarsTypeNode, "Cleanliness", 0.0f) / c_MaxPoints;
                            sdata.Defense += ReadFloatValue(avatarsTypeNode, "Defense", 0.0f) / c_MaxPoints;
                            sdata.Attack += ReadFloatValue(avatarsTypeNode, "Attack", 0.0f) / c_MaxPoints;
                            sdata.MoveEasiness += ReadFloatValue(avatarsTypeNode, "MoveEasiness", 0.0f) / c_MaxPoints;

                            // Hashtable.Add throws if a group holds two rows with the same Name.
                            avatarsConfiguration.Add(avatarName, sdata);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read a float value from an xml node attribute,
        /// default value is 1.0f.
        /// </summary>
        /// <param name="node">XML document node </param>
        /// <param name="attribute">Attribute name</param>
        /// <returns>Attribute value as float</returns>
        private float ReadFloatValue(XmlNode node, string attribute)
        {
            // A factor of 1 leaves the multiplied stat unchanged when the attribute is omitted.
            return ReadFloatValue(node, attribute, 1.0f);
        }

        /// <summary>
        /// Read a float value from an xml node attribute,
        /// specify to default value.
        /// </summary>
        /// <param name="node">XML document node </param>
        /// <param name="attribute">Attribute name</param>
        /// <returns>Attribute value as float</returns>
        private float ReadFloatValue(XmlNode node, string attribute, float defaultValue)
        {
            // Returns defaultValue only when the attribute is absent; a value that is present but
            // not numeric makes float.Parse throw.
            if (node.Attributes[attribute] != null)
            {
                return (float.Parse(node.Attributes[attribute].Value.Replace(',', '.'),
                                    System.Globalization.CultureInfo.InvariantCulture));
            }
            else
            {
                return defaultValue;
            }
        }


    }
}
