 /*
  * Keeps AI agents in one list per priority slot and runs sleep, wake, update, gizmo and GUI
  * passes over them, always from the highest slot index down to slot zero. ConfigureLevel must run
  * before agents are added. The passes read the owning manager's Enabled flag, which AiManager
  * sets only after calling Sleep or WakeUp.
  */
 using System.Collections.Generic;
using UnityEngine;
using JalbeVio;
using Sports.Avatar;

namespace Sports.Ai
{
    public class AiManagerDelegateTyped<AvatarInterface>:AiManagerDelegate where AvatarInterface : IAvatar
    {
        private List<AiAgent<AvatarInterface>>[] m_AiAgents;

        public AiManagerDelegateTyped() : base()
        {
            
        }

        public override void ConfigureLevel(int possiblePriorityCount)
        {
            // Replaces the whole array, so agents added under an earlier configuration are
            // dropped; for example, a count of 3 gives slots 0, 1 and 2.
            m_AiAgents = new List<AiAgent<AvatarInterface>>[possiblePriorityCount];
            for (int i = 0; i < possiblePriorityCount; i++)
            {
                m_AiAgents[i] = new List<AiAgent<AvatarInterface>>();
            }
        }
        public override void AddAgent<AvatarInterface2>(AiAgent<AvatarInterface2> agent, int priority) 
        {
            // With 3 slots, a priority of 3 or -1 is logged and refused, as is any add made before
            // ConfigureLevel.
            if (m_AiAgents == null || priority < 0 || priority >= m_AiAgents.Length)
            {
                Logger.LogRed("AiManager", "Error : AiAgent Level requested is over the maximum priority : aborting AiAgent Collect");
                return;
            }
            m_AiAgents[priority].Add(agent as AiAgent<AvatarInterface>);
        }

        public override void Clear()
        {
            for (int i = 0; i < m_AiAgents.Length; i++)
            {
                m_AiAgents[i].Clear();
            }
        }

        public override void Sleep()
        {
            // Enabled still holds the old value here, so agents are put to sleep only when the
            // manager goes from enabled to disabled.
            if (m_Manager.Enabled && m_AiAgents != null)
            {
                for (int i = m_AiAgents.Length - 1; i >= 0; i--)
                    foreach (AiAgent<AvatarInterface> agent in m_AiAgents[i])
                    {
                        agent.Sleep();
                    }

            }
        }

        public override void WakeUp()
        {
            // Mirror of Sleep: agents wake only on a change from disabled to enabled.
            if (!m_Manager.Enabled && m_AiAgents != null)
            {
                for (int i = m_AiAgents.Length - 1; i >= 0; i--)
                foreach (AiAgent<AvatarInterface> agent in m_AiAgents[i])
                {
                    agent.WakeUp();
                }

            }
        }

        public override void Update()
        {
            if (m_AiAgents != null)
            {
                // In the editor, agents keep updating even while the manager is disabled; each
                // agent's own Enable flag still filters it out.
                if (m_Manager.Enabled || Application.isEditor)
                {
                    // Higher slot indices update first, so within the same frame an agent at
                    // priority 2 acts before one at priority 0.
                    for (int i = m_AiAgents.Length - 1; i >= 0; i--)
                    {
                        foreach (AiAgent<AvatarInterface> agent in m_AiAgents[i])
                        {
                            if (agent.Enable)
                                agent.Update();
                        }
                    }
                }
            }
        }

        public override void OnDrawGizmos()
        {
            // Gizmo drawing only happens in play mode.
            if (!Application.isPlaying)
                return;
            if (m_AiAgents != null && (m_Manager.Enabled || Application.isEditor))
            {
                for (int i = m_AiAgents.Length - 1; i >= 0; i--)
                foreach (AiAgent<AvatarInterface> agent in m_AiAgents[i])
                {
                    agent.OnDrawGizmos();
                }

            }
        }

        public override void OnGUI()
        {
            if (m_AiAgents != null && (m_Manager.Enabled || Application.isEditor))
            {
                for (int i = m_AiAgents.Length - 1; i >= 0; i--)
                foreach (AiAgent<AvatarInterface> agent in m_AiAgents[i])
                {
                    agent.OnGUI();
                }

            }

        }
    }
}
