/*
 * Base for game rules run each frame: Update calls UpdateRule while the ruler is enabled, and
 * ApplyRule only when it is also not inhibited. Initialize registers the ruler with the pause
 * manager on the Game and Cutscenes layers, and Shutdown unregisters it. Pause disables the ruler
 * and returns its previous enabled flag, which Resume restores.
 */
using UnityEngine;
using Sports;
using Sports.Game;
using System.Collections.Generic;
using JalbeVio.Pause;
using JalbeVio;

namespace Sports
{
	/*
	 * ARuler describes methods
	 */
	public abstract class ARuler : TalreVia, IPausable
	{
		bool m_IsInhibited = false;
		
		protected bool m_IsEnabled = true;
		
		Sports.Game.GameState m_GameMaster;
		
		protected ARuler ()
		{
			
		}
		
		public abstract void UpdateRule();
		public abstract void ApplyRule();
		
		#region TalreVia
		public override void Initialize ()
		{
			base.Initialize ();
			
			Register(PauseManager.ELayer.Game);
			Register(PauseManager.ELayer.Cutscenes);
		}
		
		public override void Shutdown ()
		{
			Unregister();
			base.Shutdown ();
		}
		
		public override void Update ()
		{
			base.Update ();
			
			if(m_IsEnabled)
			{
				UpdateRule();
				
				if(m_IsInhibited == false)
				{
					ApplyRule();
				}
			}
		}
		#endregion

		public bool Enabled 
		{
			get { return m_IsEnabled; }
			set { m_IsEnabled = value; }
		}
		
		public bool Inhibited
		{
			get { return m_IsInhibited; }
			set { m_IsInhibited = value; }
		}
		
		public virtual GameState GameMaster
		{
			get { return m_GameMaster; }
			set { m_GameMaster = value; }
		}
		
		#region IPausable Members
		public void Register (object layer)
		{
			Singleton<PauseManager>.Instance.RegisterObject(this, layer);
		}
		
		public void Unregister ()
		{
			Singleton<PauseManager>.Instance.UnregisterObject(this);
		}
		
		public virtual object[] Pause(object layer)
		{
			// The saved state holds only the enabled flag, which Resume reads back from index 0.
			List<object> args = new List<object>();
			
			args.Add(m_IsEnabled);
			
			m_IsEnabled = false;
			
			return args.ToArray();
		}

		public virtual void Resume(object[] param, object layer)
		{
			// A null saved state leaves the flag as Pause left it, so the ruler stays disabled.
			if (param == null)
			{
				return;
			}
			
			m_IsEnabled = (bool)param[0];
		}
		#endregion
	}
}
