/*
 * A conic radar that keeps only the vehicles that pass a team filter. AddNeighboor admits a
 * vehicle only when CheckPlayerMask accepts it. ShouldRemoveNeighboor also marks for removal any
 * neighbour that no longer passes, so changing FilterMask or Avatar can drop vehicles that were
 * already tracked.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.Steering;
using JalbeVio.Steering.Radars;
using PassToTen.Avatar;

namespace PassToTen.Steering
{
    public class RadarPTT : ConicRadar
    {
        #region Enum

        /// <summary>
        /// AllPlayer (15) equals Team (3) combined with EnnemyTeam (12), but CheckPlayerMask
        /// compares by equality. Only these four exact values are handled, and any other value
        /// rejects every vehicle.
        /// </summary>
        public enum EFilterMask
        {
            NoBody = 0,
            Team = 3,
            EnnemyTeam = 12,
            AllPlayer = 15,
        }

        #endregion

        #region Methods

        protected override void Start()
        {
            base.Start();

            // Forcer le layer radar sur le probe
            UnityEngine.Transform lProbe = JalbeVio.Finder.FindTransform(this.transform, "Radar", true);
            // Start assigns this layer to the child transform named "Radar", whatever layer it had
            // before.
            lProbe.gameObject.layer = 22;
        }

        public override void AddNeighboor(Vehicle vehicle)
        {
            if (CheckPlayerMask(vehicle))
            {
                base.AddNeighboor(vehicle);
            }
        }

        protected override bool ShouldRemoveNeighboor(Vehicle vehicle)
        {
            return base.ShouldRemoveNeighboor(vehicle) || !CheckPlayerMask(vehicle);
        }

        public bool CheckPlayerMask(Vehicle vehicle)
        {
            if (m_FilterMask == EFilterMask.NoBody)
            {
                return false;
            }

            // Vehicles that are not AvatarVehicle, such as the ball's vehicle, fail the cast and
            // always return false, even with AllPlayer.
            AvatarVehicle lVehicle = vehicle as AvatarVehicle;

            if (lVehicle != null)
            {
                if (m_FilterMask == EFilterMask.AllPlayer)
                {
                    return true;
                }
                else if (m_FilterMask == EFilterMask.Team)
                {
                    // Team and EnnemyTeam read m_Avatar.Team, so Avatar must be set before these
                    // masks are used.
                    return lVehicle.Avatar.Team == m_Avatar.Team;
                }
                else if (m_FilterMask == EFilterMask.EnnemyTeam)
                {
                    return lVehicle.Avatar.Team == m_Avatar.Team.OpponentTeam;
                }
            }

            return false;
        }


        #endregion

        #region Propertys

        public EFilterMask FilterMask
        {
            get { return m_FilterMask; }
            set { m_FilterMask = value; }
        }

        public IAvatar Avatar
        {
            get { return m_Avatar; }
            set { m_Avatar = value; }
        }

        #endregion

        #region Fields

        [SerializeField]
        EFilterMask m_FilterMask;

        IAvatar m_Avatar;

        #endregion
    }
}
