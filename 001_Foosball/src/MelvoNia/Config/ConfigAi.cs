/*
 * Reads the attributes of an XML config's root Ai element into a table of names and float values,
 * and answers lookups from that table with a fallback. LoadConfigProperties builds a new table
 * each time, so values from an earlier load do not survive a reload.
 */
using System.Collections.Generic;
using System.Xml;
using JalbeVio;

namespace MelvoNia.Config {
    public class ConfigAi : ConfigFileBase {
        private Dictionary<string, float> m_ReferenceValues = new Dictionary<string, float>();

        public ConfigAi(string path) : base(path) {
        }

        /// <summary>
        /// A missing key is logged and answered with 1. For example, asking for an absent
        /// TeamSideChangeMinDif yields 1, not any default the caller holds.
        /// </summary>
        public float TryGetvalue(string entry) {
            if (m_ReferenceValues.ContainsKey(entry)) {
                return m_ReferenceValues[entry];
            }
            Logger.LogRed("Error", "Missing value in ConfigAi : " + entry);
            return 1f;
        }

        #region XML Configuration Scripts

        protected override void LoadConfigProperties(XmlNode document) {
            LoadProperties(document);
        }

        private void LoadProperties(XmlNode document) {
            // An absolute path matches only a root element named Ai.
            XmlNode node = document.SelectSingleNode("/Ai");
            m_ReferenceValues = new Dictionary<string, float>();
            foreach(XmlAttribute attribute in node.Attributes) {
                ReadValue(m_ReferenceValues, attribute);
            }
        }

        /// <summary>
        /// Values are parsed with the invariant culture and allow thousands separators, so
        /// "1,250.5" becomes 1250.5 whatever the device locale is. Attributes that fail to parse
        /// are skipped without a log. If a name is already present, the parsed value multiplies the
        /// stored one instead of replacing it: a stored 2 and an attribute of 1.5 leave 3.
        /// </summary>
        private void ReadValue(Dictionary<string, float> values, XmlAttribute attribute) {
            float floatValue = 0;
            if (values.ContainsKey(attribute.Name)) {
                if (float.TryParse(attribute.Value, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out floatValue)) {
                    values[attribute.Name] *= floatValue;
                }
            }
            else if (float.TryParse(attribute.Value, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out floatValue)) {
                values.Add(attribute.Name, floatValue);
            }
        }

        #endregion XML Configuration Scripts
    }
}
