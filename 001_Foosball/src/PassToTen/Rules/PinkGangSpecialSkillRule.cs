/*
 * Runs the Pink Gang special skill, which leaves a trail of perfume objects behind the caller and
 * stuns avatars passed to VanishAvatar. A Pink Gang special skill Start event stores the caller
 * and turns spawning on. UpdateRule then places a copy of the loaded prefab on each frame where
 * the caller has moved far enough or enough time has passed, and attaches a PinkGangParfum
 * component to it. A SpecialSkill End notification arriving through NotifierManager turns spawning
 * off. ApplyRule counts stuns down each frame and resets each avatar whose time has run out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sports;
using JalbeVio;
using Sports.Observation;
using MelvoNia.Constants;
using PassToTen.Avatar;
using JalbeVio.Asset;
using PassToTen.Observation;
using JalbeVio.Sound;

namespace PassToTen.Rules
{
    using Game = MelvoNia.Constants.Game;
    /// <summary>
    /// Description of PinkGangSpecialSkillRule.
    /// </summary>
    public class PinkGangSpecialSkillRule : Ruler, Sports.Observation.IObjectObserver<AvatarActionEvent>
    {
        /// <summary>
        /// Seconds an avatar stays stunned after VanishAvatar, counted down in ApplyRule.
        /// </summary>
        private const float c_StunnedTime = 3f;
        /// <summary>
        /// Value handed to each spawned PinkGangParfum as its Timer.
        /// </summary>
        private const float c_TriggerTime = 2f;
        /// <summary>
        /// 0.04 is 0.2 squared, so the caller must move at least 0.2 units from the last spray spot
        /// to trigger a spawn by distance.
        /// </summary>
        private const float c_TriggerSqrDistance = 0.04f;
        /// <summary>
        /// Seconds between sprays while the caller stays within those 0.2 units; compared against
        /// accumulated frame time, not distance.
        /// </summary>
        private const float c_SpawnInterval = 0.04f;
        /// <summary>
        /// Prefab loaded once in the constructor and copied for every spray.
        /// </summary>
        private readonly GameObject c_ParfumTrigger;

        /// <summary>
        /// Set on a Pink Gang skill Start and cleared on its End; UpdateRule reads it only while
        /// m_PerfumeTriggered is true.
        /// </summary>
        private IAvatar m_Caller;
        private bool m_PerfumeTriggered;
        /// <summary>
        /// Position of the last spray. It starts at the origin, so the first active frame sprays at
        /// once unless the caller is within 0.2 units of it.
        /// </summary>
        private Vector3 m_LastPosition = Vector3.zero;
        private float m_SpawnTime;
        private Dictionary<IAvatar, float> m_StunnedAvatars;
        private Dictionary<IAvatar, float> m_StunnedAvatarsUpdate;
        private List<IAvatar> m_ToUnstun;


        #region Core
        /// <summary>
        /// Next time rule is applied, pink gang SpecialSkill effect starts.
        /// </summary>
        public PinkGangSpecialSkillRule(DataTable dataTable)
            : base(dataTable)
        {
            foreach (Avatar.IAvatar avatar in m_DataTable.Avatars)
            {
                avatar.AddAvatarActionObserver(this);
            }

            // The path is built from a folder prefix and the prefab name; a missing asset is only
            // logged.
            c_ParfumTrigger = (GameObject)Singleton<AssetManager>.Instance.LoadPrefab("Prefabs/Gameplay/Obstacle/" + "PinkGangParfum");
            if (c_ParfumTrigger == null)
            {
                JalbeVio.Logger.Log("Error", "PinkGang Parfum Trigger not found.");
            }

            m_StunnedAvatars = new Dictionary<IAvatar, float>();
            m_StunnedAvatarsUpdate = new Dictionary<IAvatar, float>();
            m_ToUnstun = new List<IAvatar>();

             // The End of the skill arrives through NotifierManager, while the Start arrives
             // through the avatar observers.
             Singleton<NotifierManager>.Instance.RegisterDelegate(EndSpecialSkill, AvatarActionEvent.EValue.SpecialSkill);
      
        }
        #endregion

        #region ARule Members

        public override void UpdateRule()
        {
            if (m_PerfumeTriggered)
            {

                // Example: at 60 frames per second the timer passes 0.04 on the third frame (3 ×
                // 0.0167 ≈ 0.05). A caller standing still therefore gets a spray about every third
                // frame, while a moving caller also gets one on any frame where it is 0.2 units or
                // more from the last spray.
                m_SpawnTime += Time.deltaTime;

                // Ensures that previous spray has not been done on the same spot
                if ((m_Caller.Position - m_LastPosition).sqrMagnitude >= c_TriggerSqrDistance
                    || m_SpawnTime >= c_SpawnInterval)
                {

                    GameObject trigger = UnityEngine.Object.Instantiate(c_ParfumTrigger) as GameObject;

                    Renderer[] renderers = trigger.GetComponentsInChildren<Renderer>();

                    foreach (Renderer renderer in renderers)
                    {
                        renderer.material.renderQueue = 3006;// For subtractive shader, ensures to be rendered before avatars
                    }

                    Vector3 correctedPos = m_Caller.Position;
                   
					// Hack to be sure that the effect is always at the same height
					correctedPos.y = 0.8f;
                    
					trigger.transform.position = correctedPos;
                    trigger.transform.parent = m_DataTable.Field.Transform;

                    // The caller's real position, not the height-corrected one, is stored, so the
                    // next distance test compares like with like.
                    m_LastPosition = m_Caller.Position;

                    // The component receives this rule as OwnerRule, the caller as Owner and the 2
                    // second timer.
                    Avatar.Tools.PinkGangParfum parfum = trigger.AddComponent<Avatar.Tools.PinkGangParfum>();
                    parfum.OwnerRule = this;
                    parfum.Owner = m_Caller;
                    parfum.Timer = c_TriggerTime;

                    // Resetting here makes the interval count from the latest spray, whichever
                    // condition caused it.
                    m_SpawnTime = 0;

                }

            }


        }

        public override void ApplyRule()
        {

            foreach (IAvatar avatar in m_StunnedAvatars.Keys)
            {
                // Example: a 3 second stun at 60 frames per second lasts about 180 calls before
                // Reset is called on the avatar.
                float duration = m_StunnedAvatars[avatar] - Time.deltaTime;
                if (duration <= 0f)
                    m_ToUnstun.Add(avatar);
                else
                    m_StunnedAvatarsUpdate.Add(avatar, duration);
            }

            // Done outside a loop for the foreach not to be modified during its execution
            foreach (IAvatar avatar in m_ToUnstun)
            {
                m_StunnedAvatars.Remove(avatar);
                avatar.Reset();
            }
            foreach (IAvatar avatar in m_StunnedAvatarsUpdate.Keys)
            {
                m_StunnedAvatars[avatar] = m_StunnedAvatarsUpdate[avatar];
            }

            // Clearing both buffers keeps the next call from adding a duplicate key, which
            // Dictionary.Add rejects with an exception.
            m_StunnedAvatarsUpdate.Clear();
            m_ToUnstun.Clear();


        }


        /// <summary>
        /// The key is the avatar's Director, so both Stun and the later Reset act on the Director.
        /// A Director that is already stunned keeps its current time and is not stunned again.
        /// </summary>
        public void VanishAvatar(Avatar.Avatar avatar)
        {
            // Become invisible and unabled to do any action for a given amount of time

            if (!m_StunnedAvatars.ContainsKey(avatar.Director))
            {
                avatar.Director.Stun();
                m_StunnedAvatars.Add(avatar.Director, c_StunnedTime);
            }
        }

        public void RemoveTrigger(UnityEngine.GameObject trigger)
        {
            // DestroyImmediate removes the object during this call rather than at the end of the
            // frame, as Destroy would.
            UnityEngine.Object.DestroyImmediate(trigger);

        }


        // Trigger EndSpecialSkill
        private void EndSpecialSkill( object[] args )
        {

            // Only an ETime.End first argument stops spraying; an empty argument list and any
            // other time are ignored. The stored caller is not compared with anything in args.
            if ( args==null || args.Length==0 ) return ;

            if ( args[0].GetType() == typeof( AvatarActionEvent.ETime )
                && (AvatarActionEvent.ETime)args[0] == AvatarActionEvent.ETime.End ) 
            {
                m_PerfumeTriggered  = false;
                m_Caller            = null;
            }

        }
    #endregion
        
        // Inherited from IObjectObserver<AvatarActionEvent>
        
        #region IObjectObserver implementation

        public void NotifyObserverAdded (IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
        {
            
        }
        
        public void NotifyObserverRemoved (IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
        {
            
        }
        
        public void NotifyEventRegisterNeeded (AObservableObject<AvatarActionEvent> observableObject)
        {
            observableObject.RegisterToEvent(this, ProceedControllerChange);
        }
        
        public void NotifyEventUnregisterNeeded (AObservableObject<AvatarActionEvent> observableObject)
        {
            observableObject.UnregisterFromEvent(this, ProceedControllerChange);
        }
        
        #endregion
        
        private void ProceedControllerChange(AObservableObject<AvatarActionEvent> owner,AvatarActionEvent evt)
        {
            
            switch(evt.m_Action)
            {
                case AvatarActionEvent.EValue.SpecialSkill:  

                // Only Pink Gang Start events switch spraying on; the End is handled by
                // EndSpecialSkill instead.
                if( evt.m_AvatarCaller.SpecialSkillAvailable() == Game.ETeam.PinkGang)
                    {
                        if (evt.m_Time == AvatarActionEvent.ETime.Start)
                        {
                            m_Caller = evt.m_AvatarCaller;
                            m_PerfumeTriggered = true;
                        }
                    }

                break;
            }
        }
    }
}
