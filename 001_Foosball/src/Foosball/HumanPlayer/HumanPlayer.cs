/*
 * Specializes the generic human player for foosball avatars and teams and defines the input
 * contexts and the command bit flags that BaseController checks. Restriction queries are answered
 * by the active controller alone, while RestrictToContext is pushed to every non-null controller
 * so switching controllers keeps the same limits.
 */
using UnityEngine;
using JalbeVio;
using Foosball.Avatar;
using Foosball.Team;
using Sports;
using Game = MelvoNia.Constants.Game;

namespace Foosball.HumanPlayer
{
    using Game = MelvoNia.Constants.Game;
    public class HumanPlayer : MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam>
    {
        public enum EContext
        {
            KickOff,
            ReceivePass,
            FreeKick,
            FreeKickWait,
            NoInput,
            AllInput,
        }
        public enum ECommand
        {
            None = 0,
            Dribble = 1 << 0,
            MarkFoul = 1 << 1,
            Move = 1 << 2,
            Orient = 1 << 3,
            Pass = 1 << 4,
            Shoot = 1 << 5,
            Special = 1 << 6,
            Sprint = 1 << 7,
            Swap = 1 << 8,
            Tackle = 1 << 9,

            /// <summary>
            /// A sum of distinct single bits equals their bitwise OR: 1023, all ten flags set.
            /// </summary>
            All = Dribble + MarkFoul + Move + Orient + Pass + Shoot + Special + Sprint + Swap + Tackle,
        }
        /// <summary>
        /// Which controller the rules light up: Player when the controlled avatar is without the
        /// ball (defensive controller), Avatar when it holds or receives it (offensive controller).
        /// The values are the controllers' slots.
        /// </summary>
        public enum ELightOn
        {
            Player = (int)MelvoNia.Constants.Game.EPlayerController.Defensive,
            Avatar = (int)MelvoNia.Constants.Game.EPlayerController.Offensive,
        }

        #region Constructor
        /// <summary>
        /// Defaults to the first gamepad.
        /// </summary>
        public HumanPlayer(Game.EPlayerId playerId, ADataTable dataTable) : this(playerId, dataTable, Game.EController.GamePad1) { }
        public HumanPlayer(Game.EPlayerId playerId, ADataTable dataTable, Game.EController ctrlType)
            : base(playerId, dataTable, ctrlType)
        {
        }
        #endregion

        /// <summary>
        /// An avatar counts as controlled when the data table returns any human player for it, this
        /// one included.
        /// </summary>
        public override bool IsAlreadyControlled(IAvatar controllable)
        {
            return ((m_DataTable as DataTable).GetHumanPlayer(controllable) != null);
        }

        public void ActivateController(ELightOn lightOn)
        {
            ActivateController((int)lightOn);
        }

        public bool AreActionsRestricted()
        {
            return ((BaseController)m_Controllers[m_CurrentControllerActive]).AreActionsRestricted();
        }
        public bool AreAllActionsAuthorized()
        {
            return ((BaseController)m_Controllers[m_CurrentControllerActive]).AreAllActionsAuthorized();
        }
        public void RestrictToContext(HumanPlayer.EContext context)
        {
            // Contexts other than NoInput, AllInput and ReceivePass are logged as errors but are
            // still applied to every controller.
            if (context != HumanPlayer.EContext.NoInput &&
                context != HumanPlayer.EContext.AllInput && 
                context != HumanPlayer.EContext.ReceivePass)
            {
                Logger.Log("Error", "RestrictToContext: " + context);
            }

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
