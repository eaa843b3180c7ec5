/*
 * State for an avatar that has just been picked. On entry it turns off foot locking, sends an idle
 * neighbour from the other team into State_Drop, may make the other side's captain laugh, and
 * plays one of three Selected animations. Update plays the laugh sound once and, when the avatar
 * is idle and not in transition, starts its walk behind the captain, only once.
 */
using UnityEngine;

using JalbeVio;
using JalbeVio.FSM;
using JalbeVio.Sound;
using JalbeVio.Pause;

using PanYQueso.Avatar;
using PanYQueso.Game;
using MelvoNia.Constants;

namespace PanYQueso
{
    class State_Choose : FSMState
    {
        private Avatar.Avatar m_Avatar;
        private InGame m_InGame;

        bool m_IsMoving;

        bool m_Laughing;

        Avatar.Avatar m_WorkingCaptain;

        public State_Choose(Avatar.Avatar avatar, InGame inGame)
            : base()
        {
            m_Avatar = avatar;
            m_InGame = inGame;
        }

        public override void Enter()
        {
            Logger.Log("PanYQueso", m_Avatar.Team + " " + m_Avatar.AvatarId + " Enter State_Choose");

            base.Enter();
            m_Avatar.EnableFootLocker(false);

            // The left neighbour is checked first, and the right one only when there is no left
            // neighbour.
            Avatar.Avatar leavingFoot = m_InGame.GetAvatarJustLeftTo(m_Avatar);
            if (leavingFoot != null)
            {
                if (leavingFoot.Team != m_Avatar.Team)
                {
                    if (leavingFoot.animator.GetCurrentAnimatorStateInfo(0).IsTag("Idle"))
                    {
                        //leaving
                        leavingFoot.SetState(new State_Drop(leavingFoot, m_InGame));
                    }
                }
            }
            else
            {
                leavingFoot = m_InGame.GetAvatarJustRightTo(m_Avatar);
                if (leavingFoot != null &&
                    leavingFoot.Team != m_Avatar.Team)
                {
                    if (leavingFoot.animator.GetCurrentAnimatorStateInfo(0).IsTag("Idle"))
                    {
                        //leaving
                        leavingFoot.SetState(new State_Drop(leavingFoot, m_InGame));
                    }
                }
            }

            // With sides 0 and 1, 1 − CurrentSide picks the captain of the other side.
            m_WorkingCaptain = m_InGame.Captains[1 - m_InGame.CurrentSide];

            //random laughing
            int takeMePercent = DebugComponent_PanYQueso.TakeMePercent;
            // Example: a TakeMePercent of 30 lets draws 0 to 29 through, a 30% chance.
            int rand = Random.Range(0, 100);
            if (rand < takeMePercent)
                m_WorkingCaptain.SetAnimatorState(Avatar.Avatar.EAnimatorState.BigLaugh);		

            // Adding 0 to 2 to Selected1 gives 19, 20 or 21.
            rand = Random.Range(0, 3);
            m_Avatar.SetAnimatorState(Avatar.Avatar.EAnimatorState.Selected1 + rand);

        }

        public override void Update()
        {
            base.Update();

            if (m_WorkingCaptain.animator.GetCurrentAnimatorStateInfo(0).IsTag("BigLaugh") && !m_Laughing)
			{
				m_Laughing = true;
                SoundManager.Instance.Play("Common_PYQBigLaugh", SoundConfig.EAudioGroup.AmbientFX, PauseManager.ELayer.Game);			
			}
			
			
            bool IsInIdle = m_Avatar.animator.GetCurrentAnimatorStateInfo(0).IsTag("Idle");

            // m_IsMoving makes this start the walk only once. GoBehindCaptain without a captain
            // ends in team placement.
            if (IsInIdle && m_Avatar.CanTransit() && !m_IsMoving)
            {
                m_WorkingCaptain.SetAnimatorState(Avatar.Avatar.EAnimatorState.Idle);
                m_Avatar.GoBehindCaptain(m_InGame.Datatable.Waypoints, m_InGame);
                m_IsMoving = true;
            }          
        }

        public override void Exit()
        {
            Logger.Log("PanYQueso", m_Avatar.Team + " " + m_Avatar.AvatarId + " Exit State_Choose");

            base.Exit();            
        }
    }
}
