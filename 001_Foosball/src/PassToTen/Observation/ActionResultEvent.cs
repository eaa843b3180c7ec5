/*
 * Event describing the outcome of an avatar action: the actor, the action, the result and an
 * optional target. Instances come only from CreateInstance, because the constructor is private.
 */
using System;

using PassToTen.Avatar;
using PassToTen.Team;
using Sports.Observation;
using static MelvoNia.Constants.Game;

namespace PassToTen.Observation
{
	public class ActionResultEvent : AObservationEventType<ActionResultEvent>
	{
		public IAvatar     Avatar;
		/// <summary>
		/// Action defaults to Pass, and Value defaults to Success because it is the first enum
		/// member.
		/// </summary>
		public EAction     Action = EAction.Pass;
		public EValue      Value;
		public IAvatar     Target;
		
		public enum EValue {
			Success,
			Fail,
			None
		}
//end  EValue

		//Prevents instance here
		private ActionResultEvent()
		{
			
		}
//end ActionResultEvent()
		
		public static JalbeVio.TalreVia CreateInstance()
		{
			// Reuses the instance SingletonConstructor already holds for this type; otherwise it
			// logs a warning and registers itself as the constructor if none was registered, then
			// builds a new event.
			if(JalbeVio.SingletonConstructor.ContainsInstance(typeof(ActionResultEvent)))
			{
				return JalbeVio.SingletonConstructor.GetInstanceTable(typeof(ActionResultEvent));
			}
			
			if(JalbeVio.SingletonConstructor.ContainsConstructor(typeof(ActionResultEvent)) == false)
			{
				JalbeVio.Logger.Log("Warning","ActionResultEvent.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
				JalbeVio.SingletonConstructor.PushCreatorTable(typeof(ActionResultEvent), new JalbeVio.SingletonConstructor.Construct(ActionResultEvent.CreateInstance));
			}
			
			return new ActionResultEvent();
		}
//end CreateInstance()
}
}
