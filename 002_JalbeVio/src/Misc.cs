using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace JalbeVio
{
    #region Misc
    /// <summary>
    /// Miscellaneous functions.
    /// </summary>
    public static class Misc
    {
        //----------------------------------------------------------------------------------------------------------//
        // PUBLIC DELEGATES                                                                                         //
        //----------------------------------------------------------------------------------------------------------//
        #region DLG
        public delegate Type GetTypeDlg(string name);
        #endregion

        // **************************************************************************************************** //
        // PRIVATE MEMBERS                                                                                      //
        // **************************************************************************************************** //
        #region Private Members
        private static GetTypeDlg s_GetTypeFromName = null;
        private static bool s_Hd = false;
        private static int s_GcCounter = 0;
        private static String s_TexPath = "HD/";
        #endregion

        //----------------------------------------------------------------------------------------------------------//
        // PUBLIC PROPERTIES                                                                                        //
        //----------------------------------------------------------------------------------------------------------//
        #region Public Property
        public static bool IsUniversal { get; set; }
        public static GetTypeDlg TypeGetter
        {
            get { return s_GetTypeFromName; }
            set { s_GetTypeFromName = value; }
        }
        #endregion

        #region Public Static Methods
        public static void SetHd(bool b)
        {
            s_Hd = b;
            s_TexPath = b ? "HD/" : "LD/";
        }
        public static bool IsHd()
        {
            return s_Hd;
        }
        public static string GetTexPath()
        {
            return s_TexPath;
        }

        public static bool IsCheater { get; set; }
        public static bool IsSmartPhone
        {
            get
            {
                return Application.platform == RuntimePlatform.IPhonePlayer ||
                       Application.platform == RuntimePlatform.Android      ||
                       Application.platform == RuntimePlatform.BB10Player   ||
                       Application.platform == RuntimePlatform.WP8Player;
            }
        }

        public static void FreeMem()
        {
            FreeMem(false);
        }
        public static void FreeMem(bool gcCollect)
        {
            FreeMem(gcCollect, false);
        }

        public static void FreeMem(bool gcCollect, bool waitPending)
        {
            // Unloading unused assets is started on every call, whatever the flags.
            Resources.UnloadUnusedAssets();
            // Without gcCollect, a collection is still forced every 11th call, because the counter
            // is raised first and must exceed 10.
            if (false == gcCollect)
            {
                // every 10 we run it.
                if (++s_GcCounter > 10)
                {
                    gcCollect = true;
                    s_GcCounter = 0;
                }
            }
            if (gcCollect)
            {
                System.GC.Collect();
                if (waitPending)
                    System.GC.WaitForPendingFinalizers();
            }
        }

        public static void Swap<T>(ref T a, ref T b)
        {
            T tmp = a;
            a = b;
            b = tmp;
        }

        public static bool IsTypeInHierarchy(Type typeToTest, Type type)
        {
            // Walks the base classes up to the root. Interfaces are never matched, and the test is
            // exact type equality.
            if (typeToTest == null)
                return false;
            else if (typeToTest == type)
                return true;
            return IsTypeInHierarchy(typeToTest.BaseType, type);
        }

        /// <summary>
        /// Return a type from the name
        /// </summary>
        /// <param name="typeName">Name of the type</param>
        /// <remarks>
        /// Uses Misc.TypeGetter in order to get the correct type. You should set this delegate before using this method.
        /// </remarks>
        public static Type GetType(string typeName)
        {
            // With a name that isn't assembly-qualified, Type.GetType searches only the calling
            // assembly and mscorlib, so types elsewhere need TypeGetter. Returns null if both
            // fail.
            Type t = Type.GetType(typeName);
            if (t == null)
            {
                if (s_GetTypeFromName != null)
                    t = s_GetTypeFromName(typeName);
                else
                    Logger.LogRed("CollectionSerializer::Unserialized type: " + typeName + " - Maybe you should consider using the Misc.TypeGetter delegate");
            }
            return t;
        }

        /// <summary>
        /// Compares two instance e.g GetType().Equals
        /// </summary>
        public static bool Equals<T>(T a, T b)
        {
            // Two nulls count as equal and one null as unequal. Otherwise a's Equals decides.
            if (a != null && b != null)
                return a.Equals(b);
            
            return a == null && b == null;
        }

        /// <summary>
        /// Returns the value associated with a key of a Hashtable
        /// </summary>
        /// <remarks>
        /// This method is used to return an enumeration looked in a string format from a xml for example.
        /// </remarks>
        public static V GetHashtableValue<K, V>(Hashtable table, K key, V defaultValue)
            where K : IConvertible
            where V : IConvertible
        {
            V value = defaultValue;
            
            // A missing key gives defaultValue. A stored value that can't be converted to V
            // throws.
            if (table.ContainsKey(key))
                return (V) Convert.ChangeType(table[key], typeof(V));

            return value;
        }

        /// <summary>
        /// Returns the key associated with a value of a Hashtable
        /// </summary>
        /// <remarks>
        /// This method is used to return an enumeration looked in a string format from a xml for example.
        /// </remarks>
        public static K GetHashtableKey<K, V>(Hashtable table, V value, K defaultKey)
            where K : IConvertible
            where V : IComparable
        {
            K key = defaultKey;

            // The first match in enumeration order is returned, and that order isn't defined, so
            // with repeated values any of their keys may come back. Every key must be a K, and
            // every value visited before the match must be non-null.
            foreach (K tableKey in table.Keys)
            {
                if (table[tableKey].Equals(value) == true)
                {
                    key = tableKey;
                    break;
                }
            }

            return key;
        }

        /// <summary>
        /// Return the enum deduced by the value (in string)
        /// </summary>
        /// <remarks> 
        /// Useful to convert an enum from the xml.
        /// </remarks>
        public static T ParseEnum<T>(string value, T defaultValue) where T : struct
        {
            T enumValue = defaultValue;
            try
            {
                // Any failure, such as null, an unknown name or T not being an enum, gives
                // defaultValue. A numeric string is accepted even if no member has that value.
                enumValue = (T)Enum.Parse(typeof(T), value);
            }
            catch { }

            return enumValue;
        }
        
        /// <summary>
        /// Returns an array of all enum registered
        /// </summary>
        public static T[] GetEnumValues<T>() where T : struct
        {
            // Throws if T is not an enum.
            return (T[])Enum.GetValues(typeof(T));
        }

        /// <summary>
        /// Returns if the value is defined in the enum
        /// </summary>
        /// <remarks>
        /// Useful to check if a value is correctly implemented in an enum
        /// </remarks>
        public static bool IsEnumDefined<T>(T value) where T : struct
        {
            return Enum.IsDefined(typeof(T), value);
        }

        public static long ConvertToLongMask<T>(T[] list)
            where T : IConvertible
        {
            long mask = 0;
            for (int i = 0; i < list.Length; i++)
            {
                object intVal = Convert.ChangeType(list[i], typeof(int));
                // Each element's int value is used as a bit position: {0, 3} gives 1 | 8 = 9. C#
                // masks the shift count to 6 bits, so 64 lands on bit 0.
                mask |= 1L << (int)intVal;
            }
            return mask;
        }
        
        public static int ConvertToIntMask<T>(T[] list)
            where T : IConvertible
        {
            int mask = 0;
            for (int i = 0; i < list.Length; i++)
            {
                object intVal = Convert.ChangeType(list[i], typeof(int));
                // Here the shift count is masked to 5 bits, so 32 lands on bit 0, and 31 sets the
                // sign bit.
                mask |= 1 << (int)intVal;
            }
            return mask;
        }

        /// <summary>
        /// Call an action with amount of extra frame delay
        /// </summary>
        public static void DelayAction(MonoBehaviour script, Action action, int frame)
        {
            // The delay counts fixed-update steps, not rendered frames. With frame 0 or less, the
            // action runs before this method returns, since a coroutine runs up to its first yield
            // at once. The coroutine stops if script's GameObject is deactivated or destroyed.
            script.StartCoroutine(ActionDelaying(action, frame));
        }
        #endregion

        #region Private Static Methods
        private static IEnumerator ActionDelaying(Action action, int frame)
        {
            for (int i = 0; i < frame; i++)
                yield return new WaitForFixedUpdate();
            action();
        }
        #endregion
    }
    #endregion
}
