/*
 * AI variant with no reaction delay and a full return to its home spot in defence. It heads
 * straight for the best position when attacking. It shoots when the ball's TeamTouch count is 2
 * and otherwise passes two times in three. It aims at one of the three shoot-zone centres farthest
 * from their nearest opponent.
 */
using Jokgu.Team;
using UnityEngine;
using JalbeVio;

namespace Jokgu.Ai
{
    public class DebugAI : AiAvatar
    {
        protected const float c_MinTime = 0.0f;
        protected const float c_MaxTime = 0.0f;

        protected override void Start()
        {
            base.Start();
        }

        public override UnityEngine.Vector3 ComputeBestPos()
        {
            // When attacking, it uses the controller's best position if its y is below 1, and the
            // ball's target otherwise.
            if (m_CurrentState == EState.Pass || m_CurrentState == EState.Shoot)
            {
                {
                    //We are replacing for the attack
                    Vector3 pos = m_AvatarController.GetBestPos();
                    if (pos.y < 1)
                    {
                        return pos;
                    }

                    return m_AvatarController.Ball.Target;
                }
            }
            else if (m_CurrentState == EState.ReplaceDef)
            {
                Vector3 def = m_InitialPos;
                if (m_CPUPlayer)
                {   
                    // This sum equals m_InitialCPUPos, so a CPU player returns straight to its
                    // home spot. EasyAI and HardAI scale the same difference by 0.25 and 0.9.
                    def = m_AvatarController.Position + (m_InitialCPUPos - m_AvatarController.Position);
                }
                return def;
            }
            else if (m_CurrentState == EState.ReplaceOff)
            {
                Vector3 off = m_InitialPos;
                // Only a human-controlled avatar with CPU assistance is steered: to the middle
                // spot before the team touches the ball, and to the net spot afterwards.
                if (!m_CPUPlayer && m_CPUAssisted)
                {
                    if (m_AvatarController.Ball.TeamTouch < 1)
                    {
                        off = m_MiddleShootPos;
                    }
                    else
                    {
                        off = m_NetShootPos;
                    }
                }
                return off;
            }
            return m_InitialPos;
        }

        public override void DetermineAction()
        {
            if (m_DataTable.Ball.TeamTouch == 2)
            {
                SetState(EState.Shoot);
            }
            else if(Random.Range(0,3) > 0)
            {
                SetState(EState.Pass);
            }
            else 
            {
                SetState(EState.Shoot);
            }
        }

        /// <summary>
        /// The base result is discarded. Three scans find the largest distance, then the largest
        /// strictly below each previous pick, and one of the three indices is chosen at random.
        /// With fewer than three distinct values, an unfilled slot keeps index 0.
        /// </summary>
        public override UnityEngine.Vector3 GetShootTarget()
        {
            Vector3 ret = base.GetShootTarget();
            Vector3[] centers = m_AvatarController.TargetSystem.ShootZoneCenters;
            float[] distances = GetShootZoneCentersDistances();
            float first = 0;
            float second = 0;
            float third = 0;
            int[] indexs = new int[3];
            for(int i = 0; i < distances.Length; i++)
            {
                if (first < distances[i])
                {
                    first = distances[i];
                    indexs[0] = i;
                }
            }
            for (int i = 0; i < distances.Length; i++)
            {
                if (second < distances[i] && distances[i] < first)
                {
                    second = distances[i];
                    indexs[1] = i;
                }
            }
            for (int i = 0; i < distances.Length; i++)
            {
                if (third < distances[i] && distances[i] < second)
                {
                    third = distances[i];
                    indexs[2] = i;
                }
            }

            ret = centers[indexs[Random.Range(0,3)]];
            return ret;
        }

        protected override float MinWaitTime
        {
            get { return 0.0f; }
        }

        protected override float MaxWaitTime
        {
            get { return 0.0f; }
        }

        public override void Init(Jokgu.Avatar.AvatarController avatarController, DataTable dataTable)
        {
            base.Init(avatarController, dataTable);
        }
    }
}
