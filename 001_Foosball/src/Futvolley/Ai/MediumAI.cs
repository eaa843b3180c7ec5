/*
 * Middle CPU tuning of AiAvatar, between EasyAI and HardAI on every hook: signal delay bounds,
 * positioning, pass-or-shoot choice and shot aim. Init pulls the home z toward the middle, to 2.
 */
namespace Futvolley.Ai
{
	using UnityEngine;
	using JalbeVio;
	using JalbeVio.FSM;
	using JalbeVio.Pause;
	using Futvolley.Avatar;
	using Futvolley.Team;

	public class MediumAI : AiAvatar {
		#region Constants
		/// <summary>
		/// Wait is 0.15 to 1.0 times the ball's travel time; 2 s of travel gives 0.3 to 2 s.
		/// </summary>
		protected const float c_MinTime = 0.15f;
		protected const float c_MaxTime = 1.0f;
		#endregion
		
		#region Get-Set Functions
		#endregion Get-Set Functions
		
		#region Functions
		protected override float MinWaitTime { get { return c_MinTime; } }
		protected override float MaxWaitTime { get { return c_MaxTime; } }
		protected override Vector3 PassShootBestPos()
        {
            // Values 0 to 5: 0 or 1 (2 in 6) aim at the ground spot, 5 (1 in 6) at a random launch
            // point, and 2 to 4 (3 in 6) at the last launch point.
            int chanceForWrongShot = UnityEngine.Random.Range(0, 6);
            if (chanceForWrongShot < 2)
            {
                Vector3 tmpPosGround = m_AvatarController.GetBestPos();
                // The ground spot is used only when it is under 1 unit high; otherwise the ball's
                // target is used.
                if (tmpPosGround.y < 1.0f)
                    return tmpPosGround;

                return m_AvatarController.Ball.Target;
            }

            if (chanceForWrongShot > 4)
            {
                Pair<Vector3, float>[] v = m_AvatarController.GetAnimLaunchPoints();
                if (v.Length > 0)
                    return m_AvatarController.GetAnimLaunchPos(UnityEngine.Random.Range(0, v.Length));

                return m_AvatarController.Ball.Target;
            }
            else
            {
                Pair<Vector3, float>[] v = m_AvatarController.GetAnimLaunchPoints();
                if (v.Length > 0)
                    return m_AvatarController.GetAnimLaunchPos(v.Length - 1);

                return m_AvatarController.Ball.Target;
            }
        }
        protected override Vector3 ReplaceDefBestPos()
        {
            // Covers 55% of the gap home per call; from z 0 with home z 4 the target is z 2.2.
            return m_AvatarController.Position + ((m_InitialPos - m_AvatarController.Position) * 0.55f);
        }
        protected override Vector3 ReplaceOffBestPos()
        {
            Vector3 bestPos = m_AvatarController.Position;
            // The avatar stays put unless it is within 5 units of the teammate. Then it is pushed
            // out along the teammate-to-self line to exactly 5: teammate at the origin and self at
            // (3,0,0) give (5,0,0).
            Vector3 resultVector = bestPos - m_TeamMate.AvatarController.Position;

            if (resultVector.magnitude < 5.0f)
            {
                resultVector = resultVector.NormalizedSafe() * 5.0f;
                bestPos = resultVector + m_TeamMate.AvatarController.Position;
            }

            return bestPos;
        }
        public override void DetermineAction()
        {
            // Determine co-op state
            if (m_DataTable.Ball.TeamTouch < 2)
                SetState(EState.Pass);
            else
                SetState(EState.Shoot);
        }
        public override Vector3 GetShootTarget()
        {
            Vector3 finalPos = base.GetShootTarget();
            Vector3[] shootZoneCenters = m_AvatarController.TargetSystem.ShootZoneCenters;
            float[] shootZoneCentersDistance = GetShootZoneCentersDistances();

            // decide how to shoot
            if (UnityEngine.Random.Range(0, 4) > 2)
            {
                // just choose one randomly
                finalPos = shootZoneCenters[UnityEngine.Random.Range(0, shootZoneCenters.Length)];
            }
            else
            {
                // choose option considering the best distance based on the actual distance of all options
                // first get the mean
                float meanDistance = 0;
                float distanceToMean = 0;
                float bestDistanceToMean = float.PositiveInfinity;
                int mIndex = 0;
                for (int i = 0; i < shootZoneCentersDistance.Length; i++)
                {
                    meanDistance += shootZoneCentersDistance[i];
                }
                // The pick is the zone whose distance is closest to the mean. Distances 2, 4, 9
                // give mean 5 and gaps 3, 1, 4, so index 1 wins; on a tie the earlier zone stays.
                meanDistance /= shootZoneCentersDistance.Length;
                // once we have the mean, choose the one that has the nearest distance to the mean
                for (int i = 0; i < shootZoneCentersDistance.Length; i++)
                {
                    // get the absolute distance to the mean
                    distanceToMean = Mathf.Abs(shootZoneCentersDistance[i] - meanDistance);

                    if (distanceToMean < bestDistanceToMean)
                    {
                        bestDistanceToMean = distanceToMean;
                        mIndex = i;
                    }
                }
                finalPos = shootZoneCenters[mIndex];
            }
            return finalPos;
        }

        public override void Init(AvatarController avatarController, DataTable dataTable)
        {
            base.Init(avatarController, dataTable);

            // Force mid-position
            float f = m_InitialPos.z;
            // Keeps only the sign of the starting z and sets its size to 2, e.g. -6 becomes -2.
            m_InitialPos.z = (f / Mathf.Abs(f)) * 2;
        }
		#endregion functions
	}
}
