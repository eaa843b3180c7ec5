/*
 * Weakest AI variant. It waits 0.3 to 1.2 times the ball's flight time before signalling, passes
 * on the team's first touch and shoots afterwards, and usually aims close to an opponent. In
 * defence it covers only a quarter of the way back to a home spot whose z is set to plus or minus
 * 1.5.
 */
using Jokgu.Team;
using UnityEngine;
using JalbeVio;

namespace Jokgu.Ai
{

    public class EasyAI : AiAvatar
    {
        protected const float c_MinTime = 0.3f;
        protected const float c_MaxTime = 1.2f;

        protected override void Start()
        {
            base.Start();
        }

        public override UnityEngine.Vector3 ComputeBestPos()
        {
            if (m_CurrentState == EState.Pass || m_CurrentState == EState.Shoot)
            {
                // Draws 0 to 5. A 0 (one in six) uses the best position, a 5 (one in six) a random
                // animation launch point, and 1 to 4 (four in six) the last launch point. The
                // ball's target is the fallback when the best position's y is 1 or more or no
                // launch point exists.
                int rand = Random.Range(0, 6);
                if (rand == 0)
                {
                    //We are replacing for the attack
                    Vector3 pos = m_AvatarController.GetBestPos();
                    if(pos.y < 1)
                    {
                        return pos;
                    }
                    return m_AvatarController.Ball.Target;
                }
                else if (rand == 5)
                {
                    //We are replacing for the attack
                    Pair<Vector3, float>[] pos = m_AvatarController.GetAnimLaunchPoints();
                    if (pos.Length > 0)
                    {
                        return m_AvatarController.GetAnimLaunchPos(Random.Range(0, pos.Length));
                    }
                    return m_AvatarController.Ball.Target;
                }
                else
                {
                    //We are replacing for the attack
                    Pair<Vector3, float>[] pos = m_AvatarController.GetAnimLaunchPoints();
                    if (pos.Length > 0)
                    {
                        return m_AvatarController.GetAnimLaunchPos(pos.Length - 1);
                    }
                    return m_AvatarController.Ball.Target;
                }
            }
            else if (m_CurrentState == EState.ReplaceDef)
            {
                Vector3 def = m_InitialPos;
                if (m_CPUPlayer)
                {
                    // Moves only a quarter of the gap toward the home spot. Example: at z 4 with a
                    // home z of 1.5, the result is 4 - 2.5 * 0.25 = 3.375.
                    def = m_AvatarController.Position + (m_InitialCPUPos - m_AvatarController.Position) * 0.25f;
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
            // Passes while TeamTouch is below 1 and shoots on any later touch.
            if (m_DataTable.Ball.TeamTouch < 1)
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
            Vector3 ret = base.GetShootTarget();
            Vector3[] centers = m_AvatarController.TargetSystem.ShootZoneCenters;
            float[] distances = GetShootZoneCentersDistances();
            float bestChoice = float.PositiveInfinity;
            int index = 0;
            // One time in four, any centre is picked at random. Otherwise the loop takes the
            // centre with the smallest nearest-opponent distance, the first one on ties, and the
            // base result is discarded.
            if (Random.Range(0, 4) == 0)
            {
                index = Random.Range(0, distances.Length);
            }
            else
            {
                for (int i = 0; i < distances.Length; i++)
                {
                    if (bestChoice > distances[i])
                    {
                        bestChoice = distances[i];
                        index = i;
                    }
                }
            }
            ret = centers[index];
            return ret;
        }

        protected override float MinWaitTime
        {
            get { return c_MinTime; }
        }

        protected override float MaxWaitTime
        {
            get { return c_MaxTime; }
        }

        override public void Init(Jokgu.Avatar.AvatarController avatarController, DataTable dataTable)
        {
            base.Init(avatarController, dataTable);
            float temp = m_InitialCPUPos.z;
            // Keeps the sign of the home z and sets its size to 1.5, so -4 becomes -1.5.
            m_InitialCPUPos.z = (temp/Mathf.Abs(temp))*1.5f;
        }
    }
}
