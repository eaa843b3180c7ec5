/*
 * Specializes the generic human player for this game with the command bitmask and input contexts,
 * forwarding restriction queries to its controllers.
 */
using UnityEngine;
using Sports;
using static MelvoNia.Constants.Game;
using MelvoNia.HumanPlayer;
using Metegol.Avatar;
using Metegol.Ball;

namespace Metegol.HumanPlayer
{
    //================================================================================================//
    public class HumanPlayer : MelvoNia.HumanPlayer.HumanPlayer<IAvatar, Team.ITeam>
    {
        //------------------------------------------------------------------------------------------------------------//
        public enum ECommand
        {
            /// <summary>
            /// Each command owns one bit so contexts can combine them; All is 0x3FF, exactly bits 0
            /// to 9, and must grow if a command is added, because AreAllActionsAuthorized compares
            /// against it.
            /// </summary>
            None = 0,
            Dribble = (1 << 0),
            MarkFoul = (1 << 1),
            Move = (1 << 2),
            Orient = (1 << 3),
            Pass = (1 << 4),
            Shoot = (1 << 5),
            Special = (1 << 6),
            Sprint = (1 << 7),
            Swap = (1 << 8),
            Tackle = (1 << 9),
            All = 0x3FF
        }

        //------------------------------------------------------------------------------------------------------------//
        public enum EContext
        {
            /// <summary>
            /// Each context maps to a command mask in BaseController.RestrictToContext.
            /// </summary>
            KickOff,
            FreeKick,
            ReceivePass,
            FreeKickWait,
            NoInput,
            AllInput
        }

        //------------------------------------------------------------------------------------------------------------//
        public HumanPlayer(EPlayerId playerId, ADataTable dataTable)
            : this(playerId, dataTable, EController.GamePad1)
        {
        }

        //------------------------------------------------------------------------------------------------------------//
        public HumanPlayer(EPlayerId playerId, ADataTable dataTable, EController ctrlType)
            : base(playerId, dataTable, ctrlType)
        {
        }

        //------------------------------------------------------------------------------------------------------------//
        public override bool IsAlreadyControlled(IAvatar controllable)
        {
            // An avatar counts as controlled when the data table links it to any human.
            return (m_DataTable as DataTable).GetHumanPlayer(controllable) != null;
        }

        //------------------------------------------------------------------------------------------------------------//
        public bool AreActionsRestricted()
        {
            // Only the active controller is asked, and it must be a BaseController for the cast.
            return ((BaseController)m_Controllers[m_CurrentControllerActive]).AreActionsRestricted();
        }

        //------------------------------------------------------------------------------------------------------------//
        public bool AreAllActionsAuthorized()
        {
            return ((BaseController)m_Controllers[m_CurrentControllerActive]).AreAllActionsAuthorized();
        }

        //------------------------------------------------------------------------------------------------------------//
        public void RestrictToContext(EContext context)
        {
            // Applied to every non-null controller so switching the active one keeps the same
            // mask.
            foreach (BaseController controller in m_Controllers)
            {
                if (controller != null)
                {
                    controller.RestrictToContext(context);
                }
            }
        }
    }
}
