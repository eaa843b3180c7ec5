/*
 * Easiest CPU tuning of AiAvatar. It overrides the hooks the base calls for signal delay,
 * positioning, pass-or-shoot choice and shot aim, and makes each slower or less accurate. Init
 * also pulls the home z toward the middle.
 */
namespace Futvolley.Ai
{
	using UnityEngine;
	using JalbeVio;
	using JalbeVio.FSM;
	using JalbeVio.Pause;
	using Futvolley.Avatar;
	using Futvolley.Team;

	public class EasyAI : AiAvatar {
		#region Constants
		/// <summary>
		/// Multipliers of the ball's travel time in DetermineWaitTime: a ball 10 units out at 5
		/// units/s takes 2 s, so the signal waits 0.6 to 2.4 s.
		/// </summary>
		protected const float c_MinTime = 0.3f;
		protected const float c_MaxTime = 1.2f;
		#endregion
		
		#region MonoBehaviour
		protected override void Start() {
			base.Start();
		}
		#endregion MonoBehaviour
		
		#region Get-Set Functions
		#endregion Get-Set Functions
		
		#region Functions
		protected override float MinWaitTime { get { return c_MinTime; } }
		protected override float MaxWaitTime { get { return c_MaxTime; } }
		protected override Vector3 PassShootBestPos()
        {
            // Integer Random.Range excludes its max, so this gives 0 to 5. On 0 (1 in 6) it aims
            // at the ground spot, falling back to the ball's target when that spot is 1 unit high
            // or more; on 5 (1 in 6) a random launch point; on 1 to 4 the last launch point.
            int chanceForWrongShot = UnityEngine.Random.Range(0, 6);
            if (chanceForWrongShot == 0)
            {
                Vector3 tmpPosGround = m_AvatarController.GetBestPos();
                if (tmpPosGround.y < 1.0f)
                    return tmpPosGround;

                return m_AvatarController.Ball.Target;
            }

            if (chanceForWrongShot == 5)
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
            // Covers only a quarter of the gap home per call; from z 0 with home z 4 the target is
            // z 1.
            return m_AvatarController.Position + ((m_InitialPos - m_AvatarController.Position) * 0.25f);
        }
        protected override Vector3 ReplaceOffBestPos()
        {
            return m_InitialPos;
        }
        public override void DetermineAction()
        {
            // Determine co-op state
            if (m_DataTable.Ball.TeamTouch < 1)
                SetState(EState.Pass);
            else
                SetState(EState.Shoot);
        }
        public override Vector3 GetShootTarget()
        {
            Vector3 finalPos = base.GetShootTarget();
            Vector3[] shootZoneCenters = m_AvatarController.TargetSystem.ShootZoneCenters;
            float[] shootZoneCentersDistance = GetShootZoneCentersDistances();

            //Obtain better distance
            float mDis = float.PositiveInfinity;
            int mIndex = 0;
            // One time in four any zone is picked at random; otherwise the loop keeps the zone
            // whose nearest opponent is closest, unlike the base, which picks the farthest.
            if (UnityEngine.Random.Range(0, 4) == 0)
                mIndex = UnityEngine.Random.Range(0, shootZoneCentersDistance.Length);
            else
            {
                for (int i = 0; i < shootZoneCentersDistance.Length; i++)
                {
                    if (mDis > shootZoneCentersDistance[i])
                    {
                        mDis = shootZoneCentersDistance[i];
                        mIndex = i;
                    }
                }
            }
            finalPos = shootZoneCenters[mIndex];
            return finalPos;
        }

        public override void Init(AvatarController avatarController, DataTable dataTable)
        {
            base.Init(avatarController, dataTable);

            // Force mid-position
            float f = m_InitialPos.z;
            // Keeps only the sign of the starting z and sets its size to 1.5, e.g. -6 becomes
            // -1.5.
            m_InitialPos.z = (f / Mathf.Abs(f)) * 1.5f;
        }
		#endregion functions
	}
}
