/*
 * Holds one entry of per-node settings: a prefix, a suffix, a modifier callback taking a Transform
 * and those two strings, a target node, a priority and a breaker flag. The class only stores these
 * values and never invokes the callback. CompareTo orders entries by Priority ascending, so
 * sorting a List<ObjectProps> puts lower priorities first.
 */
using UnityEngine;
using System;

namespace JalbeVio
{
    [Serializable]
    public class ObjectProps : TalreVia, IComparable<ObjectProps>
    {
        public delegate void ObjectPropModifier(Transform node, string prefix, string suffix);
        /// <summary>
        /// Defaults to -1, so entries with no assigned priority sort ahead of any non-negative one.
        /// </summary>
        private int                 m_Priority  = -1;
        private string              m_Prefix    = "";
        /// <summary>
        /// Unlike Prefix, which defaults to empty, Suffix stays null unless it is set.
        /// </summary>
        private string              m_Suffix    = null;
        private ObjectPropModifier  m_Modifier;
        private Transform           m_Node;
        private bool                m_IsBreaker = false;

        public ObjectProps() {}
        public ObjectProps(string prefix, string suffix, ObjectPropModifier modifier) 
        { 
            m_Prefix    = prefix;
            m_Suffix    = suffix;
            m_Modifier  = modifier; 
        }

        public int                  Priority    {   get { return m_Priority; }      set { m_Priority = value;    } }
        public string               Prefix      {   get { return m_Prefix; }        }
        public ObjectPropModifier   Modifier    {   get { return m_Modifier; }      }
        public Transform            Node        {   get { return m_Node; }          set { m_Node = value; }         }
        public string               Suffix      {   get { return m_Suffix; }        set { m_Suffix = value; }       }
        public bool                 IsBreaker   {   get { return m_IsBreaker; }     set { m_IsBreaker = value; }    }

        /// <summary>
        /// A null other throws, because its field is read directly.
        /// </summary>
        public int CompareTo (ObjectProps other)
        {
            return m_Priority.CompareTo(other.m_Priority);
        }
    }
}
