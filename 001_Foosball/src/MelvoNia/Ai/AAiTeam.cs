/*
 * Groups per-avatar AI agents under one team-level agent. That agent's own avatar is the default
 * value of the type, and the team is held in a separate field. Sleeping or waking the team passes
 * the call down to every agent added through AddAgent.
 */
using System.Collections.Generic;
using Sports;
using Sports.Ai;
using Sports.Avatar;
using Sports.Team;

namespace MelvoNia.Ai {
    public abstract class AAiTeam<AvatarInterface, TeamInterface, AiInterface> : AiAgent<AvatarInterface> where AvatarInterface : IAvatar where TeamInterface : ITeam<AvatarInterface> where AiInterface : AiAgent<AvatarInterface> {
        protected List<AiInterface> m_AvatarsAi;
        protected TeamInterface m_Team = default(TeamInterface);

        public AAiTeam(TeamInterface team, ADataTable dataTable) : base(default(AvatarInterface), dataTable) {
            m_Team = team;
            m_AvatarsAi = new List<AiInterface>();
        }

        /// <summary>
        /// Sleep and WakeUp check the team's own m_Enabled flag. Sleep runs only while the flag is
        /// set and WakeUp only while it is clear, so neither the base call nor the cascade to child
        /// agents runs when the state is already the requested one.
        /// </summary>
        public override void Sleep() {
            if(m_Enabled) {
                base.Sleep();
                foreach(AiInterface iAiAgent in m_AvatarsAi) {
                    iAiAgent.Sleep();
                }
            }
        }

        public override void WakeUp() {
            if(!m_Enabled) {
                base.WakeUp();
                foreach(AiInterface iAiAgent in m_AvatarsAi) {
                    iAiAgent.WakeUp();
                }
            }
        }

        /// <summary>
        /// Agents are appended with no duplicate check, so an agent added twice is slept and woken
        /// twice.
        /// </summary>
        public virtual void AddAgent(AiInterface aiAgent) {
            m_AvatarsAi.Add(aiAgent);
        }

        public TeamInterface Team { get { return m_Team; } }
        public List<AiInterface> AvatarsAi { get { return m_AvatarsAi; } }
    }
}
