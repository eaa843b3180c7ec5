/*
 * Leaves a trail of perfume triggers behind an avatar while its PinkGang special skill runs, and
 * stuns avatars handed to VanishAvatar for a fixed time. A SpecialSkill Start from an avatar whose
 * SpecialSkillAvailable() returns PinkGang stores the caller and arms spawning. The notifier
 * delegate EndSpecialSkill disarms it again. While armed, UpdateRule clones the loaded prefab at
 * the caller's position and attaches a PinkGangParfum that points back to this rule. ApplyRule
 * counts stun timers down each frame and calls Reset when they expire.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Metegol.Avatar;
using Metegol.Avatar.Tools;
using Metegol.Observation;
using Sports.Observation;
using JalbeVio.Asset;

namespace Metegol.Rules
{
	using Game = MelvoNia.Constants.Game;
	public class PinkGangSpecialSkillRule : Ruler, IObjectObserver<AvatarActionEvent>
	{
		/// <summary>
		/// Seconds a vanished avatar stays stunned, counted down in ApplyRule.
		/// </summary>
		private const float c_StunnedTime	= 3.0f;
		/// <summary>
		/// Timer value handed to each spawned PinkGangParfum.
		/// </summary>
		private const float c_TriggerTime	= 2.0f;
		
		/// <summary>
		/// A new trigger spawns once the caller has moved at least 0.2 units since the last one
		/// (0.2 squared is 0.04), or once 0.04 seconds have passed, whichever comes first.
		/// </summary>
		private const float c_TriggerSqrDistance	= 0.04f;
		private const float c_SpawnInterval = 0.04f;
		
		/// <summary>
		/// Loaded once in the constructor and cloned for every trigger; a missing asset is only
		/// logged.
		/// </summary>
		private readonly GameObject c_ParfumTrigger;
		
		private IAvatar m_Caller;
		
		private bool m_PerfumeTriggered;
		private float m_SpawnTime;
		
		private Dictionary<IAvatar, float>	m_StunnedAvatars;
        private Dictionary<IAvatar, float>	m_StunnedAvatarsUpdate;
		private List<IAvatar>				m_ToUnstun;
		
		/// <summary>
		/// Position of the last spawn. It starts at the origin and is not reset when a skill
		/// starts.
		/// </summary>
		private Vector3 m_LastPosition = Vector3.zero;
		
		////////////////////////////////////
		
		/// <summary>
		/// Constructor.
		/// </summary>
		public PinkGangSpecialSkillRule(DataTable dataTable) : base(dataTable)
        {
			foreach( IAvatar avatar in m_DataTable.Avatars )
        	{
        		avatar.AddAvatarActionObserver(this);
			}
			
			c_ParfumTrigger = (GameObject)JalbeVio.Singleton<AssetManager>.Instance.LoadPrefab("Prefabs/Gameplay/Obstacle/PinkGangParfum");
			
			if( c_ParfumTrigger == null )
			{
				JalbeVio.Logger.Log("Error", "PinkGang Parfum Trigger not found.");
			}
			
						
			m_StunnedAvatars		= new Dictionary<IAvatar, float>();
            m_StunnedAvatarsUpdate	= new Dictionary<IAvatar, float>();
			m_ToUnstun				= new List<IAvatar>();
			
			// The end of the skill arrives through the notifier manager, keyed on the SpecialSkill
			// action value, rather than through the avatar observable.
			JalbeVio.Singleton<JalbeVio.NotifierManager>.Instance.RegisterDelegate( EndSpecialSkill, AvatarActionEvent.EValue.SpecialSkill );
        }

		////////////////////////////////////

        /// <summary>
		/// Update the rule before the game reacts.
		/// </summary>
        public override void UpdateRule()
		{
			if( m_PerfumeTriggered )
			{
				m_SpawnTime += Time.deltaTime;
				
				// Example: at 60 frames per second each frame adds about 0.0167. A still caller
				// therefore spawns every third frame, once 0.05 passes 0.04. A caller moving 0.2
				// units or more per frame spawns every frame.
				if( (m_Caller.Position - m_LastPosition).sqrMagnitude >= c_TriggerSqrDistance || 
					m_SpawnTime >= c_SpawnInterval )
				{
					GameObject go = UnityEngine.Object.Instantiate(c_ParfumTrigger) as GameObject;
					
					Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
					foreach( Renderer child in renderers )
					{
						// Every child renderer gets render queue 3006; in Unity, reading
						// Renderer.material gives that renderer its own material instance.
						child.material.renderQueue = 3006;
					}
					
					Vector3 position = m_Caller.Position;
					// The trigger takes the caller's horizontal position at a fixed height of 0.8.
					position.y = 0.8f;
					
					go.transform.position = position;
					// The parent is set after the world position, and Unity keeps that world
					// position while reparenting.
					go.transform.parent = m_DataTable.Field.Transform;
					
					m_LastPosition = m_Caller.Position;
					
					PinkGangParfum parfum = go.AddComponent<PinkGangParfum>();
					parfum.OwnerRule = this;
					parfum.Owner = m_Caller;
					parfum.Timer = c_TriggerTime;
					
					// Resetting the timer here, with m_LastPosition updated above, makes both
					// spawn conditions measure from this spawn.
					m_SpawnTime = 0.0f;
				}
			}
		}
		
		/// <summary>
		/// Apply the rule to the game.
		/// </summary>
        public override void ApplyRule()
        {
			// Check stun effect timer
            foreach( IAvatar avatar in m_StunnedAvatars.Keys )
            {
				// Same count-down as the dribble rule: expired entries are released after the
				// scan, and survivors are written back from the scratch table.
				float stunTimer = m_StunnedAvatars[avatar] - Time.deltaTime;
				
                if( stunTimer <= 0 )
				{
                    m_ToUnstun.Add( avatar );
				}
				else
				{
					m_StunnedAvatarsUpdate.Add( avatar, stunTimer );
				}
            }

			// Unstun those avatar whose timer reached the zero
            foreach( IAvatar unstun in m_ToUnstun )
            {
                m_StunnedAvatars.Remove( unstun );
				unstun.Reset();
            }
			
			// Update stunned avatars timer
            foreach( IAvatar avatar in m_StunnedAvatarsUpdate.Keys )
            {
				m_StunnedAvatars[avatar] = m_StunnedAvatarsUpdate[avatar];
			}
			
			m_StunnedAvatarsUpdate.Clear();
			m_ToUnstun.Clear();
        }
        
        /// <summary>
        /// Stuns the avatar's Director for c_StunnedTime seconds. One already in the table keeps
        /// its remaining time and is not stunned again.
        /// </summary>
        public void VanishAvatar(Avatar.Avatar avatar)
		{	
			if( !m_StunnedAvatars.ContainsKey(avatar.Director) )
			{
				avatar.Director.Stun();
				m_StunnedAvatars.Add( avatar.Director, c_StunnedTime );
			}
		}
		
		/// <summary>
		/// DestroyImmediate removes the trigger at once instead of at the end of the frame.
		/// </summary>
		public void RemoveTrigger(GameObject trigger)
		{
			UnityEngine.Object.DestroyImmediate(trigger);
		}

		private void EndSpecialSkill( params object[] args)
		{
			// Notifications without arguments are ignored.
			if( args == null || args.Length == 0 )
			{
				return;
			}
			
			// Only a first argument that is an ETime equal to End stops spawning. It clears the
			// caller whichever avatar the notification came from.
			if( args[0].GetType() == typeof(AvatarActionEvent.ETime) && (AvatarActionEvent.ETime)args[0] == AvatarActionEvent.ETime.End )
			{
				m_PerfumeTriggered = false;
				m_Caller = null;	
			}
		}
		
		#region Avatar's Actions Observing
		public void NotifyObserverAdded(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
		{
		}
		
		public void NotifyObserverRemoved(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
		{
		}
		
		public void NotifyEventRegisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
		{
			observableObject.RegisterToEvent(this, this.ProceedControllerChange);			
		}
		
		public void NotifyEventUnregisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
		{
			observableObject.UnregisterFromEvent(this, this.ProceedControllerChange);				
		}
		
		
		// IObserver's MessageLayout's
		private void ProceedControllerChange(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
		{
			// Only Start is handled here; the end of the skill is taken from EndSpecialSkill.
			switch(evt.m_Action) 
			{
			case AvatarActionEvent.EValue.SpecialSkill:
				if( evt.m_AvatarCaller.SpecialSkillAvailable() == Game.ETeam.PinkGang )
				{
					if( evt.m_Time == AvatarActionEvent.ETime.Start )
					{
						m_Caller = evt.m_AvatarCaller;
						m_PerfumeTriggered = true;
					}
				}
				
				break;	
			}			
		}
		#endregion
	}
}
