/*
 * Maps each field team to the ball used on it, read from the Field elements of an XML file.
 * Unmapped fields fall back to the default ball with a logged error.
 */
using System.Collections.Generic;
using System.Xml;
using static MelvoNia.Constants.Game;
using JalbeVio;

namespace MelvoNia.Config
{
    public class ConfigFieldBallTable : ConfigFileBase
    {
        private Dictionary<ETeam, EBall> m_BallTable = new Dictionary<ETeam, EBall>();

        public ConfigFieldBallTable(string path)
            : base(path)
        { }

        public EBall GetBallFromField(ETeam field)
        {
            if (m_BallTable.ContainsKey(field))
                return m_BallTable[field];

            Logger.Log("Error", "GetBallFromField returns default ball as field is not represented: " + field);
            return EBall.Default;
        }

        protected override void LoadConfigProperties(XmlNode document)
        {
            XmlNodeList ballNodeList = document.SelectNodes("/FieldBallTable/Field");

            foreach (XmlNode ballNode in ballNodeList)
            {
                bool parse = true;

                ETeam field = ETeam.Count;
                EBall ball = EBall.Count;

                // The &= operator evaluates both reads even when the first fails. The pair is
                // stored only if both succeed, and Dictionary.Add throws on a repeated field.
                parse &= Constants.Game.ReadTeamValue(ballNode, "Name", ref field);
                parse &= Constants.Game.ReadBallValue(ballNode, "Ball", ref ball);

                if (parse)
                {
                    m_BallTable.Add(field, ball);
                }
            }
        }
    }
}
