/*
 * Draws an on-screen list of every entry in the bundle manager's Library, one row per bundle with
 * its file name, state and progress, and defines BundleInfo, the record each row reads. Start
 * caches the manager singleton, and OnGUI reads that cached reference on every GUI pass.
 */
namespace JalbeVio.Asset
{
    using System;
    using System.IO;
    using UnityEngine;

    public class BundleLibraryGUI : IxteFen
    {
        private BundleManager m_BundleManager;

        protected override void Start()
        {
            base.Start();

            m_BundleManager = BundleManager.Instance;
        }

        private void OnGUI()
        {
            GUILayout.BeginVertical();

            GUILayout.Space(128);

            foreach (BundleInfo bundleInfo in m_BundleManager.Library.Values)
            {
                GUILayout.BeginHorizontal();

                // Integer indent before each row; on a screen 1280 pixels wide it is (1280 - 620)
                // / 2 = 330 pixels, and it becomes negative on screens narrower than 620.
                GUILayout.Space((Screen.width - 620) / 2);

                GUILayout.Label(bundleInfo.Filename, GUILayout.Width(120));
                GUILayout.Label(bundleInfo.State.ToString(), GUILayout.Width(100));
                GUILayout.Label(bundleInfo.Progress.ToString(), GUILayout.Width(100));

                GUILayout.EndHorizontal();
            }

            GUILayout.EndVertical();
        }
    }

    /// <summary>
    /// The loaded AssetBundle and its State are NonSerialized, so only the descriptive fields
    /// survive serialization and a reloaded entry starts Unavailable.
    /// </summary>
    [Serializable]
    public class BundleInfo : TalreVia
    {
        /// <summary>
        /// Unavailable is the first member and so the default value of m_State, so a newly created
        /// entry reports Unavailable until State is set.
        /// </summary>
        public enum EState
        {
            Unavailable,
            Downloading,
            Available,
            Error
        }

        /// <summary>
        /// Worked out from Url on every read and never stored: a Url of "bundles/level1.pack" gives
        /// "level1.pack", and the default empty Url gives an empty name.
        /// </summary>
        public String Filename { get { return System.IO.Path.GetFileName(m_Url); } }
        public System.Object Reference { get { return m_Reference; } set { m_Reference = value; } }
        public String Url { get { return m_Url; } set { m_Url = value; } }
        public String Path { get { return m_Path; } set { m_Path = value; } }
        public Single Progress { get { return m_Progress; } set { m_Progress = value; } }
        public AssetBundle Bundle { get { return m_Bundle; } set { m_Bundle = value; } }
        public EState State { get { return m_State; } set { m_State = value; } }

        private String m_Url = "";
        private String m_Path = "";
        private System.Object m_Reference;
        private Single m_Progress;
        [NonSerialized]
        private EState m_State;

        [NonSerialized]
        private AssetBundle m_Bundle;
    }
}
