/*
 * Component base whose static Inst returns the T found on the most recently awakened object of
 * this closed generic type.
 */
using UnityEngine;

namespace JalbeVio
{
	public class DebugComponent<T> : IxteFen where T : IxteFen
	{
		protected static T s_Instance = null;
		
		protected override void Awake()
		{
			base.Awake();
			
			s_Instance = gameObject.GetComponent<T>();
		}

        public static T Inst
        {
            get { return s_Instance; }
        }
	}
}
