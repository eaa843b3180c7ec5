/*
 * Tracks how many instances of each type are live, as reported through AddInstance and
 * RemoveInstance. It also logs per-caller changes: each reference object gets its own snapshot, so
 * DisplayCountersSinceLastCall shows what changed since that same reference last called.
 */
using UnityEngine;
using System.Text;
using System;
using System.Collections;
using System.Collections.Generic;

namespace JalbeVio {
	public static class ObjectCounter {

		private const string c_Tag = "Object";
		private static Dictionary<Type, int> s_Counters = new Dictionary<Type, int>();
		private static Hashtable s_RefCounters = new Hashtable();

		public static void AddInstance(Type t) {

			if (s_Counters.ContainsKey(t)) {
				s_Counters[t] += 1;
			}
			else {
				s_Counters.Add(t, 1);
			}
		}

		public static void RemoveInstance(Type t) {
			// Types never added are ignored, so a count begins only with its first AddInstance.
			if (s_Counters != null && s_Counters.ContainsKey(t)) {
				s_Counters[t] -= 1;
			}
		}

		public static void DisplayCountersSinceLastCall(object reference, bool log) {

			if (log) {
				Dictionary<Type, int> references = null;
				if (s_RefCounters.ContainsKey(reference)) {
					references = (Dictionary<Type, int>)s_RefCounters[reference];
				}

				StringBuilder result = new StringBuilder();

				int total = 0;
				int value;
				foreach (KeyValuePair<Type, int> counter in s_Counters) {

					value = counter.Value;
					total += value;
					if (references != null && references.ContainsKey(counter.Key)) {
						value -= references[counter.Key];
					}

					// Example: if a type now counts 5 and this reference's snapshot held 3, the
					// line shows count:2. Unchanged types are left out, while Total sums the
					// current counts, not the differences.
					if (value != 0)
						result.Append(string.Format("Type :{0} count:{1}\n", counter.Key, value.ToString()));
				}

				// The header is inserted at the front afterwards, because the total is only known
				// once the loop ends.
				result.Insert(0, string.Format("Counters for {0}\nTotal:{1}\n", reference, total.ToString()));

				Logger.Log(c_Tag, result.ToString());
			}

			// The snapshot is taken even when log is false, so a silent call resets the baseline
			// for the next logged one.
			s_RefCounters[reference] = new Dictionary<Type, int>(s_Counters);
		}
	}
}
