/*
 * Abstract strategy behind AiManager: the manager forwards level setup, agent registration,
 * clearing, sleep, wake, update and drawing to it. SetManager, called from AiManager.SetDelegate,
 * stores the back reference in m_Manager that subclasses read.
 */
using Sports.Avatar;
using UnityEngine;
using JalbeVio;

namespace Sports.Ai
{
    public abstract class AiManagerDelegate
    {
        protected AiManager m_Manager;

        protected AiManagerDelegate()
        {
        }
        public abstract void ConfigureLevel(int possiblePriorityCount);
        public abstract void AddAgent<AvatarInterface>(AiAgent<AvatarInterface> agent, int priority) where AvatarInterface : IAvatar;
        public abstract void Clear();
        public void SetManager(AiManager manager)
        {
            m_Manager = manager;
        }
        public abstract void Sleep();
        public abstract void WakeUp();
        public abstract void Update();
        public abstract void OnDrawGizmos();
        public abstract void OnGUI();
    }
}
