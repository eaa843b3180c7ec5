using System.Collections;

using UnityEngine;

using JalbeVio;

using MelvoNia.Config;
using MelvoNia.Constants.Event;
using static MelvoNia.Constants.Game;

namespace MelvoNia.Cinema
{
	/// <summary>
	/// Component of the cutscene loader prefab that the game factory puts on the field in story
	/// mode. On EEvent.Cutscene it plays the serie of sequences named after the field and the
	/// cutscene ("StrippedOpening"): each sequence shows the sentences of its dialog, each for its
	/// duration. Then it sends the event it was handed and stops listening.
	/// </summary>
	public class CutsceneLoader : IxteFen
	{
		#region Data
		/// <summary>
		/// One line of a dialog: who says it, where, in which bubble, and for how many seconds.
		/// </summary>
		public struct SCutsceneSentence
		{
			public string	SpeakerName;
			public string	SpeakerSprite;
			public string	SpeakerPosition;
			public string	BubbleSprite;
			public float	Duration;
			public string	Text;
		}

		public struct SCutsceneDialog
		{
			public string				Name;
			public SCutsceneSentence[]	Sentences;
		}

		/// <summary>
		/// A dialog played with a camera sequence and a player sequence. The config gives their
		/// names; the sequence objects are filled once loaded.
		/// </summary>
		public struct SCutsceneSequence
		{
			public string		Dialog;
			public string		Camera;
			public GameObject	CameraSequence;
			public string		Player;
			public GameObject	PlayerSequence;
		}

		public struct SCutsceneSerie
		{
			public string				Name;
			public SCutsceneSequence[]	Sequences;
		}
		#endregion

		#region Fields
		private ETeam				m_FieldEnum		= ETeam.DefaultTeam;
		private Sports.ADataTable	m_DataTable		= null;
		private NotifierManager		m_NotifierManager	= null;
		#endregion

		#region Properties
		/// <summary>
		/// The field the cutscene is played on; it names the serie.
		/// </summary>
		public ETeam FieldEnum
		{
			get { return m_FieldEnum; }
			set { m_FieldEnum = value; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Starts listening to EEvent.Cutscene for the match of this data table.
		/// </summary>
		public void RegisterEvents(Sports.ADataTable dataTable)
		{
			m_DataTable = dataTable;
			Singleton<NotifierManager>.GetInstance(ref m_NotifierManager);
			m_NotifierManager.RegisterDelegate(OnCutscene, EEvent.Cutscene);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (m_NotifierManager != null)
			{
				m_NotifierManager.UnregisterDelegate(OnCutscene, EEvent.Cutscene);
			}
		}

		/// <summary>
		/// Arguments: the ECutscene to play, a flag (true from every sender) and the event to send
		/// once the cutscene is over.
		/// </summary>
		private void OnCutscene(params object[] args)
		{
			ECutscene cutscene = (ECutscene)args[0];
			object endEvent = (args.Length > 2) ? args[2] : null;

			m_NotifierManager.UnregisterDelegate(OnCutscene, EEvent.Cutscene);
			StartCoroutine(PlaySerie(m_FieldEnum.ToString() + cutscene.ToString(), endEvent));
		}

		private IEnumerator PlaySerie(string serieName, object endEvent)
		{
			ConfigManager configManager = Singleton<ConfigManager>.Instance;
			ConfigCutsceneSequence sequences = configManager.GetConfigFile(EConfigFile.Sequence) as ConfigCutsceneSequence;
			ConfigCutsceneDialog dialogs = configManager.GetConfigFile(EConfigFile.Dialog) as ConfigCutsceneDialog;

			// A missing serie is logged by the config and comes back empty: nothing is played.
			SCutsceneSerie serie = (sequences != null) ? sequences.ConfigureCutsceneSequence(serieName) : new SCutsceneSerie();
			if (serie.Sequences != null && dialogs != null)
			{
				foreach (SCutsceneSequence sequence in serie.Sequences)
				{
					SCutsceneDialog dialog = dialogs.ConfigureCutscene(sequence.Dialog);
					if (dialog.Sentences == null)
					{
						continue;
					}

					foreach (SCutsceneSentence sentence in dialog.Sentences)
					{
						Logger.Log("Cutscene", sentence.SpeakerName + ": " + Localization.GetLocalizedText(sentence.Text));
						yield return new WaitForSeconds(sentence.Duration);
					}
				}
			}

			if (endEvent != null)
			{
				m_NotifierManager.SendEvent(endEvent);
			}
		}
		#endregion
	}
}
