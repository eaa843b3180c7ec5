/*
 * Plays one of two ambient sounds at random intervals of 3 to 6 seconds. It starts only after a
 * KickOff_PlacementDone event arrives and stays silent while the Game pause layer is paused.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;
using JalbeVio;
using JalbeVio.Pause;
using JalbeVio.Sound;
using Foosball.Avatar;

namespace Foosball.Field.FieldEvent
{
	public class UnibrowniesAmbientScript: IxteFen, IPausable
	{
		private SoundManager m_SoundManager;
		
		private bool m_IsPaused;
		private PauseManager m_PauseManager;
		private float m_Timer;
		private float m_Time;
		/// <summary>
		/// Stays true until GameStarted runs from the KickOff_PlacementDone notification, so no
		/// sound plays before kickoff.
		/// </summary>
		private bool m_NotStarted = true;
		
		private float m_MinAmb = 3.0f;
		private float m_MaxAmb = 6.0f;
		
		public UnibrowniesAmbientScript()
		{
		}
		
		private void GameStarted(object[] args)
		{
			m_NotStarted = false;
		}
		
		protected override void Start()
		{
			base.Start();
			Register(PauseManager.ELayer.Game);
			Singleton<SoundManager>.GetInstance(ref m_SoundManager);
			// The first interval is drawn here. Each later one is drawn when a sound plays, and
			// the timer restarts from zero.
			m_Time = Random.Range(m_MinAmb, m_MaxAmb);
			Singleton<NotifierManager>.Instance.RegisterDelegate(GameStarted, EEvent.KickOff_PlacementDone);
		}

		protected override void Update()
		{
			base.Update();
			if(m_IsPaused || m_NotStarted)
			{
				return;
			}
			m_Timer += Time.deltaTime;
			if(m_Timer >= m_Time)
			{
				m_Time = Random.Range(m_MinAmb, m_MaxAmb);
				m_Timer = 0.0f;
				string ambientSound = "AmbientSound_1";
				// Integer Random.Range excludes its upper bound, so this yields 0 or 1 and picks
				// each sound with equal chance.
				if(Random.Range(0, 2) > 0)
				{
					ambientSound = "AmbientSound_2";
				}
				m_SoundManager.Play(ambientSound, SoundConfig.EAudioGroup.AmbientFX, PauseManager.ELayer.Game);
			}
		}

		#region IPausable implementation
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			Unregister();
		}
		
		public object[] Pause(object layer)
		{
			m_IsPaused = true;
			return null;
		}
		
		public void Register(object layer)
		{
			m_PauseManager = Singleton<PauseManager>.Instance;
			m_PauseManager.RegisterObject(this, layer);
		}
		
		public void Resume(object[] param, object layer)
		{
			m_IsPaused = false;
		}
		
		public void Unregister()
		{
			m_PauseManager.UnregisterObject(this);
		}
		
		#endregion
	}
}
