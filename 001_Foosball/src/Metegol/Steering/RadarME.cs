/*
 * Keeps a conic radar's neighbours limited to avatar vehicles of the owner's team, the opposing
 * team, or both, according to a serialized mask. AddNeighboor admits only vehicles that pass
 * CheckPlayerMask. The removal check also drops neighbours that stop passing it, for example after
 * FilterMask changes. The Team and EnnemyTeam modes read the owner's team through Avatar, so
 * Avatar must be set before they are used.
 */
using UnityEngine;
using Metegol.Avatar;
using JalbeVio;
using JalbeVio.Steering;
using JalbeVio.Steering.Radars;
using static MelvoNia.Constants.Game;

namespace Metegol.Steering
{
    public class RadarME : ConicRadar
    {
        [SerializeField]
        EFilterMask m_FilterMask;

        public enum EFilterMask
        {
            NoBody   = 0,
            /// <summary>
            /// Team is 3, EnnemyTeam 12 and AllPlayer 15. CheckPlayerMask tests for these exact
            /// values, so any other combination of bits matches nobody.
            /// </summary>
            Team = 1 | 1 << 1,
            EnnemyTeam = 1 << 2 | 1 << 3,
            AllPlayer = Team | EnnemyTeam
        }

        IAvatar m_Avatar;

        override protected void  Start()
        {
 	         base.Start();
             // On start the child named Radar is found and its GameObject is put on layer 22.
             Transform meToFindTransform = Finder.FindTransform(transform, "Radar", true);
             meToFindTransform.gameObject.layer = 22;
        }

        #region Virtual methods

        override public void AddNeighboor(Vehicle vehicle)
        {
            if (CheckPlayerMask(vehicle))
            {
                base.AddNeighboor(vehicle);
            }
        }

        override protected bool ShouldRemoveNeighboor(Vehicle vehicle)
        {
            return base.ShouldRemoveNeighboor(vehicle) || !CheckPlayerMask(vehicle);
        }

        public bool CheckPlayerMask(Vehicle vehicle)
        {
            if(m_FilterMask == EFilterMask.NoBody)
            {
                return false;
            }

            // Vehicles that are not AvatarVehicles fail every mode.
            AvatarVehicle avatarVehicle = vehicle as AvatarVehicle;

            if(avatarVehicle != null)
            {
                if(m_FilterMask == EFilterMask.AllPlayer)
                {
                    return true;
                }
                
                else if (m_FilterMask == EFilterMask.Team)
                {
                    return avatarVehicle.Avatar.Team == m_Avatar.Team;
                }

                else if (m_FilterMask == EFilterMask.EnnemyTeam)
                {
                    // Matches vehicles whose avatar belongs to the owner team's OpponentTeam.
                    return avatarVehicle.Avatar.Team == m_Avatar.Team.OpponentTeam;
                }
            }

            return false;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the FilterMask.
        /// </summary>
        public EFilterMask FilterMask
        {
            get
            {
                return m_FilterMask;
            }

            set
            {
                m_FilterMask = value;
            }
        }

        /// <summary>
        /// The Avatar behind this steering behaviour.
        /// </summary>
        public IAvatar Avatar
        {
            get
            {
                return m_Avatar;
            }
            set
            {
                m_Avatar = value;
            }
        }
        #endregion
    }
}
