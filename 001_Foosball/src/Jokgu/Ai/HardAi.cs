/*
 * Strongest AI variant. It waits up to 0.7 times the ball's flight time before signalling and
 * returns 90 percent of the way to its home spot. It shoots on a TeamTouch count of 2 and
 * otherwise passes two times in three. It aims at one of the three shoot-zone centres farthest
 * from their nearest opponent.
 */
using Jokgu.Team;
using UnityEngine;
using JalbeVio;

namespace Jokgu.Ai
{
    public class HardAI : AiAvatar
    {
        protected const float c_MinTime = 0.0f;
        protected const float c_MaxTime = 0.7f;


        public override UnityEngine.Vector3 ComputeBestPos()
        {
            if (m_CurrentState == EState.Pass || m_CurrentState == EState.Shoot)
            {
                // Values 2 to 4 (three in five) use the best position, falling back to the ball's
                // target when its y is 1 or more. Values 0 and 1 (two in five) pick a random
                // animation launch point, with the ball's target used when there is none.
                if (Random.Range(0, 5) >= 2)
                {
                    //We are replacing for the attack
                    Vector3 pos = m_AvatarController.GetBestPos();
                    if (pos.y < 1)
                    {
                        return pos;
                    }
                    return m_AvatarController.Ball.Target;
                }
                else
                {
                    Pair<Vector3, float>[] pos = m_AvatarController.GetAnimLaunchPoints();
                    if (pos.Length > 0)
                    {
                        return m_AvatarController.GetAnimLaunchPos(Random.Range(0, pos.Length));
                    }
                    return m_AvatarController.Ball.Target;
                }
            }
            else if (m_CurrentState == EState.ReplaceDef)
            {
                Vector3 def = m_InitialPos;
                if (m_CPUPlayer)
                {
                    // Example: at z 4 with a home z of 1.5, the result is 4 - 2.5 * 0.9 = 1.75.
                    def = m_AvatarController.Position + (m_InitialCPUPos - m_AvatarController.Position) * 0.9f;
                }
                return def;
            }
            else if (m_CurrentState == EState.ReplaceOff)
            {
                Vector3 off = m_InitialPos;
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
            else if (Random.Range(0, 3) > 0)
            {
                SetState(EState.Pass);
            }
            else
            {
                SetState(EState.Shoot);
            }
        }

        public override UnityEngine.Vector3 GetShootTarget()
        {
            // The base result is discarded. Successive scans take the largest distance, then the
            // largest strictly below the previous pick, and one of those three indices is returned
            // at random. An unfilled slot stays at index 0.
            Vector3 ret = base.GetShootTarget();
            Vector3[] centers = m_AvatarController.TargetSystem.ShootZoneCenters;
            float[] distances = GetShootZoneCentersDistances();
            float first = 0;
            float second = 0;
            float third = 0;
            int[] indexs = new int[3];
            for (int i = 0; i < distances.Length; i++)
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

            ret = centers[indexs[Random.Range(0, 3)]];
            return ret;
        }

        /// <summary>
        /// With a range of 0 to 0.7, a random factor near 0 lets a signal fire almost at once after
        /// DetermineWaitTime.
        /// </summary>
        protected override float MinWaitTime
        {
            get { return c_MinTime; }
        }

        protected override float MaxWaitTime
        {
            get { return c_MaxTime; }
        }
    }
}
