/*
 * Wraps Unity's Debug console with per-category filtering, timestamps and a plain-text trace that
 * can later be written to a file. Every public Log, LogYellow, LogRed and context overload
 * converts its category to a string (enum values by their name) and defaults it to "Debug" or
 * "Errors", then funnels into one of the two private Log methods. Those check the global IsLog
 * switch and the s_LogType table, format the line, pick the console severity from EColor and
 * append a shorter copy to s_LogTrace. Hashtable and ArrayList payloads are first flattened into
 * indented text by the recursive AddToString pair. SaveLogs dumps the accumulated trace.
 */
using System;
using System.Text;
using System.Collections;
using UnityEngine;
using JalbeVio.Data;

namespace JalbeVio
{
    public static class Logger
    {
        /// <summary>
        /// Selects the console severity: None goes to Debug.Log, Yellow to Debug.LogWarning, Red to
        /// Debug.LogError.
        /// </summary>
        public enum EColor
        {
            None,
            Yellow,
            Red
        }

        /// <summary>
        /// Master switch checked before any per-type filter; when false nothing is printed and
        /// nothing reaches the trace.
        /// </summary>
        public static bool IsLog { get; set; }

        /// <summary>
        /// Accumulates every message that passed the filters, without project name or time, for
        /// SaveLogs; nothing in this class clears it.
        /// </summary>
        private static StringBuilder s_LogTrace = new StringBuilder();

        /// <summary>
        /// Prefix of every console line; SetProjectName replaces it with a value ending in a space.
        /// </summary>
        private static string s_ProjectName = "#####";
        /// <summary>
        /// Maps a category name to a boxed bool. A name that was never registered counts as
        /// disabled, so "Debug", the default of the untyped Log overloads, is filtered out until
        /// EnableLogType("Debug", true) is called.
        /// </summary>
        private static readonly Hashtable s_LogType = new Hashtable();

        static Logger()
        {
            IsLog = true;

            EnableLogType("Warning", true);
            EnableLogType("Warnings", true);
            EnableLogType("Error", true);
            EnableLogType("Errors", true);
            EnableLogType("Exception", true);
            EnableLogType("Exceptions", true);
            EnableLogType("Infos", true);
            EnableLogType("Object", true);
        }

        /// <summary>
        /// Null or empty names are ignored; otherwise a trailing space is added, e.g. "Game"
        /// becomes "Game " and lines read "Game  3.50 - Errors - msg".
        /// </summary>
        public static void SetProjectName(string projName)
        {
            if (string.IsNullOrEmpty(projName))
                return;

            if (!projName.EndsWith(" "))
                projName += " ";

            s_ProjectName = projName;
        }

        /// <summary>
        /// Keys by the value's ToString, so an enum member registers under its name and matches the
        /// generic Log overloads.
        /// </summary>
        public static void EnableLogType<T>(T type, bool b) where T : struct
        {
            EnableLogType(type.ToString(), b);
        }

        /// <summary>
        /// Adds the name on first use and overwrites the flag afterwards, so repeated calls never
        /// throw on duplicate keys.
        /// </summary>
        public static void EnableLogType(string type, bool b)
        {
            if (s_LogType.ContainsKey(type))
            {
                s_LogType[type] = b;
            }
            else
            {
                s_LogType.Add(type, b);
            }
        }

        public static bool IsLogTypeEnabled(string type)
        {
            return s_LogType.ContainsKey(type) && (bool)s_LogType[type];
        }

        /// <summary>
        /// Unlike the other generic overloads this one has no struct constraint; it still keys by
        /// ToString.
        /// </summary>
        public static bool IsLogTypeEnabled<T>(T type)
        {
            return s_LogType.ContainsKey(type.ToString()) && (bool)s_LogType[type.ToString()];
        }

		public static void Log (string str)
		{
			Log (str, true);
		}

		public static void Log(string str, bool showTime)
		{
			Log("Debug", str, EColor.None, showTime);
		}

        public static void Log(string type, string str)
        {
            Log(type, str, true);
        }

        public static void Log(string type, string str, bool showTime)
        {
            Log(type, str, EColor.None, showTime);
        }

        public static void Log<T>(T type, string str) where T : struct
        {
            Log(type, str, true);
        }

        public static void Log<T>(T type, string str, bool showTime) where T : struct
        {
            Log(type.ToString(), str, EColor.None, showTime);
        }

        public static void Log(ArrayList list)
        {
            Log("Debug", list);
        }

        public static void Log<T>(T type, ArrayList list) where T : struct
        {
            Log(type.ToString(), list);
        }

        public static void Log(string type, ArrayList list)
        {
            Log(type, list, true);
        }

        /// <summary>
        /// Each element is cast to Hashtable, so an element of any other type throws
        /// InvalidCastException; null elements add nothing.
        /// </summary>
        public static void Log(string type, ArrayList list, bool showTime)
        {
            StringBuilder msg = new StringBuilder();
            for (int i = 0; i < list.Count; i++)
            {
                AddToString((Hashtable)list[i], msg, 0);
            }
            Log(type, msg.ToString(), showTime);
        }

        public static void Log(Hashtable table)
        {
            Log("Debug", table);
        }

        public static void Log<T>(T type, Hashtable table) where T : struct
        {
            Log(type.ToString(), table);
        }

        public static void Log(string type, Hashtable table)
        {
            Log(type, table, true);
        }

        public static void Log(string type, Hashtable table, bool showTime)
        {
            StringBuilder msg = new StringBuilder();
            AddToString(table, msg, 0);
            Log(type, msg.ToString(), showTime);
        }

        public static void Log(object obj)
        {
            Log("Debug", obj);
        }

        public static void Log<T>(T type, object obj) where T : struct
        {
            Log(type.ToString(), obj);
        }

        public static void Log(string type, object obj)
        {
            Log(type, obj, true);
        }

        /// <summary>
        /// Collections are rendered through AddToString; anything else is printed with ToString,
        /// which requires obj to be non-null.
        /// </summary>
        public static void Log(string type, object obj, bool showTime)
        {
            if (obj is ArrayList)
            {
                Log(type, (ArrayList)obj, showTime);
                return;
            }

            if (obj is Hashtable)
            {
                Log(type, (Hashtable)obj, showTime);
                return;
            }

            Log(type, obj.ToString(), showTime);
        }

        /// <summary>
        /// Untyped yellow and red messages default to the "Errors" category, which is enabled from
        /// the start.
        /// </summary>
        public static void LogYellow(string str)
        {
            LogYellow("Errors", str);
        }

        public static void LogYellow<T>(T type, string str) where T : struct
        {
            LogYellow(type.ToString(), str);
        }

        public static void LogYellow(string type, string str)
        {
            LogYellow(type, str, true);
        }

        public static void LogYellow(string type, string str, bool showTime)
        {
            Log(type, str, EColor.Yellow, showTime);
        }

        public static void LogRed(string str)
        {
            LogRed("Errors", str);
        }

        public static void LogRed<T>(T type, string str) where T : struct
        {
            LogRed(type.ToString(), str);
        }

        public static void LogRed(string type, string str)
        {
            LogRed(type, str, true);
        }

        public static void LogRed(string type, string str, bool showTime)
        {
            Log(type, str, EColor.Red, showTime);
        }

        /// <summary>
        /// Writes the title line followed by the whole trace as UTF-8 bytes under
        /// Assets/Resources/Logs/ with the given name; the trace is not reset afterwards.
        /// </summary>
        public static void SaveLogs(string name, string title)
        {
            string str = string.Format("{0}\n{1}", title, s_LogTrace);
            IO.SaveFile("Assets/Resources/Logs/", name, Encoding.UTF8.GetBytes(str));
        }

        /// <summary>
        /// The context overloads pass a Unity object so the console can highlight it when the
        /// message is selected; filtering and the trace behave as in Log.
        /// </summary>
        public static void LogWithContext(string type, string str, bool showTime, UnityEngine.Object context)
        {
            LogWithContext(type, str, EColor.None, showTime, context);
        }

        public static void LogWithContext(string type, string str, UnityEngine.Object context)
        {
            LogWithContext(type, str, true, context);
        }
        
        public static void LogYellowWithContext(string type, string str, UnityEngine.Object context)
        {
            LogWithContext(type,str, EColor.Yellow, true, context);
        }
        
        public static void LogRedWithContext(string type, string str, UnityEngine.Object context)
        {
            LogWithContext(type, str, EColor.Red, true, context);
        }
        
        /// <summary>
        /// Common sink for all context-free overloads; the order of checks means a disabled message
        /// costs only two lookups and never reaches the trace.
        /// </summary>
        private static void Log(string type, string str, EColor color, bool showTime)
        {
            if (!IsLog)
                return;

            if (!s_LogType.ContainsKey(type) || !(bool)s_LogType[type])
                return;

            string time = "";

            // Time.time with two decimals, e.g. 12.3456 becomes " 12.35", giving "##### 12.35 -
            // Infos - Loaded" with the default prefix.
            if (showTime)
                time = string.Format(" {0}", Time.time.ToString("f2"));

            string _str = string.Format("{0}{1} - {2} - {3}", s_ProjectName, time, type, str);

            // The default branch handles EColor.None and any value outside the enum.
            switch (color)
            {
                default:
                    Debug.Log(_str);
                    break;
                
                case EColor.Yellow:
                    Debug.LogWarning(_str);
                    break;
                
                case EColor.Red:
                    Debug.LogError(_str);
                    break;
            }

            // Lines starting with a newline, space or hyphen are treated as continuations and
            // stored without the "type::" prefix; an empty string is stored as a bare newline. A
            // flattened table starts with "{", so it is stored as "Debug::{...}".
            if (str.Length > 0 && str[0] != '\n' && str[0] != ' ' && str[0] != '-')
                s_LogTrace.Append(string.Format("{0}::{1}\n", type, str));
            else
                s_LogTrace.Append(string.Format("{0}\n", str));
        }
        
        /// <summary>
        /// Duplicates the private Log step for step, only adding the context argument to the Debug
        /// calls, so changes to formatting or trace rules must be made in both.
        /// </summary>
        private static void LogWithContext(string type, string str, EColor color, bool showTime, UnityEngine.Object context)
        {
            if (!IsLog)
                return;

            if (!s_LogType.ContainsKey(type) || !(bool)s_LogType[type])
                return;

            string time = "";

            if (showTime)
                time = string.Format(" {0}", Time.time.ToString("f2"));

            string _str = string.Format("{0}{1} - {2} - {3}", s_ProjectName, time, type, str);

            switch (color)
            {
                default:
                    Debug.Log(_str, context);
                    break;
                
                case EColor.Yellow:
                    Debug.LogWarning(_str, context);
                    break;
                
                case EColor.Red:
                    Debug.LogError(_str, context);
                    break;
            }

            if (str.Length > 0 && str[0] != '\n' && str[0] != ' ' && str[0] != '-')
                s_LogTrace.Append(string.Format("{0}::{1}\n", type, str));
            else
                s_LogTrace.Append(string.Format("{0}\n", str));
        }

        /// <summary>
        /// Writes a table as braces with one tab per depth level; each entry sits one tab deeper,
        /// as "key: value", or as "key:" followed by its nested block. For depth 0 and {a:1,
        /// b:{c:2}} the output is "{", "\ta: 1", "\tb:", "\t{", "\t\tc: 2", "\t}", "}" on separate
        /// lines, in Hashtable enumeration order, which is not insertion order.
        /// </summary>
        private static void AddToString(Hashtable item, StringBuilder builder, int depth)
        {
            // A null nested table prints nothing, not even its braces, though its key line has
            // already been written.
            if (null == item) return;

            string space = "";
            for (int i = 0; i < depth; i++)
                space += "\t";

            builder.AppendFormat("{0}{{\n", space);

            IDictionaryEnumerator enumerator = item.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (enumerator.Value is Hashtable)
                {
                    builder.AppendFormat("{0}\t{1}:\n", space, enumerator.Key);
                    AddToString((Hashtable)enumerator.Value, builder, depth + 1);
                }
                else if (enumerator.Value is ArrayList)
                {
                    builder.AppendFormat("{0}\t{1}:\n", space, enumerator.Key);
                    AddToString((ArrayList)enumerator.Value, builder, depth + 1);
                }
                else
                {
                    builder.AppendFormat("{0}\t{1}: {2}\n", space, enumerator.Key, enumerator.Value);
                }
            }

            builder.AppendFormat("{0}}}\n", space);
        }

        /// <summary>
        /// Same layout with square brackets; it has no null check, so result must be non-null.
        /// </summary>
        public static void AddToString(ArrayList result, StringBuilder builder, int depth)
        {
            string space = "";
            for (int i = 0; i < depth; i++)
                space += "\t";

            builder.AppendFormat("{0}[\n", space);

            for (int i = 0; i < result.Count; i++)
            {
                object item = result[i];
                if (item is Hashtable)
                {
                    AddToString((Hashtable)item, builder, depth + 1);
                }
                else if (item is ArrayList)
                {
                    AddToString((ArrayList)item, builder, depth + 1);
                }
                else
                {
                    // Scalars sit one tab inside the bracket; a null element prints as an empty
                    // indented line.
                    builder.AppendFormat("{0}\t{1}\n", space, item);
                }
            }

            builder.AppendFormat("{0}]\n", space);
        }
    }
}
