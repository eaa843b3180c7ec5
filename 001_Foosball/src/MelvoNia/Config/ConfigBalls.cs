/*
 * Loads per-ball friction and speed values from an XML file and serves them by EBall.
 * LoadBallsStats keeps one entry per recognized ball type, and GetStats starts from the Default
 * ball and replaces the parsed fields with those of the requested ball.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using static MelvoNia.Constants.Game;
using JalbeVio;

namespace MelvoNia.Config
{
    public class ConfigBalls : ConfigFileBase
    {
        public struct SBallDatas
        {
            public float Weight;
            public float Friction;

            public float MinShootSpeed;
            public float MaxShootSpeed;

            public float MinPassSpeed;
            public float MaxPassSpeed;
        }

        private Dictionary<EBall, SBallDatas> m_ReferenceValues = new Dictionary<EBall, SBallDatas>();

        public ConfigBalls(string path)
            : base(path)
        { }

        /// <summary>
        /// The file must define a Default ball, or the Dictionary indexer throws. For a listed ball
        /// the five parsed fields come from that ball, and for an unlisted one the Default values
        /// are returned unchanged.
        /// </summary>
        public SBallDatas GetStats(EBall ball)
        {
            SBallDatas returnVal = m_ReferenceValues[EBall.Default];

            if (m_ReferenceValues.ContainsKey(ball))
            {
                Modulate(ref returnVal, m_ReferenceValues[ball]);
            }

            return returnVal;
        }

        protected override void LoadConfigProperties(XmlNode document)
        {
            LoadBallsStats(document);
        }

        private void LoadBallsStats(XmlNode document)
        {
            XmlNode ballsNode = document.SelectSingleNode("/Balls");
            XmlNodeList ballNodeList = ballsNode.ChildNodes;

            foreach (XmlNode ballNode in ballNodeList)
            {
                string parse = ballNode.Name;

                // Only Ball elements whose Name is a defined EBall member are parsed; the element
                // name is checked first, so Attributes is read only on Ball elements.
                if (parse == "Ball" && Enum.IsDefined(typeof(EBall), ballNode.Attributes["Name"].Value))
                {
                    ParseBall((EBall)Enum.Parse(typeof(EBall), ballNode.Attributes["Name"].Value), ballNode);
                }
            }
        }

        private void ParseBall(EBall ballType,  XmlNode ballNode )
        {
            // The first row for a ball type wins, and later rows for the same type are ignored.
            if (m_ReferenceValues.ContainsKey(ballType))
                return;

            SBallDatas ballStats = new SBallDatas();

            // All five attributes are required, and commas are accepted as decimal separators.
            ballStats.Friction = float.Parse(ballNode.Attributes["Friction"].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
            ballStats.MinPassSpeed = float.Parse(ballNode.Attributes["MinPassSpeed"].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
            ballStats.MaxPassSpeed = float.Parse(ballNode.Attributes["MaxPassSpeed"].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
            ballStats.MinShootSpeed = float.Parse(ballNode.Attributes["MinShootSpeed"].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
            ballStats.MaxShootSpeed = float.Parse(ballNode.Attributes["MaxShootSpeed"].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);

            m_ReferenceValues.Add(ballType, ballStats);
        }

        /// <summary>
        /// Copies each of the five fields read from XML and leaves Weight as it was in datasOut.
        /// </summary>
        private void Modulate(ref SBallDatas datasOut, SBallDatas modulation)
        {
            datasOut.Friction = modulation.Friction;

            datasOut.MinPassSpeed = modulation.MinPassSpeed;
            datasOut.MaxPassSpeed = modulation.MaxPassSpeed;

            datasOut.MinShootSpeed = modulation.MinShootSpeed;
            datasOut.MaxShootSpeed = modulation.MaxShootSpeed;
        }
    }
}
