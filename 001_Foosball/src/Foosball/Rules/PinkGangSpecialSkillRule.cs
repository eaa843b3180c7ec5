using Foosball.Avatar;
using Foosball.Avatar.Tools;
using Foosball.Observation;
using Foosball.Team;
using Sports.Observation;
using System;
using System.Collections.Generic;
using UnityEngine;
using JalbeVio;
using JalbeVio.Asset;

namespace Foosball.Rules
{
	public class PinkGangSpecialSkillRule : Ruler, IObjectObserver<AvatarActionEvent>
	{
		#region Private Classes Variables
		private const float c_StunnedTime = 3.0f;
		private const float c_TriggerTime = 2.0f;
		/// <summary>
		/// A squared distance of 0.04 means 0.2 units of movement since the last drop.
		/// </summary>
		private const float c_TriggerSqrDistance = 0.04f;
		private const float c_SpawnInterval = 0.04f;
		/// <summary>
		/// Readonly, so it is assigned only in the constructor from the loaded prefab.
		/// </summary>
		private readonly GameObject c_ParfumTrigger = null;

		private IAvatar m_Caller;
		private Vector3 m_LastPosition = Vector3.zero;
		private bool m_PerfumeTriggered = false;
		private float m_SpawnTime = 0.0f;

		private Dictionary<IAvatar, float> m_StunnedAvatars;
		private Dictionary<IAvatar, float> m_StunnedAvatarsUpdate;
		private List<IAvatar> m_ToUnstun;
		#endregion Private Classes Variables

		#region Public Methods
		public PinkGangSpecialSkillRule(DataTable dataTable) : base(dataTable)
		{
			foreach (IAvatar avatar in m_DataTable.Avatars)
			{
				avatar.AddAvatarActionObserver(this);
			}

			// A failed load is logged and construction continues.
			c_ParfumTrigger = (GameObject)Singleton<AssetManager>.Instance.LoadPrefab("Prefabs/Gameplay/Obstacle/PinkGangParfum");

			if(c_ParfumTrigger == null)
			{
				JalbeVio.Logger.Log("Error", "PinkGang Parfum Trigger not found.");
			}

			m_StunnedAvatars = new Dictionary<IAvatar, float>();
			m_StunnedAvatarsUpdate = new Dictionary<IAvatar, float>();
			m_ToUnstun = new List<IAvatar>();

			// EndSpecialSkill hears SpecialSkill notifications; ProceedControllerChange handles
			// only the Start.
			Singleton<NotifierManager>.Instance.RegisterDelegate(this.EndSpecialSkill, AvatarActionEvent.EValue.SpecialSkill);
		}
		#endregion Public Methods

		#region Private Classes Methods
		public override void UpdateRule()
		{
			// m_Caller and this flag are set together at Start and cleared together, so m_Caller
			// is set whenever the flag is true.
			if (m_PerfumeTriggered)
			{
				// Stop spawning if player has no more ball
				if (!m_Caller.HasTheBall())
				{
					m_PerfumeTriggered = false;
					m_Caller = null;
					return;
				}

				m_SpawnTime += Time.deltaTime;

				// Drops a trigger after 0.2 units of movement or 0.04 s. Example: at 0.016 s per
				// frame the third frame totals 0.048 s, so a still caller spawns every third
				// frame.
				if ((m_Caller.Position - m_LastPosition).sqrMagnitude >= c_TriggerSqrDistance || m_SpawnTime >= c_SpawnInterval)
				{
					GameObject trigger = UnityEngine.Object.Instantiate(c_ParfumTrigger) as GameObject;

					Renderer[] torendered = trigger.GetComponentsInChildren<Renderer>();

					foreach(Renderer renderer in torendered)
					{
						// Queue 3006 draws after Unity's default transparent queue of 3000.
						renderer.material.renderQueue = 3006;
					}

					Vector3 triggerPosition = m_Caller.Position;
					// Height is fixed at 0.8 whatever the caller's own y.
					triggerPosition.y = 0.8f;

					trigger.transform.position = triggerPosition;

					trigger.transform.parent = m_DataTable.Field.Transform;
					// Updated only when a trigger is dropped and never reset at Start. The first
					// check therefore measures from the origin or from the previous trail's last
					// drop.
					m_LastPosition = m_Caller.Position;
					// The component gets this rule, the owner and a 2 s timer.
					PinkGangParfum parfum = trigger.AddComponent<PinkGangParfum>();
					parfum.OwnerRule = this;
					parfum.Owner = m_Caller;

					parfum.Timer = c_TriggerTime;

					m_SpawnTime = 0.0f;
				}
			}
		}

		public override void ApplyRule()
		{
			foreach (IAvatar avatar in m_StunnedAvatars.Keys)
			{
				float timeLeft = m_StunnedAvatars[avatar] - Time.deltaTime;
				if (timeLeft <= 0.0f)
				{
					m_ToUnstun.Add(avatar);
				}
				else
				{
					m_StunnedAvatarsUpdate.Add(avatar, timeLeft);
				}
			}

			foreach (IAvatar avatar in m_ToUnstun)
			{
				m_StunnedAvatars.Remove(avatar);
				avatar.Reset();
			}

			foreach (IAvatar avatar in m_StunnedAvatarsUpdate.Keys)
			{
				m_StunnedAvatars[avatar] = m_StunnedAvatarsUpdate[avatar];
			}
			m_StunnedAvatarsUpdate.Clear();
			m_ToUnstun.Clear();
		}

		public void VanishAvatar(Avatar.Avatar avatar)
		{
			// Keyed by the Director; a repeated report while stunned does not restart the 3 s
			// timer.
			if (!m_StunnedAvatars.ContainsKey(avatar.Director))
			{
				avatar.Director.Stun();
				m_StunnedAvatars.Add(avatar.Director, c_StunnedTime);
			}
		}

		public void RemoveTrigger(GameObject trigger)
		{
			// Destroys at once, not at the end of the frame.
			UnityEngine.Object.DestroyImmediate(trigger);
		}

		/// <summary>
		/// Ignores null or empty arguments; only an End time as the first argument ends the
		/// trail.
		/// </summary>
		private void EndSpecialSkill(object[] args)
		{
			if (args == null || args.Length == 0)
			{
				return;
			}

			// The exact type check keeps the unboxing cast from throwing on other argument types.
			if (args[0].GetType() == typeof(AvatarActionEvent.ETime) && (AvatarActionEvent.ETime)args[0] == AvatarActionEvent.ETime.End)
			{
				m_PerfumeTriggered = false;
				m_Caller = null;
			}
		}

		#endregion  Private Classes Methods

		#region IObjectObserver methods

		public void NotifyObserverAdded(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
		{

		}

		public void NotifyObserverRemoved(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
		{

		}

		public void NotifyEventRegisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
		{
			observableObject.RegisterToEvent(this, ProceedControllerChange);
		}

		public void NotifyEventUnregisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
		{
			observableObject.UnregisterFromEvent(this, ProceedControllerChange);
		}

		private void ProceedControllerChange(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
		{

			switch (evt.m_Action)
			{
				case AvatarActionEvent.EValue.SpecialSkill:
					if (evt.m_AvatarCaller.SpecialSkillAvailable() == MelvoNia.Constants.Game.ETeam.PinkGang)
					{
						switch (evt.m_Time)
						{
							// Only Start is handled here; ending goes through EndSpecialSkill.
							case AvatarActionEvent.ETime.Start:
								m_Caller = evt.m_AvatarCaller;
								m_PerfumeTriggered = true;
								break;

						}
					}

					break;
			}
		}

		#endregion IObjectObserver methods
	}
}
