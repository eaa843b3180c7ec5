/*
 * Loads two kinds of cutscene data from XML into arrays that are searched by name. Dialogs are
 * made of timed speaker sentences, and cutscene series are made of steps that name a dialog, a
 * camera sequence and a player sequence. Both classes treat every attribute they read as required,
 * and both log and return a default struct for an unknown name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using JalbeVio;
using MelvoNia.Cinema;
using System.Globalization;


namespace MelvoNia.Config
{
    /// <summary>
    /// Cutscene configuration files
    /// </summary>
    public class ConfigCutsceneDialog : ConfigFileBase
    {
        /// <summary>
        /// Null until LoadConfigProperties runs, so ConfigureCutscene needs loading to have
        /// happened first.
        /// </summary>
        CutsceneLoader.SCutsceneDialog[] m_Cutscenes = null; 

        public ConfigCutsceneDialog(string path)
            : base(path)
        { }

        /// <summary>
        /// Linear search; when names repeat, the first entry in file order is returned.
        /// </summary>
        public CutsceneLoader.SCutsceneDialog ConfigureCutscene(string cutsceneName)
        {
            for (int i = 0; i < m_Cutscenes.Length; ++i)
            {
                if (m_Cutscenes[i].Name == cutsceneName)
                {
                    return m_Cutscenes[i];
                }
            }

            Logger.Log("Error", "Cutscene not found: " + cutsceneName);
            return new CutsceneLoader.SCutsceneDialog();
        }

        protected override void LoadConfigProperties(XmlNode document)
        {
            List<CutsceneLoader.SCutsceneDialog> cutsceneList = new List<CutsceneLoader.SCutsceneDialog>();

            XmlNodeList cutsceneNodes = document.SelectNodes("/CutsceneDialogs/Dialog");

            foreach (XmlNode cutscene in cutsceneNodes)
            {
                CutsceneLoader.SCutsceneDialog data = new CutsceneLoader.SCutsceneDialog();

                data.Name = ReadCutsceneValue(cutscene, "Name");

                List<CutsceneLoader.SCutsceneSentence> sentenceList = new List<CutsceneLoader.SCutsceneSentence>();

                // Every child node is read as a sentence, so a Dialog may contain only elements
                // carrying all six attributes; a comment or text node has no attributes and the
                // read throws.
                foreach (XmlNode sentence in cutscene.ChildNodes)
                {
                    CutsceneLoader.SCutsceneSentence sentenceData = new CutsceneLoader.SCutsceneSentence();

                    sentenceData.SpeakerName = ReadCutsceneValue(sentence, "SpkName");
                    sentenceData.SpeakerSprite = ReadCutsceneValue(sentence, "SpkSprite");
                    sentenceData.SpeakerPosition = ReadCutsceneValue(sentence, "SpkPos");
                    sentenceData.BubbleSprite = ReadCutsceneValue(sentence, "BuID");
                    
                    // Commas are accepted as decimal separators, so 2,5 reads as 2.5.
                    sentenceData.Duration = float.Parse(ReadCutsceneValue(sentence, "Duration").Replace(',', '.'), CultureInfo.InvariantCulture);
                    sentenceData.Text = ReadCutsceneValue(sentence, "Text");

                    sentenceList.Add(sentenceData);
                }

                data.Sentences = sentenceList.ToArray();

                cutsceneList.Add(data);
            }

            m_Cutscenes = cutsceneList.ToArray();
        }

        private string ReadCutsceneValue(XmlNode node, string attribute)
        {
            // A missing attribute gives no node to read, so the access throws instead of returning
            // null.
            return (node.Attributes[attribute].Value);
        }
    }

    /// <summary>
    /// Cutscene sequence configuration
    /// </summary>
    public class ConfigCutsceneSequence : ConfigFileBase
    {
        /// <summary>
        /// Null until loading, like the dialog array.
        /// </summary>
        CutsceneLoader.SCutsceneSerie[] m_Cutscenes = null;

        public ConfigCutsceneSequence(string path)
            : base(path)
        { }

        /// <summary>
        /// Same first-match search and logged fallback as ConfigureCutscene, over the series array.
        /// </summary>
        public CutsceneLoader.SCutsceneSerie ConfigureCutsceneSequence(string cutsceneName)
        {
            for (int i = 0; i < m_Cutscenes.Length; ++i)
            {
                if (m_Cutscenes[i].Name == cutsceneName)
                {
                    return m_Cutscenes[i];
                }
            }

            Logger.Log("Error", "Cutscene not found: " + cutsceneName);
            return new CutsceneLoader.SCutsceneSerie();
        }

        protected override void LoadConfigProperties(XmlNode document)
        {
            List<CutsceneLoader.SCutsceneSerie> cutsceneList = new List<CutsceneLoader.SCutsceneSerie>();

            XmlNodeList cutsceneNodes = document.SelectNodes("/CutsceneSequences/Cutscene");

            foreach (XmlNode cutscene in cutsceneNodes)
            {
                CutsceneLoader.SCutsceneSerie serie = new CutsceneLoader.SCutsceneSerie();

                serie.Name = ReadCutsceneValue(cutscene, "Name");

                List<CutsceneLoader.SCutsceneSequence> sequencesList = new List<CutsceneLoader.SCutsceneSequence>();

                // As with dialogs, each child node is read as one step, so only elements with
                // Dialog, CameraSeq and PlayerSeq attributes may appear.
                foreach (XmlNode sequenceNode in cutscene.ChildNodes)
                {
                    CutsceneLoader.SCutsceneSequence sequence = new CutsceneLoader.SCutsceneSequence();

                    sequence.Dialog = ReadCutsceneValue(sequenceNode, "Dialog");
                    sequence.Camera = ReadCutsceneValue(sequenceNode, "CameraSeq");
                    // Only the sequence names come from the file; the sequence objects are left
                    // null here.
                    sequence.CameraSequence = null;
                    sequence.Player = ReadCutsceneValue(sequenceNode, "PlayerSeq");
                    sequence.PlayerSequence = null;

                    sequencesList.Add(sequence);
                }

                serie.Sequences = sequencesList.ToArray();

                cutsceneList.Add(serie);
            }

            m_Cutscenes = cutsceneList.ToArray();
        }

        private string ReadCutsceneValue(XmlNode node, string attribute)
        {
            return (node.Attributes[attribute].Value);
        }
    }
}
