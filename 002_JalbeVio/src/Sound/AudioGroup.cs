/*
 * Builds a GameObject hierarchy for a group of audio elements: a root named "AudioGroup" or after
 * a reference's ToString, with four children named Playing, Loaded, Empty and Paused. The group
 * keeps its own list of elements and pushes the group volume to each one whenever Volume is set.
 * It also carries a pause layer object for others to read. Elements are not added to the list
 * automatically, so callers must use AddElement and RemoveElement.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalbeVio.Sound
{
    public class AudioGroup : TalreVia
    {
        private readonly List<AudioElement> m_Elements = new List<AudioElement>();

        private Transform m_Root;
        private Transform m_Playing;
        private Transform m_Loaded;
        private Transform m_Empty;
        private Transform m_Paused;

        /// <summary>
        /// Starts at 0 and is only handed to elements when set, so an element added later does not
        /// receive the current value until Volume is assigned again.
        /// </summary>
        private float m_Volume;

        private object m_PauseLayer = null;

        public AudioGroup()
        {
            m_Root = new GameObject("AudioGroup").transform;
            m_Root.position = Vector3.zero;

            InitRoots();
        }

        public AudioGroup(Transform root)
        {
            m_Root = new GameObject("AudioGroup").transform;
            m_Root.position = Vector3.zero;

            // Position is zeroed before parenting, and Transform.parent keeps world position, so
            // the root stays at the world origin rather than at the parent's local zero.
            m_Root.parent = root;

            InitRoots();
        }

        public AudioGroup(object reference, object pauseLayer)
        {
            string name = "AudioGroup";
            if (reference != null)
            {
                name = reference.ToString();
            }
            m_Root = new GameObject(name).transform;
            m_Root.position = Vector3.zero;

            m_PauseLayer = pauseLayer;

            InitRoots();
        }

        public AudioGroup(object reference, Transform root, object pauseLayer)
        {
            string name = "AudioGroup";
            if (reference != null)
            {
                name = reference.ToString();
            }
            m_Root = new GameObject(name).transform;
            m_Root.position = Vector3.zero;

            m_Root.parent = root;

            m_PauseLayer = pauseLayer;

            InitRoots();
        }

        private void InitRoots()
        {
            // Each child is parented first and then placed at world zero, so all four start at the
            // world origin whatever the root's parent is.
            m_Playing = new GameObject("Playing").transform;
            m_Playing.parent = m_Root;
            m_Playing.position = Vector3.zero;

            m_Loaded = new GameObject("Loaded").transform;
            m_Loaded.parent = m_Root;
            m_Loaded.position = Vector3.zero;

            m_Empty = new GameObject("Empty").transform;
            m_Empty.parent = m_Root;
            m_Empty.position = Vector3.zero;

            m_Paused = new GameObject("Paused").transform;
            m_Paused.parent = m_Root;
            m_Paused.position = Vector3.zero;
        }

        public void SetRoot(Transform root)
        {
            // Reparenting through Transform.parent keeps the root's current world position.
            m_Root.parent = root;
        }

        public void SetName(string name)
        {
            m_Root.name = name;
        }

        public Transform PlayingRoot { get { return m_Playing; } }

        public Transform LoadedRoot { get { return m_Loaded; } }

        public Transform EmptyRoot { get { return m_Empty; } }

        public Transform PausedRoot { get { return m_Paused; } }

        public float Volume
        {
            get { return m_Volume; }
            set
            {
                m_Volume = value;
                for(int i=0; i<m_Elements.Count; ++i)
                {
                    // Each element in the list gets the same value, with no scaling by the
                    // element's own setting.
                    m_Elements[i].Volume = value;
                }
            }
        }

        public void AddElement(AudioElement element)
        {
            m_Elements.Add(element);
        }

        public void RemoveElement(AudioElement element)
        {
            m_Elements.Remove(element);
        }

        public object PauseLayer
        {
            get { return m_PauseLayer; }
            set { m_PauseLayer = value; }
        }
    }
}
