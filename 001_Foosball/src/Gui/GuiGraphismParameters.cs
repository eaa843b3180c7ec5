/*
 * Presents the graphics options (post-processing, vertical sync, quality level, resolution,
 * fullscreen) as scrolling lists in a GUI state, loads their values from the save manager, and
 * writes and applies them when the state is validated. LoadItemsFromSave first builds the
 * resolution entries from Screen.resolutions, then sets every list to its saved value and records
 * that value in the private fields. StateValuesModified compares the lists' current main items
 * against those fields. Each setting is read from the name of a list's main item: the text before
 * the first underscore is a number, and resolution items carry "WIDTHxHEIGHT" after it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Gui
{
    /// this class defines the graphics parameters state
    public class GuiGraphismParameters : GuiState
	{
		#region Public methods

        /// <summary>
        /// constructor
        /// </summary>
		public GuiGraphismParameters()
			: base( "GuiGraphismParameters" )
		{
		}

        /// <summary>
        /// Valid parameters override
        /// </summary>
        /// <returns></returns>
        public override bool ValidParameters()
        {
            // Settings are saved and applied only when the base state accepts validation, so a
            // rejected validation leaves the save data and the screen untouched.
            bool lValid = base.ValidParameters();

            //If we allows to validate, we apply settings
            if ( lValid == true )
                ApplyGameSettings();

            return ( lValid );
        }

        #endregion

		#region State Stuff

        /// <summary>
        /// Runs the setup in a fixed order and records the saved values as the baseline that
        /// StateValuesModified compares against.
        /// </summary>
        protected override void LoadItemsFromSave()
        {
            // Must run before LoadResolutionFromSave, because the resolution items only get their
            // "index_WxH" names here and the saved resolution is matched against them.
            PopulateResolutions();

            LoadPostProcessFromSave();
            LoadVSyncFromSave();
            LoadQualityFromSave();
            // Fullscreen is loaded before resolution is applied anywhere, because
            // SaveAndApplyResolution passes m_FullScreen to Screen.SetResolution.
            LoadFullScreenFromSave();
            LoadResolutionFromSave();
        }

        /// <summary>
        /// We need to override the Confirm function to deactive the UI.
        /// This allow that the player can save the game directly, for example.
        /// </summary>
        public override void ConfirmFunction()
        {
            //We call the base::ConfirmFunction
            base.ConfirmFunction();

            //We deactive the current state
            m_GuiFSM.DeactiveCurrentState( false );
        }

        /// <summary>
        /// Reads every list's current selection the same way the SaveAndApply methods do, then
        /// returns true if any of them differs from the value loaded from save.
        /// </summary>
        public override bool StateValuesModified()
        {
            bool PostProcess = false;
            // The loop iterates over a copy of the scroll lists and does not stop at the first
            // match, so if two lists share this name the last one found wins.
            foreach ( GameObject lGameObject in new List<GameObject>( GetScrollLists() ) )
            {
                if ( lGameObject.name == "Button_ScrollingPostProcess" )
                {
                    ScrollingListScript lList = lGameObject.GetComponent<ScrollingListScript>();
                    if ( lList != null )
                    {
                        // Only the prefix "0" counts as true; any other prefix, or no matching
                        // list, leaves the value false.
                        PostProcess = lList.MainItem.name.Split( '_' )[0] == 0.ToString() ? true : false;
                    }
                }
            }

            bool VSync = false;
            foreach ( GameObject lGameObject in new List<GameObject>( GetScrollLists() ) )
            {
                if ( lGameObject.name == "Button_ScrollingVSync" )
                {
                    ScrollingListScript lList = lGameObject.GetComponent<ScrollingListScript>();
                    if ( lList != null )
                    {
                        VSync = lList.MainItem.name.Split( '_' )[0] == 0.ToString() ? true : false;
                    }
                }
            }

            int Quality = 0;
            foreach ( GameObject lGameObject in new List<GameObject>( GetScrollLists() ) )
            {
                if ( lGameObject.name == "Button_ScrollingQuality" )
                {
                    ScrollingListScript lList = lGameObject.GetComponent<ScrollingListScript>();
                    if ( lList != null )
                    {
                        // Int32.Parse throws if the prefix is not an integer, so every quality
                        // item name must start with a number.
                        Quality = Int32.Parse( lList.MainItem.name.Split( '_' )[0] );
                    }
                }
            }

            string Resolution = string.Empty;
            foreach ( GameObject lGameObject in new List<GameObject>( GetScrollLists() ) )
            {
                if ( lGameObject.name == "Button_ScrollingResolution" )
                {
                    ScrollingListScript lList = lGameObject.GetComponent<ScrollingListScript>();
                    if ( lList != null )
                    {
                        // Takes the text after the first underscore, e.g. "2_1280x720" gives
                        // "1280x720". This matches m_Resolution because PopulateResolutions writes
                        // a lowercase "x" and the saved value is lowercased on load.
                        Resolution = lList.MainItem.name.Split( '_' )[1];
                    }
                }
            }

            bool FullScreen = false;
            foreach ( GameObject lGameObject in new List<GameObject>( GetScrollLists() ) )
            {
                if ( lGameObject.name == "Button_ScrollingFullscreen" )
                {
                    ScrollingListScript lList = lGameObject.GetComponent<ScrollingListScript>();
                    if ( lList != null )
                    {
                        FullScreen = lList.MainItem.name.Split( '_' )[0] == 0.ToString() ? true : false;
                    }
                }
            }

            //we check at least one variable was changed
            if ( PostProcess != m_PostProcess ||
                 VSync != m_VSync ||
                 Quality != m_Quality ||
                 m_Resolution != Resolution ||
                 FullScreen != m_FullScreen )
            {
                return ( true );
            }

            return ( false );
        }

        /// <summary>
        /// The five settings are each read from the GUI, stored under their own save key and
        /// applied in this order. Each step calls WriteSaves itself, so the save is written five
        /// times.
        /// </summary>
        private void ApplyGameSettings()
        {
            SaveAndApplyPostProcess();
            SaveAndApplyVSync();
            SaveAndApplyQuality();
            // Runs before SaveAndApplyFullScreen, so the resolution change uses the fullscreen
            // flag from the last load rather than the one just selected.
            SaveAndApplyResolution();
            SaveAndApplyFullScreen();
        }

        /// <summary>
        /// Reads the post-process choice, saves it under "PostProcess" and enables or disables the
        /// bloom and depth-of-field components on the 3D camera to match.
        /// </summary>
        private void SaveAndApplyPostProcess()
        {
            // Read Value in GUI
            bool PostProcess = false;
            foreach ( GameObject lGameObject in new List<GameObject>( GetScrollLists() ) )
            {
                if ( lGameObject.name == "Button_ScrollingPostProcess" )
                {
                    ScrollingListScript lList = lGameObject.GetComponent<ScrollingListScript>();
                    if ( lList != null )
                    {
                        PostProcess = lList.MainItem.name.Split( '_' )[0] == 0.ToString() ? true : false;
                    }
                }
            }

            // Save it
            m_SaveManager.SetValue( "PostProcess", PostProcess );
            m_SaveManager.WriteSaves();

            // Apply it
            JalbeVio.CameraManager lCameraManager = null;
            // Fetches the camera manager through its singleton; if none is returned the value is
            // still saved but nothing is applied.
            JalbeVio.Singleton<JalbeVio.CameraManager>.GetInstance( ref lCameraManager );
            if ( lCameraManager != null )
            {
                {
                    // Each effect is optional on the camera; a missing component is skipped
                    // without affecting the other.
                    Bloom lBloomEffect = lCameraManager.Camera3D.GetComponent<Bloom>();
                    if ( lBloomEffect != null )
                    {
                        lBloomEffect.enabled = PostProcess;
                    }
                }

                {
                    DepthOfField34 lDepthOfField34 = lCameraManager.Camera3D.GetComponent<DepthOfField34>();
                    if ( lDepthOfField34 != null )
                    {
                        lDepthOfField34.enabled = PostProcess;
                    }
                }
            }
        }

        /// <summary>
        /// Saves the VSync choice under "VSync" and maps it to Unity's vSyncCount, where 1 syncs to
        /// every vertical blank and 0 turns syncing off.
        /// </summary>
        private void SaveAndApplyVSync()
        {
            // Read Value in GUI
            bool VSync = false;
            foreach ( GameObject lGameObject in new List<GameObject>( GetScrollLists() ) )
            {
                if ( lGameObject.name == "Button_ScrollingVSync" )
                {
                    ScrollingListScript lList = lGameObject.GetComponent<ScrollingListScript>();
                    if ( lList != null )
                    {
                        VSync = lList.MainItem.name.Split( '_' )[0] == 0.ToString() ? true : false;
                    }
                }
            }

            // Save it
            m_SaveManager.SetValue( "VSync", VSync );
            m_SaveManager.WriteSaves();

            // Apply it
            QualitySettings.vSyncCount = VSync == true ? 1 : 0;
        }

        /// <summary>
        /// Saves the numeric prefix of the selected quality item under "Quality" and passes it
        /// straight to QualitySettings.SetQualityLevel as an index into the project's quality
        /// levels.
        /// </summary>
        private void SaveAndApplyQuality()
        {
            // Read Value in GUI
            int Quality = 0;
            foreach ( GameObject lGameObject in new List<GameObject>( GetScrollLists() ) )
            {
                if ( lGameObject.name == "Button_ScrollingQuality" )
                {
                    ScrollingListScript lList = lGameObject.GetComponent<ScrollingListScript>();
                    if ( lList != null )
                    {
                        Quality = Int32.Parse( lList.MainItem.name.Split( '_' )[0] );
                    }
                }
            }

            // Save it
            m_SaveManager.SetValue( "Quality", Quality );
            m_SaveManager.WriteSaves();

            // Apply it
            QualitySettings.SetQualityLevel( Quality );
        }

        /// <summary>
        /// Saves the "WIDTHxHEIGHT" text under "Resolution", then splits it on 'x' to get the
        /// numbers to apply, e.g. "1280x720" gives width 1280 and height 720.
        /// </summary>
        private void SaveAndApplyResolution()
        {
            // Read Value in GUI
            string Resolution = string.Empty;
            foreach ( GameObject lGameObject in new List<GameObject>( GetScrollLists() ) )
            {
                if ( lGameObject.name == "Button_ScrollingResolution" )
                {
                    ScrollingListScript lList = lGameObject.GetComponent<ScrollingListScript>();
                    if ( lList != null )
                    {
                        Resolution = lList.MainItem.name.Split( '_' )[1];
                    }
                }
            }

            // Save it
            m_SaveManager.SetValue( "Resolution", Resolution );
            m_SaveManager.WriteSaves();

            // Apply it
            int lWidth = 640;
            int lHeight = 480;
            // A parse failure is only logged; execution continues with whatever value TryParse
            // produced.
            if ( Int32.TryParse( Resolution.Split( 'x' )[0], out lWidth ) == false )
            {
                Debug.LogError( "Couldn't parse saved resolution Width" );
            }

            if ( Int32.TryParse( Resolution.Split( 'x' )[1], out lHeight ) == false )
            {
                Debug.LogError( "Couldn't parse saved resolution Height" );
            }

            // The request is compared against Screen.currentResolution, and SetResolution is only
            // called when width or height differs from it.
            if ( Screen.currentResolution.width != lWidth || Screen.currentResolution.height != lHeight )
            {
                try
                {
                    // Passes m_FullScreen, the value loaded from save, because the new fullscreen
                    // choice is only applied afterwards in ApplyGameSettings.
                    Screen.SetResolution( lWidth, lHeight, m_FullScreen );
                }
                catch ( Exception e )
                {
                    Debug.LogError( "Error when setting resolution: " + e.Message );
                }
            }
        }

        /// <summary>
        /// Saves the fullscreen choice under "FullScreen" and switches the display mode only when
        /// it differs from the current Screen.fullScreen.
        /// </summary>
        private void SaveAndApplyFullScreen()
        {
            // Read Value in GUI
            bool FullScreen = false;
            foreach ( GameObject lGameObject in new List<GameObject>( GetScrollLists() ) )
            {
                if ( lGameObject.name == "Button_ScrollingFullscreen" )
                {
                    ScrollingListScript lList = lGameObject.GetComponent<ScrollingListScript>();
                    if ( lList != null )
                    {
                        FullScreen = lList.MainItem.name.Split( '_' )[0] == 0.ToString() ? true : false;
                    }
                }
            }

            // Save it
            m_SaveManager.SetValue( "FullScreen", FullScreen );
            m_SaveManager.WriteSaves();

            // Apply it
            if ( FullScreen != Screen.fullScreen )
            {
                Screen.fullScreen = FullScreen;
            }
        }

        /// <summary>
        /// Sets the post-process list to "On" or "Off" from the saved flag and stores the flag as
        /// the baseline for change detection.
        /// </summary>
        private void LoadPostProcessFromSave()
        {
            foreach ( GameObject lGameObject in new List<GameObject>( GetScrollLists() ) )
            {
                if ( lGameObject.name == "Button_ScrollingPostProcess" )
                {
                    ScrollingListScript lList = lGameObject.GetComponent<ScrollingListScript>();
                    if ( lList != null )
                    {
                        // The unboxing cast requires the saved value to be a bool; any other
                        // stored type throws here.
                        bool Value = (bool)m_SaveManager.GetValue( "PostProcess" );
                        m_PostProcess = Value;

                        string lReturn = Value == true ? "On" : "Off";
                        lList.InstantChangeMainItem( lReturn );
                    }
                }
            }
        }

        private void LoadVSyncFromSave()
        {
            foreach ( GameObject lGameObject in new List<GameObject>( GetScrollLists() ) )
            {
                if ( lGameObject.name == "Button_ScrollingVSync" )
                {
                    ScrollingListScript lList = lGameObject.GetComponent<ScrollingListScript>();
                    if ( lList != null )
                    {
                        bool Value = (bool)m_SaveManager.GetValue( "VSync" );
                        m_VSync = Value;

                        string lReturn = Value == true ? "On" : "Off";
                        lList.InstantChangeMainItem( lReturn );
                    }
                }
            }
        }

        private void LoadQualityFromSave()
        {
            foreach ( GameObject lGameObject in new List<GameObject>( GetScrollLists() ) )
            {
                if ( lGameObject.name == "Button_ScrollingQuality" )
                {
                    ScrollingListScript lList = lGameObject.GetComponent<ScrollingListScript>();
                    if ( lList != null )
                    {
                        // The saved quality index is kept as the baseline even when it falls
                        // outside 0 to 3.
                        int Value = (int)m_SaveManager.GetValue( "Quality" );
                        m_Quality = Value;

                        string lReturn = "QBeautiful";
                        switch ( Value )
                        {
                            case 0: lReturn = "QFast"; break;
                            case 1: lReturn = "QGood"; break;
                            case 2: lReturn = "QBeautiful"; break;
                            case 3: lReturn = "QFantastic"; break;
                            // Any index other than 0 to 3 shows "QBeautiful" in the list, while
                            // m_Quality keeps the raw saved value.
                            default:
                                lReturn = "QBeautiful"; break;
                        }
                        lList.InstantChangeMainItem( lReturn );
                    }
                }
            }
        }

        /// <summary>
        /// Moves the resolution list to the saved "WIDTHxHEIGHT" text, lowercased so it compares
        /// equal to the names built in PopulateResolutions.
        /// </summary>
        private void LoadResolutionFromSave()
        {
            foreach ( GameObject lGameObject in new List<GameObject>( GetScrollLists() ) )
            {
                if ( lGameObject.name == "Button_ScrollingResolution" )
                {
                    ScrollingListScript lList = lGameObject.GetComponent<ScrollingListScript>();
                    if ( lList != null )
                    {
                        string lString = (string)m_SaveManager.GetValue( "Resolution" );
                        m_Resolution = lString.ToLower();

                        lList.InstantChangeMainItem( m_Resolution );
                    }
                }
            }
        }

        /// <summary>
        /// Sets the fullscreen list to "On" or "Off" from the saved flag and stores the flag in
        /// m_FullScreen, which SaveAndApplyResolution also reads.
        /// </summary>
        private void LoadFullScreenFromSave()
        {
            foreach ( GameObject lGameObject in new List<GameObject>( GetScrollLists() ) )
            {
                if ( lGameObject.name == "Button_ScrollingFullscreen" )
                {
                    ScrollingListScript lList = lGameObject.GetComponent<ScrollingListScript>();
                    if ( lList != null )
                    {
                        bool lBool = (bool)m_SaveManager.GetValue( "FullScreen" );
                        m_FullScreen = lBool;

                        string lReturn = lBool == true ? "On" : "Off";
                        lList.InstantChangeMainItem( lReturn );
                    }
                }
            }
        }

        /// <summary>
        /// Turns the resolution list's template child into one item per entry in
        /// Screen.resolutions, then tells the list's DynamicScrollingList how many items it now
        /// has.
        /// </summary>
        private void PopulateResolutions()
        {
            GameObject lItemMain = null;

            foreach ( GameObject lGameObject in new List<GameObject>( GetScrollLists() ) )
            {
                if ( lGameObject.name == "Button_ScrollingResolution" )
                {
                    lItemMain = lGameObject;
                }
            }

            if ( lItemMain != null )
            {
                List<GameObject> lList = new List<GameObject>();
                GameObject lRef = null;
                foreach ( Transform lTransform in lItemMain.GetComponentsInChildren<Transform>() )
                {
                    // The child named "0_X" is used as the template for every generated item, and
                    // it is also renamed below, so it becomes the first resolution entry.
                    if ( lTransform.gameObject.name == "0_X" )
                        lRef = lTransform.gameObject;
                }

                lList.Add( lRef );
                // The template already supplies one item, so only Length - 1 copies are made; with
                // 3 screen resolutions, two clones are added.
                int lNumberOfChildNeeded = ( Screen.resolutions.Length - 1 );
                float lPosX = lRef.transform.position.x;
                for ( int i = 0; i < lNumberOfChildNeeded; ++i )
                {
                    GameObject lCopy = (GameObject)GameObject.Instantiate( lRef );
                    lCopy.transform.parent = lRef.transform.parent;
                    lCopy.transform.position = lRef.transform.position;
                    lList.Add( lCopy );
                    // Each copy is placed 3.5 units further along x than the previous one, e.g. a
                    // template at x = 0 gives copies at 3.5 and 7.
                    lPosX += 3.5f;
                    Vector3 lPos = lCopy.transform.position;
                    lPos.x = lPosX;
                    lCopy.transform.position = lPos;
                }

                int lIndex = 0;

                foreach ( GameObject lElement in lList )
                {
                    int lCurrentWidth = Screen.resolutions[lIndex].width;
                    int lCurrentHeight = Screen.resolutions[lIndex].height;
                    // Names follow "index_WxH", e.g. "0_800x600"; the index prefix and the text
                    // after the underscore are what the other methods parse.
                    lElement.name = lIndex + "_" +
                        lCurrentWidth + "x" + lCurrentHeight;

                    ++lIndex;
                }

                //set ready anyway !
                DynamicScrollingList lComponent = lItemMain.GetComponent<DynamicScrollingList>();
                if ( lComponent != null )
                {
                    // The item count is set before SetReady and Reset so the list is rebuilt with
                    // the generated items.
                    lComponent.m_ItemsCount = lList.Count;

                    lComponent.SetReady();

                    lComponent.Reset();
                }
            }
        }

    #endregion

		#region Private Members

        /// <summary>
        /// These fields hold the values last loaded from save; StateValuesModified compares the GUI
        /// selection against them.
        /// </summary>
        private bool   m_PostProcess = false;
        private bool   m_VSync = false;
        private int    m_Quality = 0;
        /// <summary>
        /// Stored lowercased so it can be compared directly against the "WIDTHxHEIGHT" text taken
        /// from item names.
        /// </summary>
        private string m_Resolution = string.Empty;
		/// <summary>
		/// Besides serving as a baseline, this flag decides whether Screen.SetResolution is called
		/// in fullscreen or windowed mode.
		/// </summary>
		private bool   m_FullScreen = false;

		#endregion
    }
}
