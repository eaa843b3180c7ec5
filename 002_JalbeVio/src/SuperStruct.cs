using System;

namespace JalbeVio
{
    /// <summary>
    /// This is a base class made to define a multiple parameter entity in the least amount of space.
    /// Such entities are sent by events for example.
    /// It uses the lest amount of memory possible to hold arbitrary data.
    /// It also take advantage of the unboxing that happens when declaring the type in a generic function call.
    /// </summary>
    public class SuperStruct : TalreVia
    {
        /// <summary>
        /// Lets an instance be used directly as a condition: it is true when not null.
        /// </summary>
        public static bool operator true(SuperStruct x)
        {
            return !(x == null);
        }

        public static bool operator false(SuperStruct x)
        {
            return x == null;
        }

        // conditional operators
        public static bool operator !(SuperStruct x)
        {
            return x == null;
        }

        public SuperStruct(params object[] items)
        {
            m_Items = items;
        }

        /// <summary>
        /// An out-of-range id gives default(T), but a wrong type throws. Unboxing needs the exact
        /// stored type, so an item stored as 5 (int) fails when read as GetItem&lt;float&gt;.
        /// </summary>
        public T GetItem<T>(int itemId)
        {
            if (itemId >= m_Items.Length || itemId < 0) {
                return default(T);
            }
            return (T) m_Items[itemId];
        }

        /// <summary>
        /// ATTENTION : This function will cause boxing/unboxing
        /// </summary>
        public object GetItem(int itemId)
        {
            if (itemId >= m_Items.Length || itemId < 0) {
                return null;
            }
            return m_Items[itemId];
        }

        /// <summary>
        /// ATTENTION : This function will cause boxing/unboxing
        /// </summary>
        public object this[int itemId] {
            // Unlike GetItem, there is no range check here: a bad id throws
            // IndexOutOfRangeException.
            get { return m_Items[itemId]; }
            set { m_Items[itemId] = value; }
        }

        /// <summary>
        /// Returns the type of every object stored in this SupterStruct
        /// </summary>
        public Type[] GetTypes()
        {
            // A null item throws NullReferenceException here and in GetTypeOf.
            Type[] types = new Type[m_Items.Length];
            for (int i = 0; i < m_Items.Length; i++) {
                types[i] = m_Items[i].GetType();
            }
            return types;
        }

        /// <summary>
        /// Returns the type of the object stored at the given index
        /// </summary>
        public Type GetTypeOf(int itemId)
        {
            if (itemId >= m_Items.Length || itemId < 0) {
                return null;
            }
            return m_Items[itemId].GetType();
        }

        private object[] m_Items;
    }
}
