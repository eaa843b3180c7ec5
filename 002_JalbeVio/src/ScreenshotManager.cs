namespace JalbeVio
{
    using UnityEngine;

    /// <summary>
    /// Renders every camera into one offscreen target and keeps the result in m_Texture, readable
    /// through Texture and GetPNG until the next capture or ClearTextures.
    /// </summary>
    public class ScreenshotManager : ManagerBase<ScreenshotManager> {

        #region STRUCTURE_SINGLETON_CREATOR
        /// <summary>
        /// Prevents constructor from being accessible directly. ScreenshotManager::CreateInstance() is supposed to be called by SingletonCreator.
        /// </summary>
        private ScreenshotManager () {} //prevents from being accessed

        /// <summary>
        /// Meant to be called only by SingletonConstructor
        /// </summary>
        /// <returns>
        /// The instance of ScreenshotManager
        /// </returns>
        public static TalreVia CreateInstance () {
            //fetching instance if already defined
            if (SingletonConstructor.ContainsInstance (typeof (ScreenshotManager)))
                return SingletonConstructor.GetInstanceTable (typeof (ScreenshotManager));

            //if you are in this section, your singleton is NOT defined in SingletonCreator
            if (!SingletonConstructor.ContainsConstructor (typeof (ScreenshotManager))) {
                Logger.Log ("Warning", "ScreenshotManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                SingletonConstructor.PushCreatorTable (typeof (ScreenshotManager), new SingletonConstructor.Construct (CreateInstance));
            }
            // Every call that gets past the instance lookup builds a new object; the constructor
            // is pushed into the table only when it is missing.
            return new ScreenshotManager ();
        }
        #endregion

        #region COMMON_FUNCTIONS
        /// <summary>
        /// Initialize this instance.
        /// </summary>
        public override void Initialize () {
            base.Initialize ();
        }

        /// <summary>
        /// Update this instance.
        /// </summary>
        public override void Update () {
            base.Update ();
        }

        /// <summary>
        /// Shutdown this instance.
        /// </summary>
        public override void Shutdown () {
            base.Shutdown ();
        }

        /// <summary>
        /// Clear this instance.
        /// </summary>
        public override void Clear () {
            base.Clear ();
        }
        #endregion
        
        #region PRIVATE_MEMBERS
        /// <summary>
        /// The texture of the screenshot.
        /// </summary>
        private Texture2D       m_Texture;

        /// <summary>
        /// The renderer.
        /// </summary>
        private RenderTexture   m_Renderer;
        #endregion

        #region PUBLIC_FUNCTIONS
        /// <summary>
        /// Takes an screenshot with screen.
        /// </summary>
        public void TakeScreenshot () {
            TakeScreenshot (Screen.width, Screen.height);
        }

        public void TakeScreenshot (int width, int height) {
            UpdateTextures (width, height);

            // Activate renderTexture
            RenderTexture activeRenderTexture = RenderTexture.active;
            // ReadPixels copies from whatever RenderTexture.active is, so the target must be
            // active before the read; the previous active target is restored afterwards.
            RenderTexture.active = m_Renderer;

            // Redirect cameras into renderTexture
            foreach (Camera cam in Camera.allCameras) {
                // Cameras draw into the shared target in Camera.allCameras order, and each gets
                // its own target back so its normal rendering is unchanged.
                RenderTexture backupTexture = cam.targetTexture;
                cam.targetTexture = m_Renderer;
                cam.Render ();
                cam.targetTexture = backupTexture;
            }

            // Save image from renderTexture
            m_Texture.ReadPixels (new Rect (0, 0, width, height), 0, 0, false);
            // Apply uploads the read pixels so the texture shows them when drawn.
            m_Texture.Apply ();

            // Restore renderTexture
            RenderTexture.active = activeRenderTexture;

            // The render target lives for one capture only. A destroyed Unity object compares
            // equal to null, so UpdateTextures makes a fresh one next time. m_Texture is kept.
            Object.DestroyImmediate (m_Renderer);
        }

        /// <summary>
        /// Clears the textures.
        /// </summary>
        public void ClearTextures () {
            Object.DestroyImmediate (m_Texture);
            Object.DestroyImmediate (m_Renderer);
        }

        /// <summary>
        /// Updates the textures.
        /// </summary>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        private void UpdateTextures (int width, int height) {
            // The texture is reused only when its size matches; any other size gets a new one.
            if (m_Texture == null || m_Texture.width != width || m_Texture.height != height) {
                m_Texture = new Texture2D (width, height, TextureFormat.RGB24, false);
            }

            if (m_Renderer == null || m_Renderer.width != width || m_Renderer.height != height) {
                // The 24-bit depth buffer lets cameras depth-test while drawing into this target.
                m_Renderer = new RenderTexture (width, height, 24);
            }
        }
        #endregion

        #region PUBLIC_PROPERTIES
        /// <summary>
        /// Gets the texture.
        /// </summary>
        /// <value>The texture.</value>
        public Texture2D Texture {
            get {
                return m_Texture;
            }
        }
        #endregion

        #region PUBLIC_FUNCTIONS
        /// <summary>
        /// Returns the PNG.
        /// </summary>
        /// <returns>The PNG.</returns>
        public byte [] GetPNG () {
            // This is null before the first capture and after ClearTextures.
            if (m_Texture == null)
                return null;
            return m_Texture.EncodeToPNG ();
        }
        #endregion
    }
}
