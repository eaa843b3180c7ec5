namespace Gui
{
	using UnityEngine;
	using JalbeVio;
	using MelvoNia;
using MelvoNia.HumanPlayer;
using MelvoNia.Constants;
using static MelvoNia.Constants.Game;



	/// <summary>
	/// Represents a button with a method launching the GUI to go to another GUI.
	/// </summary>
	public class ButtonLauncher : IxteFen
	{
        //-------------------------------------------------------------------

		protected static GuiManager				s_GuiManager				= null;
		/// <summary>
		/// Shared by every button. Each button's Start reassigns them, so the last button to start
		/// sets the values.
		/// </summary>
		protected static GuiFSM					s_GuiFsm					= null;
		protected static SaveManager			s_SaveManager				= null;
		protected static LockTableManager		s_LockTableManager			= null;
		protected static Camera					s_Camera3D					= null;
		
		protected static GameObject				m_CoreSystem				= null;

        //-------------------------------------------------------------------

		/// <summary>
		/// Start this instance.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			
			Singleton<GuiManager>.GetInstance(ref s_GuiManager);
			Singleton<SaveManager>.GetInstance(ref s_SaveManager);
			Singleton<LockTableManager>.GetInstance(ref s_LockTableManager);

			s_Camera3D = Singleton<CameraManager>.Instance.Camera3D;

			// Depends on s_GuiManager having been fetched above.
			s_GuiFsm = s_GuiManager.GetGuiFSM;
			
			Transform coreSystemTransform = Finder.FindRoot("CoreSystems");
			if (coreSystemTransform != null)
			{
				m_CoreSystem = coreSystemTransform.gameObject;
			}
			else
			{
				Logger.Log("error", "coreSystem not found");
			}
		}
		
		/// <summary>
		/// Gets any enabled controller.
		/// </summary>
		/// <returns>Return the enabled controller.</returns>
		protected MelvoNia.HumanPlayer.MenuPlayer GetAnyEnabledController ()
		{
			// Returns the first enabled controller in array order. If none is enabled it logs and
			// returns null, so callers must check the result.
			MelvoNia.HumanPlayer.MenuPlayer[] controllers = s_GuiManager.GetControllers();
			for(int i = 0; i < controllers.Length; ++i)
            {
				if(controllers[i].Enabled)
				{
					return controllers[i];
				}
			}
			Logger.LogRed("Error", "no enabled controller");
			return null;
		}
		
		/// <summary>
		/// Goes to the shop pop up.
		/// </summary>
		protected void GoToShopPopUp()
        {
            // Opens the pop-up over the current state rather than replacing it.
            s_GuiFsm.ActivateStateAsPopup(new Gui.GuiGoToShopPopUp("DemoGoToShop", string.Empty), s_GuiFsm.GetCurrentState());
        }
		
		/// <summary>
		/// Shoulds the be unlock pop up.
		/// </summary>
        protected void ShouldBeUnlockPopUp()
        {
            s_GuiFsm.ActivateStateAsPopup(new Gui.GuiInformationPopup("LockedItem", string.Empty), s_GuiFsm.GetCurrentState());
        }

		/// <summary>
		/// To reset the controller when we are in a button which load an action on a button.
		/// </summary>
		protected void OnButton()
		{
			// Call this before activating a new state, so input timers start fresh there.
			s_GuiManager.ResetAllControllersTimers();
		}
	}
}
