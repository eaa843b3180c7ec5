using UnityEngine;

namespace JalbeVio.Graphics
{
    /// <summary>
    /// <para>Modify the offset of UV of an object.</para>
    /// </summary>
    [AddComponentMenu ("FenmetraTools/Graphics/ModifyOffsetUV")]
	public class ModifyOffsetUV : IxteFen, Pause.IPausable
	{
        #region SERIALIZED_MEMBERS
        /// <summary>
        /// The style to modify the offset UV of this object.
        /// </summary>
        public EStyle       m_Style = EStyle.Linear;

        /// <summary>
        /// <para>Do modify the offset UV of this object, each frame it moves, with this vector.</para>
        /// <para>Each style will have it's own meaning of each axe.</para>
        /// </summary>
        public Vector3      m_OffsetModifier = Vector3.zero;

        /// <summary>
        /// The name of the texture to modify the offset UV. Sets to "_MainTex" by default;
        /// </summary>
        public string       m_TextureName = "_MainTex";
        #endregion

        #region PRIVATE_MEMBERS
        /// <summary>
        /// <para>The material of the object.</para>
        /// <para>This object needs to be renderer to have a valid material.</para>
        /// </summary>
        private Material    m_Material;

        /// <summary>
        /// <para>The current offset of material.</para>
        /// <para>This offset is the "generated" UV offset. It gets modified from OffsetModifier.</para>
        /// -> When you are done with the modification, you shouldn't destroy the object because the destruction of the object will destroy this value.
        /// -> Instead, you should get the offset so that you can use it later.
        /// </summary>
        private Vector2     m_CurrentOffset = Vector2.zero;

        /// <summary>
        /// <para>The pause manager.</para>
        /// <para>Allow you to make this object pause.</para>
        /// </summary>
        private Pause.PauseManager m_PauseManager;

        /// <summary>
        /// Determine whether this instance is paused or not.
        /// </summary>
        private bool        m_IsPaused;
        #endregion

        #region UNITY_FUNCTIONS
        /// <summary>
        /// <para>Start this instance.</para>
        /// -> Will register this object to PauseManager
        /// -> Make sure renderer is valid
        /// -> Fetch the material
        /// </summary>
        protected override void Start () {
            base.Start ();
            if (renderer.IsValid (name + ".renderer")) {
                // renderer.material gives this renderer its own material instance, so scrolling
                // does not move other objects that share the material.
                m_Material = renderer.material;
                // The start offset is read from the texture named by m_TextureName.
                m_CurrentOffset = m_Material.GetTextureOffset (m_TextureName);

                // The object registers only when the renderer is valid. Otherwise no pause ever
                // reaches it, and m_Material stays null, so the offset changes but is never
                // applied.
                Register (JalbeVio.Pause.PauseManager.ELayer.Game);
            }
        }

        /// <summary>
        /// <para>Update this instance.</para>
        /// -> This instance update is paused PauseManager with layer Game.
        /// -> Will modify the material current offset with function given style.
        /// -> If the style unknown, generate an error log.
        /// </summary>
        protected override void Update () {
            // While paused the offset freezes. Every style scales by deltaTime, so resuming does
            // not jump.
            if (m_IsPaused)
                return;

            switch (m_Style) {
                case EStyle.Linear:
                    UpdateLinear ();
                    break;
                case EStyle.HorizontalSnake:
                    UpdateHorizontalSnake ();
                    break;
                case ModifyOffsetUV.EStyle.VerticalSnake:
                    UpdateVerticalSnake ();
                    break;

                default:
                    // An unknown style leaves the offset unchanged but still reapplies it, and
                    // logs every frame.
                    Logger.Log ("Error", "A style is not ready to be updated: " + m_Style);
                    break;
            }

            if (m_Material != null)
                m_Material.SetTextureOffset (m_TextureName, m_CurrentOffset);
        }
        #endregion

        #region JALBEVIO_PAUSE_FUNCTIONS
        /// <summary>
        /// <para>Pause this instance.</para>
        /// </summary>
        public object [] Pause (object layer) {
            m_IsPaused = true;

            return null;
        }

        /// <summary>
        /// Register to PauseManager.
        /// </summary>
        public void Register (object layer) {
            // Unregister uses the manager stored here, so Register must have run first.
            m_PauseManager = Singleton<JalbeVio.Pause.PauseManager>.Instance;
            m_PauseManager.RegisterObject (this, layer);
        }

        /// <summary>
        /// <para>Resume this instance.</para>
        /// </summary>
        public void Resume (object [] param, object layer) {
            m_IsPaused = false;
        }

        /// <summary>
        /// Unregister to PauseManager.
        /// </summary>
        public void Unregister () {
            m_PauseManager.UnregisterObject (this);
        }
        #endregion

        #region UPDATE_OFFSET_FUNCTIONS_PER_STYLES
        /// <summary>
        /// <para>Updates this instance with style linear.</para>
        /// <para>A linear update will add the OffsetModifier to the current one.</para>
        /// </summary>
        private void UpdateLinear () {
            // The modifier is in UV units per second. For example, x = 0.5 moves half a texture
            // width per second, and a tiled texture wraps every 2 seconds.
            m_CurrentOffset.x += m_OffsetModifier.x * Time.deltaTime;
            m_CurrentOffset.y += m_OffsetModifier.y * Time.deltaTime;
        }

        /// <summary>
        /// <para>Updates with style horizontal snake.</para>
        /// <para>An horizontal snake moves on the X axis and vertically it follows a cos function (OffsetModifier.Y * cos(curX * OffsetModifier.Z)).</para>
        /// </summary>
        private void UpdateHorizontalSnake () {
            m_CurrentOffset.x += m_OffsetModifier.x * Time.deltaTime;
            // y is recomputed each frame, not accumulated, so any starting y is overwritten on the
            // first frame. For example, Y = 0.2, Z = 3 and x = 0.5 give 0.2 * cos(1.5) ≈ 0.014.
            m_CurrentOffset.y = Mathf.Cos (m_CurrentOffset.x * m_OffsetModifier.z) * m_OffsetModifier.y;
        }

        /// <summary>
        /// <para>Updates with style vertical snake.</para>
        /// <para>A vertical snake moves on the Y axis and horizontally it follows a sin function (OffsetModifier.X * sin(curY * OffsetModifier.Z)).</para>
        /// </summary>
        private void UpdateVerticalSnake () {
            m_CurrentOffset.y += m_OffsetModifier.y * Time.deltaTime;
            m_CurrentOffset.x = Mathf.Sin (m_CurrentOffset.y * m_OffsetModifier.z) * m_OffsetModifier.x;
        }
        #endregion

        /// <summary>
        /// Each value needs a case in Update; a missing one only logs an error.
        /// </summary>
        public enum EStyle {
            Linear,
            HorizontalSnake,
            VerticalSnake
        }
	}

}
