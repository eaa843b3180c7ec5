/*
 * Runs the account sign-in and product activation screen for the online service, driven by a flag
 * that says whether credentials were saved earlier. Enter reads the saved entries to set
 * m_TokenValidated. OnFirstUpdate then either prefills the input fields or starts an automatic
 * connection. Update polls the network test each frame while m_ConnectionRequired is set, then
 * branches to TryLogIn or DeactivateProduct. The service callbacks chain from GetLastVersion to
 * ActivateProduct and end on the Splash view or an error popup. The wait popup is shown before
 * each request and hidden on the error paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelvoNia.View;
using UnityEngine;
using Zennetro;
using Sports.View;
using JalbeVio;

namespace Gui
{
    public class GuiZennetro : GuiState
    {
        /// <summary>
        /// The flag is stored only when the service object and its ZennetroTools component are
        /// found; otherwise it stays false and the state behaves as a normal sign-in.
        /// </summary>
        public GuiZennetro( bool comeFromeDeactivateCall )
            : base( "GuiZennetro" )
        {
            m_MovibleButtons = false;
            Transform go = Finder.FindRoot( "MelvoNiaSystems" );
            if ( go.IsValid("MelvoNiaSystems") )
            {
                GameObject zennetroCoreGo = Finder.FindGameObjectC( go, "ZennetroCore", false );
                if ( zennetroCoreGo.IsValid( "zennetroCore" ) )
                {
                    m_ZennetroTools = zennetroCoreGo.GetComponent<ZennetroTools>();
                    if ( m_ZennetroTools.IsValid( "m_ZennetroTools" ) )
                    {
                        m_ComeFromeDeactivateCall = comeFromeDeactivateCall;
                    }
                }
            }
        }

        #region Overriden

        public override void Enter()
        {
            // With the debug skip on, m_TokenValidated stays false. Every check in this class
            // tests the skip flag alongside it, so nothing depends on it then.
            if ( !DebugComponent_Account.SkipActivateAccount )
            {
                // Both the TokenKeyString entry and the LiamKeyString entry must be non-empty.
                // This is computed before base.Enter so the flag is ready for every override here
                // that reads it.
                m_TokenValidated = ( PlayerPrefs.GetString( TokenKeyString, "").Length > 0 );
                m_TokenValidated &=( PlayerPrefs.GetString( LiamKeyString, "" ).Length > 0 );
            }
            base.Enter();
        }

        #endregion Overriden

        #region GuiState implementation

        protected override void OnFirstUpdate()
        {
            base.OnFirstUpdate();
            // Prefill branch: the user still has to submit the form, so no connection is started
            // here. Start it through ConnectToZennetro.
            if ( !DebugComponent_Account.SkipActivateAccount && m_TokenValidated == false )
            {
                string liam = string.Empty;
                string snowman = string.Empty;
                liam = PlayerPrefs.GetString( LiamKeyString, liam );
                snowman = PlayerPrefs.GetString( SnowmanKeyString, snowman );

                // Nothing is prefilled unless a value was saved under LiamKeyString by an earlier
                // TryLogIn.
                if ( liam != string.Empty )
                {
                    List<GameObject> inputList = new List<GameObject>( GetTextInputs() );
                    foreach ( GameObject inputGo in inputList )
                    {
                        if ( inputGo.name.Contains( "Password" ) )
                        {
                            tk2dUITextInput inputP = inputGo.GetComponent<tk2dUITextInput>();
                            if ( inputP != null )
                            {
                                // Each field is selected around the text change. The password
                                // field is unselected afterwards, while the EMail field is left
                                // selected.
                                inputP.ForceSelect();
                                inputP.Text = snowman;
                                inputP.ForceUnSelect();
                            }
                        }
                        if ( inputGo.name.Contains( "EMail" ) )
                        {
                            tk2dUITextInput inputM = inputGo.GetComponent<tk2dUITextInput>();
                            if ( inputM != null )
                            {
                                inputM.ForceSelect();
                                inputM.Text = liam;
                            }
                        }
                    }
                }
            }
            else
            {
                // Skip or saved-credentials branch: the connection starts on its own, and Update
                // takes over from here.
                m_ConnectionRequired = true;
                DisplayWaitText();
            }
        }

        public override void Update()
        {
            base.Update();
            if ( m_ConnectionRequired == true )
            {
                // The force flag is passed for one call only, so a retest is requested once after
                // an error popup and not every frame.
                m_ConnectionTesterStatus = Network.TestConnection( m_ForceTryConnexion );
                m_ForceTryConnexion = false;

                // While the status is Undetermined, nothing happens and the test is polled again
                // next frame.
                if ( m_ConnectionTesterStatus != ConnectionTesterStatus.Undetermined )
                {
                    // m_ConnectionRequired is not cleared on error, so polling continues and a
                    // later non-error result can still lead to TryLogIn.
                    if ( m_ConnectionTesterStatus == ConnectionTesterStatus.Error )
                    {
                        HideWaitText();
                        if ( m_ComeFromeDeactivateCall )
                        {
                            // m_ComeFromeDeactivateCall is cleared after the popup, so later error
                            // frames fall through to the token or no-token branches instead of
                            // reopening it.
                            m_GuiFSM.ActivateStateAsPopup( new GuiInformationPopup( "ConnexionProblem", string.Empty ), this );
                            m_ComeFromeDeactivateCall = false;
                        }
                        else if ( m_TokenValidated == true )
                            {// hide the wait text and keep playing offline
                                GuiState targetPopup = m_GuiFSM.GetCurrentState();
                                // Splash is entered only when nothing sits above this state. An
                                // error popup on top holds the switch back until it closes.
                                if ( targetPopup == null || targetPopup == this )
                                {
                                    m_GuiFSM.ChangeMasterView( new Splash(), true );
                                }
                            }
                            else
                            {
                                // m_InternetErrorShown limits the popup to one per connection
                                // attempt. Only the saved-credentials branch of TryLogIn resets
                                // it.
                                if ( m_InternetErrorShown == false )
                                {
                                    GuiInformationPopup targetPopup = (GuiInformationPopup)m_GuiFSM.GetState( "GuiInformationPopup" );

                                    // Opens the popup only if no information popup is already
                                    // active. The status is reset to Undetermined and a forced
                                    // retest is requested.
                                    if ( targetPopup == null || targetPopup.IsActive == false )
                                    {
                                        m_GuiFSM.ActivateStateAsPopup( new GuiInformationPopup( "ConnexionProblem", string.Empty ), this );
                                        m_ForceTryConnexion = true;
                                        m_ConnectionTesterStatus = ConnectionTesterStatus.Undetermined;
                                    }
                                    m_InternetErrorShown = true;
                                }
                            } 
                    }
                    else
                    {
                        if ( m_ComeFromeDeactivateCall )
                        {
                            // m_ConnectionRequired stays true in this branch, so m_hasDeactivate
                            // is what stops DeactivateProduct from being sent again on every later
                            // frame.
                            if ( !m_hasDeactivate )
                            {
                                m_hasDeactivate = true;
                                DeactivateProduct();
                            }
                        }
                        else
                        {
                            TryLogIn();
                            // Polling stops only after a successful test on the sign-in path.
                            m_ConnectionRequired = false;
                        }
                    }
                }
            }
        }

        public override void Exit()
        {
            base.Exit();
        }

        public override void EnableAllowedControllers()
        {
            // All controllers are disabled while this state is active. ActivateProductResponse
            // re-enables them when it shows the update popup.
            m_GuiManager.DisableAllControllers();
        }

        protected override void LoadPrefab()
        {
            // All three overloads share the same guard, so the input prefab is skipped whichever
            // entry point the base class uses.
            if ( DebugComponent_Account.SkipActivateAccount || m_TokenValidated == true )
            { // do not load the Zennetro keyboard
            }
            else
            {
                base.LoadPrefab();
            }
        }

        protected override void LoadPrefab( string fakeName )
        {
            if ( DebugComponent_Account.SkipActivateAccount || m_TokenValidated == true )
            { // do not load the Zennetro keyboard
            }
            else
            {
                base.LoadPrefab( fakeName );
            }
        }

        protected override void LoadPrefab( string prefabPath, string anchor )
        {
            if ( DebugComponent_Account.SkipActivateAccount || m_TokenValidated == true )
            { // do not load the Zennetro keyboard
            }
            else
            {
                base.LoadPrefab( prefabPath, anchor );
            }
        }

        #endregion GuiState implementation

        #region Zennetro Methods

        private void ActivateProductResponse( ZennetroServices.ResponseInfo info )
        {
            if ( info.status == ZennetroServices.ResponseStatus.OK )
            {
                // On success the view moves to Splash first, and the update popup is then stacked
                // over it.
                m_ZennetroTools.SaveLocalToken();
                // store informations
                m_GuiFSM.ChangeMasterView( new Splash(), true );

                float serverVersion = 0.0f;
                // m_ServerVersion keeps "noVersionFound" if no platform entry matched; that fails
                // to parse, serverVersion stays 0, and no popup appears. A server value of "1.4"
                // parses to 1.4, which is greater than 1.3, so the shop popup opens.
                float.TryParse( m_ServerVersion, out serverVersion );
                float currentApplicationVersion = 0.0f;
                const string VERSION = "1.3";
                float.TryParse( VERSION, out currentApplicationVersion );
                if ( serverVersion > currentApplicationVersion )
                {
                    GuiState goToShopState = new GuiGoToShopPopUp( "NewVersion", string.Empty );
                    m_GuiFSM.ActivateStateAsPopup( goToShopState, null );
                    m_GuiManager.EnableAllControllers();
                }
            }
            else
            {
                Logger.Log( "Warning", "ActivateProductResponse info.error=" + info.errorCode + " - info.status=" + info.status );

                HideWaitText();
                string errorText = string.Empty;
                string addOnText = string.Empty;
                // Maps the error code to a popup title and an extra line, and shows them over this
                // state so the user can retry.
                GetErrorText( info.errorCode, out errorText, out addOnText );
                m_GuiFSM.ActivateStateAsPopup( new GuiInformationPopup( errorText, addOnText ), this );
            }
        }

        private void OnUpdateResponse( ZennetroServices.ResponseInfo info )
        {
            if ( info.status == ZennetroServices.ResponseStatus.OK )
            {
                // The body is cast to a list of Hashtable entries. Each entry whose platformName
                // matches the running platform overwrites m_ServerVersion, so the last match wins.
                ArrayList resultList = (ArrayList)info.body;
                foreach ( Hashtable item in resultList )
                {
                    switch ( Application.platform )
                    {
                        case RuntimePlatform.OSXEditor:
                        case RuntimePlatform.OSXPlayer:
                            if ( (string)item["platformName"] == "OSX" )
                            {
                                m_ServerVersion = (string)item["version"];
                            }
                            break;
                        case RuntimePlatform.WindowsEditor:
                        case RuntimePlatform.WindowsPlayer:
                            if ( (string)item["platformName"] == "Windows" )
                            {
                                m_ServerVersion = (string)item["version"];
                            }
                            break;
                        case RuntimePlatform.LinuxPlayer:
                            if ( (string)item["platformName"] == "Linux" )
                            {
                                m_ServerVersion = (string)item["version"];
                            }
                            break;
                        // An unhandled platform logs once per entry and leaves m_ServerVersion
                        // unchanged.
                        default:
                            Logger.Log( "Error", "Plateform not managed! - " + Application.platform );
                            break;
                    }
                }

                // With saved credentials there is no activation call: the view goes straight to
                // Splash plus the version check.
                if ( DebugComponent_Account.SkipActivateAccount || m_TokenValidated == true )
                {
                    m_GuiFSM.ChangeMasterView( new Splash(), true );

                    float serverVersion = 0.0f;
                    float.TryParse( m_ServerVersion, out serverVersion );
                    float currentApplicationVersion = 0.0f;
                    const string VERSION = "1.3";
                    float.TryParse( VERSION, out currentApplicationVersion );
                    if ( serverVersion > currentApplicationVersion )
                    {
                        GuiState goToShopState = new GuiGoToShopPopUp( "NewVersion", string.Empty );
                        m_GuiFSM.ActivateStateAsPopup( goToShopState, null );
                    }
                }
                else
                {
                    // New credentials must still be activated, and ActivateProductResponse
                    // finishes the flow.
                    DisplayWaitText();
                    ZennetroServices.ActivateProduct( ActivateProductResponse );
                }
            }
            else
            {
                Logger.Log( "Warning", "OnUpdateResponse info.error=" + info.errorCode + " - info.status=" + info.status );

                string errorText = string.Empty;
                string addOnText = string.Empty;
                GetErrorText( info.errorCode, out errorText, out addOnText );

                // A failed version query is not fatal. Saved-credential users go to Splash, and
                // new users still go on to activation, without a version check.
                if ( DebugComponent_Account.SkipActivateAccount || m_TokenValidated == true )
                {
                    HideWaitText();
                    m_GuiFSM.ChangeMasterView( new Splash(), true );
                }
                else
                {
                    ZennetroServices.ActivateProduct( ActivateProductResponse );

                }
            }
        }

        private void OnDeactivateProduct( ZennetroServices.ResponseInfo info )
        {
            if ( info.status == ZennetroServices.ResponseStatus.OK )
            {
                // Clearing all three entries makes Enter's check fail next time, so the sign-in
                // form is shown again.
                PlayerPrefs.DeleteKey( TokenKeyString );
                PlayerPrefs.DeleteKey( LiamKeyString );
                PlayerPrefs.DeleteKey( SnowmanKeyString );

                m_GuiFSM.ChangeMasterView( new ZennetroView( false ), true );
                Logger.Log( "Warning", "Success OnDeactivateProduct OK info.error=" + info.errorCode + " - info.status=" + info.status );

            }
            else
            {
                Logger.Log( "Warning", "OnDeactivateProduct info.error=" + info.errorCode + " - info.status=" + info.status );

                HideWaitText();
                string errorText = string.Empty;
                string addOnText = string.Empty;
                GetErrorText( info.errorCode, out errorText, out addOnText );
                m_GuiFSM.ActivateStateAsPopup( new GuiInformationPopup( errorText, addOnText ), this );
            }
        }

        private void GetErrorText( string errorCode, out string errorText, out string addOnText )
        {
            // Every case below, including default, overwrites both values, so these initial values
            // only satisfy the out-parameter rule.
            errorText = "UnknownError";
            addOnText = " UnknownError";

            switch ( errorCode )
            {
                case "invalid_user_or_password":
                    errorText = "ErrorOccurs";
                    addOnText = " " + Localization.GetLocalizedText( "InvalidMailOrPass" );
                    break;
                case "product_not_owned_by_user":
                    errorText = "ProductNotOwnedByUser";
                    addOnText = " " + Localization.GetLocalizedText( string.Empty );
                    break;
                case "max_activations_reached":
                    errorText = "MaxActivationsReached";
                    addOnText = " " + Localization.GetLocalizedText( string.Empty );
                    break;
                case "internal_server_error":
                    errorText = "ErrorOccurs";
                    addOnText = " " + Localization.GetLocalizedText( string.Empty );
                    break;
                // Unknown codes are shown raw as the extra line, without the leading space the
                // known codes get.
                default:
                    errorText = "ErrorOccurs";
                    addOnText = errorCode;
                    break;
            }
            Logger.Log( "Warning", "errorLocalizedText:" + errorText + " - errorAddOnText:" + addOnText );
        }

        private void TryLogIn()
        {
            string _email = null;
            string _password = null;
            // The credentials come from one of three sources: debug constants, saved entries or
            // the form's text inputs.
            if ( DebugComponent_Account.SkipActivateAccount )
            {
                _email = "debug@store.example";
                _password = "PASSWORD_PLACEHOLDER";
            }
            else if ( m_TokenValidated == true )
            { //force the validation of the token in the good way so no need to continue
                // The fallback strings are used only if an entry is missing. Enter checked
                // LiamKeyString, but not SnowmanKeyString.
                _email = PlayerPrefs.GetString( LiamKeyString, "NoEmailFoundedInSAve" );
                _password = PlayerPrefs.GetString( SnowmanKeyString, "NoPasswordFoundedInSAve" );
                ZennetroServices.SetUser( _email, _password );
                DisplayWaitText();
                m_InternetErrorShown = false;
                ZennetroServices.GetLastVersion( OnUpdateResponse );
                // Returns early so the saved entries are not rewritten with the same values.
                return;
            } 
            else
            {
                // A value stays null when its input is missing or empty.
                List<GameObject> inputList = new List<GameObject>( GetTextInputs() );
                foreach ( GameObject inputGo in inputList )
                {
                    if ( inputGo.name.Contains( "Password" ) )
                    {
                        tk2dUITextInput textInput = inputGo.GetComponent<tk2dUITextInput>();
                        if ( textInput != null && textInput.Text.Length > 0 )
                        {
                            _password = textInput.Text;
                        }
                    }
                    if ( inputGo.name.Contains( "EMail" ) )
                    {
                        tk2dUITextInput textInput = inputGo.GetComponent<tk2dUITextInput>();
                        if ( textInput != null && textInput.Text.Length > 0 )
                        {
                            _email = textInput.Text;
                        }
                    }
                }
            }
            // Saved here so OnFirstUpdate can prefill the form next time, and so Enter's check can
            // see the LiamKeyString entry.
            PlayerPrefs.SetString( LiamKeyString, _email );
            PlayerPrefs.SetString( SnowmanKeyString, _password );
            ZennetroServices.SetUser( _email, _password );
            DisplayWaitText();
            ZennetroServices.GetLastVersion( OnUpdateResponse );
        }

        public void ConnectToZennetro()
        {
            // Only arms the flag. The actual test and login happen in the following Update calls.
            DisplayWaitText();
            m_ConnectionRequired = true;
        }

        public void DeactivateProduct()
        {
            DisplayWaitText();

            string _email = string.Empty;
            string _password = string.Empty;
            // Uses the saved entries rather than the form, falling back to empty strings.
            _email = PlayerPrefs.GetString( LiamKeyString, _email );
            _password = PlayerPrefs.GetString( SnowmanKeyString, _password );
            ZennetroServices.SetUser( _email, _password );
            ZennetroServices.DeactivateProduct( OnDeactivateProduct );
        }

        public void DisplayWaitText()
        {
            m_GuiFSM.ActivateStateAsPopup( new GuiWaitPopup( "PleaseWait", string.Empty ), this );
        }

        private void HideWaitText()
        {
            GuiState waitState = m_GuiFSM.GetState( "GuiWaitPopup" );
            // Closes the popup only when the wait popup is on top, so another popup stacked above
            // it is not dismissed.
            if ( waitState == m_GuiFSM.GetCurrentState() )
            {
                m_GuiFSM.DeactiveCurrentState();
            }
        }

        #endregion Zennetro Methods

        #region Members and properties

        private const string TokenKeyString = "local_settings";
        private const string LiamKeyString = "liam";
        private const string SnowmanKeyString = "snowman";

        /// <summary>
        /// Consumed by the next Network.TestConnection call and then reset in Update.
        /// </summary>
        private bool m_ForceTryConnexion;
        private bool m_ConnectionRequired;
        private ConnectionTesterStatus m_ConnectionTesterStatus = ConnectionTesterStatus.Undetermined;

        /// <summary>
        /// A non-numeric placeholder, so the version comparison yields 0 until the server supplies
        /// a version.
        /// </summary>
        private string m_ServerVersion = "noVersionFound";

        /// <summary>
        /// Set once and never reset, so each instance sends at most one deactivation request.
        /// </summary>
        private bool m_hasDeactivate;

        private bool m_TokenValidated;
        private bool m_ComeFromeDeactivateCall;
        private bool m_InternetErrorShown = false;

        ZennetroTools m_ZennetroTools;
        #endregion Members and properties
    }
}
