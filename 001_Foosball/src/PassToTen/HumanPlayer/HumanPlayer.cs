/*
 * PassToTen's human player, which defines the command flags and restriction contexts its
 * controllers use. Queries about restriction go to the active controller. A new context is pushed
 * to every controller, so switching controllers keeps the same restriction.
 */
using System.Linq;
using UnityEngine;
using EPlayerId = MelvoNia.Constants.Game.EPlayerId;
using Avatar = PassToTen.Avatar;

namespace PassToTen.HumanPlayer
{
    //---------------------------------------------------------------------
    public class HumanPlayer : MelvoNia.HumanPlayer.HumanPlayer< PassToTen.Avatar.IAvatar, PassToTen.Team.ITeam >
    {
        //---------------------------------------------------------------------
        public enum ECommand
        {
            /// <summary>
            /// Each command owns one bit, bits 0 to 9, so commands combine in a mask. All is 1023,
            /// which is 2^10 - 1, with all ten bits set.
            /// </summary>
            None     = 0,
            Dribble  = 1 << 0,
            MarkFoul = 1 << 1,
            Move     = 1 << 2,
            Orient   = 1 << 3,
            Pass     = 1 << 4,
            Shoot    = 1 << 5,
            Special  = 1 << 6,
            Sprint   = 1 << 7,
            Swap     = 1 << 8,
            Tackle   = 1 << 9,
            // end
            All      = 1023 // WARNING: update this when you add new command or the game will break
        };

        //---------------------------------------------------------------------
        /// <summary>
        /// Defines the restriction context to controlled the inputs from human player.
        /// </summary> 
        public enum EContext
        {
            KickOff     = 0,    /** Left the pass action only.          */
            FreeKick    = 1,    /** Left the pass and orient action.    */
            ReceivePass = 2,    /** Left the pass, shoot, dribble and special action.    */
            FreeKickWait= 3,    /** Left the move action.    */
            NoInput     = 4,    /** Restrict all actions.               */
            AllInput    = 5,    /** Authorize all actions               */
        }

        //---------------------------------------------------------------------
        public HumanPlayer( EPlayerId playerId, Sports.ADataTable dataTable )
            : this( playerId, dataTable, MelvoNia.Constants.Game.EController.GamePad1 )
        {

        }

        //---------------------------------------------------------------------
        public HumanPlayer( EPlayerId playerId, Sports.ADataTable dataTable, MelvoNia.Constants.Game.EController ctrlType ) 
            : base( playerId, dataTable, ctrlType )
        {
        }

        //---------------------------------------------------------------------
        public override bool IsAlreadyControlled( PassToTen.Avatar.IAvatar controllable ) 
        {
            // An avatar counts as controlled when the data table returns any human player for it,
            // this one included.
            return ( m_DataTable as DataTable ).GetHumanPlayer( controllable ) != null;
        }

        //---------------------------------------------------------------------
        public bool AreActionsRestricted()
        {
            // Reads only the active controller, which must be a BaseController for the cast to
            // give a usable reference.
            return ( m_Controllers[ m_CurrentControllerActive ] as BaseController ).AreActionsRestricted();
        }

        //---------------------------------------------------------------------
        public bool AreAllActionsAuthorized()
        {
            return ( m_Controllers[ m_CurrentControllerActive ] as BaseController ).AreAllActionsAuthorized();
        }

        //---------------------------------------------------------------------
        public void RestrictToContext( EContext context )
        {
            // Every non-null controller gets the context, not just the active one, so a later
            // controller switch does not lift the restriction.
            foreach ( BaseController ctrl in m_Controllers )
            {
                if ( ctrl != null )
                {
                    ctrl.RestrictToContext( context );
                }
            }
        }
    }
}
