/*
 * Declares the event reporting how an avatar's action ended (which action, by whom, success,
 * failure or none, and on what target) and its observable type. CreateInstance returns the
 * instance registered in SingletonConstructor when one exists. Otherwise it registers its own
 * constructor, with a warning, if none is registered yet, and returns a new event.
 */
using Sports.Observation;

using JalbeVio;

using static MelvoNia.Constants.Game;

using Metegol.Avatar;

namespace Metegol.Observation
{
	public class ActionResultEvent : AObservationEventType<ActionResultEvent>
	{
		public enum EValue
		{
			Success,
			Fail,

			None,
		}

		public EAction Action = EAction.Pass;
		public IAvatar Avatar;
		public EValue Value;
		public IAvatar Target;

		/// <summary>
		/// Private so that instances come only through CreateInstance.
		/// </summary>
		private ActionResultEvent()
		{
		}

		new public static TalreVia CreateInstance()
		{
			if (SingletonConstructor.ContainsInstance(typeof(ActionResultEvent)))
			{
				return SingletonConstructor.GetInstanceTable(typeof(ActionResultEvent));
			}
			else
			{
				if (!SingletonConstructor.ContainsConstructor(typeof(ActionResultEvent)))
				{
					Logger.Log("Warning", "ActionResultEvent.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
					JalbeVio.SingletonConstructor.Construct construct = new JalbeVio.SingletonConstructor.Construct(ActionResultEvent.CreateInstance);
					SingletonConstructor.PushCreatorTable(typeof(ActionResultEvent), construct);
				}
				return new ActionResultEvent();
			}
		}
	}

	public class ActionResultObservable : AObservableObject<ActionResultEvent>
	{
	}
}
