/*
 * Hardest CPU tuning of AiAvatar. It has short signal delays, positioning that returns almost
 * fully home, a random mix of passes and shots, and a shot aimed at one of the three zones
 * farthest from any opponent.
 */
namespace Futvolley.Ai
{
	using UnityEngine;
	using JalbeVio;
	using JalbeVio.FSM;
	using JalbeVio.Pause;
	using Futvolley.Avatar;
	using Futvolley.Team;

	public class HardAI : AiAvatar {
		#region Constants
		/// <summary>
		/// Wait is 0 to 0.7 times the ball's travel time, so a signal can fire on the first try.
		/// </summary>
		protected const float c_MinTime = 0.0f;
		protected const float c_MaxTime = 0.7f;
		#endregion
		
		#region Get-Set Functions
		#endregion Get-Set Functions
		
		#region Functions
		protected override float MinWaitTime { get { return c_MinTime; } }
		protected override float MaxWaitTime { get { return c_MaxTime; } }
		protected override Vector3 PassShootBestPos()
        {
            // Values 0 to 4: 2, 3 or 4 (3 in 5) aim at the ground spot, falling back to the ball's
            // target when that spot is 1 unit high or more; 0 or 1 (2 in 5) aim at a random launch
            // point.
            int chanceForWrongShot = UnityEngine.Random.Range(0, 5);
            if (chanceForWrongShot >= 2)
            {
                Vector3 tmpPosGround = m_AvatarController.GetBestPos();
                if (tmpPosGround.y < 1.0f)
                    return tmpPosGround;

                return m_AvatarController.Ball.Target;
            }
            else
            {
                Pair<Vector3, float>[] v = m_AvatarController.GetAnimLaunchPoints();
                if (v.Length > 0)
                    return m_AvatarController.GetAnimLaunchPos(UnityEngine.Random.Range(0, v.Length));

                return m_AvatarController.Ball.Target;
            }
        }
        protected override Vector3 ReplaceDefBestPos()
        {
            // Covers 90% of the gap home per call; from z 0 with home z 4 the target is z 3.6.
            return m_AvatarController.Position + ((m_InitialPos - m_AvatarController.Position) * 0.9f);
        }
        protected override Vector3 ReplaceOffBestPos()
        {
            Vector3 bestPos = m_AvatarController.Position;
            // Home is measured against the teammate. If home is within 5 units of the teammate,
            // the target is placed exactly 5 units from them in home's direction; otherwise the
            // avatar keeps its current spot.
            Vector3 resultVector = m_InitialPos - m_TeamMate.AvatarController.Position;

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
            if (m_DataTable.Ball.TeamTouch == 2)
                SetState(EState.Shoot);
            else
            {
                // With exactly two team touches it always shoots; otherwise Range(0,3) gives 1 or
                // 2 two times in three, so it passes.
                if (UnityEngine.Random.Range(0, 3) > 0)
                    SetState(EState.Pass);
                else
                    SetState(EState.Shoot);
            }
        }
        public override Vector3 GetShootTarget()
        {
            Vector3 finalPos = base.GetShootTarget();
            Vector3[] shootZoneCenters = m_AvatarController.TargetSystem.ShootZoneCenters;
            float[] shootZoneCentersDistance = GetShootZoneCentersDistances();

            //Obtain better distance
            float mDis1 = 0, mDis2 = 0, mDis3 = 0;
            int[] mIndex = new int[3];
            // Three scans find the largest, second and third largest distances. Strict comparisons
            // skip equal values, so with fewer than three distinct distances the later slots keep
            // index 0. For example, distances 3, 8, 5, 1 give indices 1, 2, 0.
            for (int i = 0; i < shootZoneCentersDistance.Length; i++)
            {
                if (mDis1 < shootZoneCentersDistance[i])
                {
                    mDis1 = shootZoneCentersDistance[i];
                    mIndex[0] = i;
                }
            }
            for (int i = 0; i < shootZoneCentersDistance.Length; i++)
            {
                if (mDis2 < shootZoneCentersDistance[i] && shootZoneCentersDistance[i] < mDis1)
                {
                    mDis2 = shootZoneCentersDistance[i];
                    mIndex[1] = i;
                }
            }
            for (int i = 0; i < shootZoneCentersDistance.Length; i++)
            {
                if (mDis3 < shootZoneCentersDistance[i] && shootZoneCentersDistance[i] < mDis2)
                {
                    mDis3 = shootZoneCentersDistance[i];
                    mIndex[2] = i;
                }
            }
            // One of the three picks is chosen evenly at random.
            finalPos = shootZoneCenters[mIndex[UnityEngine.Random.Range(0, 3)]];
            return finalPos;
        }
		#endregion functions
	}
}
