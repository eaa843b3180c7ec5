/*
 * Runs a poison-flower attack on the field. After a random wait, StartEvent picks a random subset
 * of the flowers found under the field's PoisonFlowers object and calls Splurt on each.
 * Separately, each AvatarPoisoned notification reaches AvatarHitByPoisonCloud, which stuns that
 * avatar once and records it with a zero timer. UpdateEvent advances each timer by frame time and
 * calls Reset on avatars whose timer reaches the configured disabled duration. Initialize must run
 * first, since it fills the flower array, reads the config and registers the notification handler.
 */
using Foosball.Avatar;
using Foosball.Field.FieldEvent;
using MelvoNia.Constants;
using System.Collections.Generic;
using UnityEngine;
using JalbeVio;

namespace Foosball.Field
{
    using Game = MelvoNia.Constants.Game;
    public class PinkGangEvent : FieldEventBase
    {
        #region Enums

        private enum EState
        {
            None,
            WaitTillMove,
            MoveAlong,

            Count
        }
        #endregion


        #region Members

        #region Private

        /// <summary>
        /// Defaults used only when the FieldEvents config file is missing; otherwise Initialize
        /// overwrites them.
        /// </summary>
        private float m_MinPopTime = 30.0f;
        private float m_MaxPopTime = 50.0f;

        private int m_MinFlowerSplurtAtATime = 1;
        private int m_MaxFlowerSplurtAtATime = 3;

        /// <summary>
        /// Each pair holds a stunned avatar (A) and the seconds it has been stunned (B);
        /// AvatarHitByPoisonCloud keeps each avatar in the list at most once.
        /// </summary>
        private List<Pair<IAvatar, float>> m_DisabledAvatars = new List<Pair<IAvatar, float>>();
        /// <summary>
        /// Scratch list, so expired entries are removed after the scan instead of while iterating
        /// m_DisabledAvatars.
        /// </summary>
        private List<Pair<IAvatar, float>> m_ToRemove = new List<Pair<IAvatar, float>>();
        private float m_AvatarDisabledDuration;

        private PoisonFlowerScript[] m_PoisonFlowers;

        #endregion


        #endregion


        #region Methods

        public PinkGangEvent()
        {
            return;
        }

        public override void Initialize(DataTable dataTable, Field field)
        {
            base.Initialize(dataTable, field);

            ConfigFile file = m_ConfigManager.GetConfigFile(Game.EConfigFile.FieldEvents) as ConfigFile;
            if(file != null)
            {
                m_MinPopTime = file.GetPropertyAsFloat("MinTimeIntervalPG");
                m_MaxPopTime = file.GetPropertyAsFloat("MaxTimeIntervalPG");
                m_AvatarDisabledDuration = file.GetPropertyAsFloat("AvatarDisabledDurationPG");

                m_MinFlowerSplurtAtATime = file.GetPropertyAsInt("MinFlowerSplurtAtATime");
                m_MaxFlowerSplurtAtATime = file.GetPropertyAsInt("MaxFlowerSplurtAtATime");
            }

            GameObject poisonFlowersContainer = null;
            poisonFlowersContainer = Finder.FindGameObject(m_Field.transform, "PoisonFlowers", false);
            if(poisonFlowersContainer.IsValid("PoisonFlowers"))
                m_PoisonFlowers = poisonFlowersContainer.GetComponentsInChildren<PoisonFlowerScript>();

            Singleton<NotifierManager>.Instance.RegisterDelegate(new NotifierManager.EventReceiver(AvatarHitByPoisonCloud), MelvoNia.Constants.Event.EEvent.AvatarPoisoned);
            return;
        }

        public override void StartEvent()
        {
            // Integer Random.Range excludes its upper bound, so the team is 0, 1 or 2; the
            // overload never reads it.
            StartEvent(Random.Range(0, 3));
            return;
        }

        public override void StartEvent(int team)
        {
            // The upper bound is exclusive here too: with the defaults 1 and 3, the count is 1 or
            // 2.
            int amount = Random.Range(m_MinFlowerSplurtAtATime, m_MaxFlowerSplurtAtATime);

            List<int> m_NotUsedFlowers = new List<int>();

            int i = 0;

            for(; i < m_PoisonFlowers.Length; ++i)
                m_NotUsedFlowers.Add(i);

            // Drawing from the shrinking index list gives distinct flowers; for example, 5 flowers
            // and an amount of 2 splurt two different ones.
            for(i = 0; i < amount; ++i)
            {
                int index = Random.Range(0, m_NotUsedFlowers.Count);
                m_PoisonFlowers[m_NotUsedFlowers[index]].Splurt();
                m_NotUsedFlowers.RemoveAt(index);
            }

            return;
        }

        public override void UpdateEvent()
        {
            if(m_DisabledAvatars.Count > 0)
            {
                for(int i = 0; i < m_DisabledAvatars.Count; ++i)
                {
                    m_DisabledAvatars[i].B += Time.deltaTime;
                    if(m_DisabledAvatars[i].B >= m_AvatarDisabledDuration)
                        m_ToRemove.Add(m_DisabledAvatars[i]);
                }

                while(m_ToRemove.Count > 0)
                {
                    m_ToRemove[0].A.Reset();
                    m_DisabledAvatars.Remove(m_ToRemove[0]);
                    m_ToRemove.RemoveAt(0);
                }
            }

            return;
        }

        public override float GetTimeToWait()
        {
            return Random.Range(m_MinPopTime, m_MaxPopTime);
        }

        private void AvatarHitByPoisonCloud(params object[] args)
        {
            // This is an exact type check, so a subclass of AvatarDirector or a wrong argument
            // count is ignored.
            if(args == null || args.Length != 1 || args[0].GetType() != typeof(AvatarDirector))
                return;

            IAvatar avatar = (IAvatar)args[0];
            bool isDisabled = false;

            // Poisoning an avatar that is already stunned neither stuns it again nor restarts its
            // timer.
            for(int i = 0; i < m_DisabledAvatars.Count && !isDisabled; ++i)
            {
                if(m_DisabledAvatars[i].A == avatar)
                    isDisabled = true;
            }

            if(!isDisabled)
            {
                avatar.Stun();
                m_DisabledAvatars.Add(new Pair<IAvatar, float>(avatar, 0.0f));
            }

            return;
        }

        #endregion
    }
}
