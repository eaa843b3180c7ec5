/*
 * Medium-difficulty AI that answers what the AI states ask of it: where to run, whether to pass or
 * shoot, and where to aim. ComputeBestPos picks a destination by the current state. It mixes fixed
 * positions with random picks among the best position, the ball target and animation launch
 * points. DetermineAction chooses from the team's touch count, GetShootTarget mostly favours an
 * average-distance zone, and Init reshapes the CPU start position after the base setup.
 */
using UnityEngine;
using JalbeVio;
using Jokgu.Avatar;
using MelvoNia.Constants;

namespace Jokgu.Ai
{
    /// <summary>
    /// IA Moyenne.
    /// </summary>
    public class MediumAI : AiAvatar
    {
        #region Constants
        protected const float c_MinTime = 0.15f;
        protected const float c_MaxTime = 1f;
        #endregion
        
        #region Implementors method
        public override Vector3 ComputeBestPos()
        {
            // Pass and Shoot share one random pick from 0 to 5. Values 0–1 (one in three) use the
            // best position, 5 (one in six) uses a random launch point, and 2–4 (one in two) use
            // the last launch point.
            if((m_CurrentState == EState.Pass) || (m_CurrentState == EState.Shoot))
            {
                int rdm = UnityEngine.Random.Range(0, 6);
                
                if(rdm < 2)
                {
                    Vector3 target = m_AvatarController.GetBestPos();
                    // The best position is used only when its height is under 1; a higher point
                    // falls back to the ball's target.
                    if(target.y < 1)
                    {
                        return target;
                    }
                    else
                    {                    
                        return m_AvatarController.Ball.Target;
                    }
                }
                else if(rdm > 4)
                {
                    Pair<Vector3, float>[] animPoints = m_AvatarController.GetAnimLaunchPoints();
                    if(animPoints.Length > 0)
                        return m_AvatarController.GetAnimLaunchPos(UnityEngine.Random.Range(0, animPoints.Length));
                    else
                        return m_AvatarController.Ball.Target;
                }
                else
                {
                    Pair<Vector3, float>[] animPoints = m_AvatarController.GetAnimLaunchPoints();
                    if(animPoints.Length > 0)
                        return m_AvatarController.GetAnimLaunchPos(animPoints.Length - 1);
                    else
                        return m_AvatarController.Ball.Target;
                }
            }
            else if(m_CurrentState == EState.ReplaceDef)
            {
                Vector3 res = m_InitialPos;
                if(m_CPUPlayer)
                {                    
                    // A CPU player goes 55% of the way toward its CPU start position; standing at
                    // x 0 with start x 10 gives x 5.5.
                    res = m_AvatarController.Position + ((m_InitialCPUPos - m_AvatarController.Position) * 0.55f);
                }
                return res;
            }
            else if(m_CurrentState == EState.ReplaceOff)
            {
                Vector3 res = m_InitialPos;
                // Only a non-CPU avatar with CPU assistance gets a shoot position: the middle one
                // before its team touches the ball, the net one after.
                if(!m_CPUPlayer && m_CPUAssisted)
                {
                    if(m_AvatarController.Ball.TeamTouch < 1)
                    {
                        res = m_MiddleShootPos;
                    }
                    else
                    {
                        res = m_NetShootPos;
                    }                    
                }
                return res;
            }
            else
            {
                return m_InitialPos;
            }
        }
        
        public override void DetermineAction()
        {
            // Below two team touches the AI passes; from the second touch on it shoots.
            if(m_DataTable.Ball.TeamTouch < 2)
            {
                SetState(EState.Pass);
            }
            else
            {
                SetState(EState.Shoot);
            }
        }
        
        public override Vector3 GetShootTarget()
        {                        
            Vector3 res = base.GetShootTarget();
            Vector3[] refShootZones = m_AvatarController.TargetSystem.ShootZoneCenters;
            float[] distsEasy = GetShootZoneCentersDistances();
            // rdm is 0 to 3, so only 3 (one chance in four) aims at a random zone; the other
            // values aim at the zone whose distance is nearest the average.
            int rdm = UnityEngine.Random.Range(0, 4);
            
            if(rdm > 2)
            {
                res = refShootZones[UnityEngine.Random.Range(0, refShootZones.Length)];
            }
            else
            {
                float avg = 0f;
                float tmp = 0f;
                float bestDeviation = float.PositiveInfinity;
                int bestIndex = 0;
                
                for(int i = 0; i < distsEasy.Length; ++i)
                {
                    avg += distsEasy[i];
                }
                avg /= distsEasy.Length;
                
                for(int i = 0; i < distsEasy.Length; ++i)
                {
                    // For distances 2, 5 and 8 the average is 5, so index 1 wins; the strict
                    // comparison keeps the first zone on a tie.
                    tmp = Mathf.Abs(distsEasy[i] - avg);
                    if(tmp < bestDeviation)
                    {
                        bestDeviation = tmp;
                        bestIndex = i;
                    }
                }
                
                res = refShootZones[bestIndex];
            }
            
            return res;
        }
        
        /// <summary>
        /// The wait-time bounds this AI reports are 0.15 to 1.
        /// </summary>
        protected override float MinWaitTime
        {
            get
            {
                return c_MinTime;
            }
        }
        
        protected override float MaxWaitTime
        {
            get
            {
                return c_MaxTime;
            }
        }
        
        public override void Init (AvatarController avatarController, DataTable dataTable)
        {
            base.Init (avatarController, dataTable);
            
            float initialZ = m_InitialCPUPos.z;
            // Keeps the sign of the CPU start z and sets its size to 2, so -7 becomes -2 and 3
            // becomes 2.
            m_InitialCPUPos.z = initialZ / Mathf.Abs(initialZ) * 2;
        }
        #endregion
    }
}
