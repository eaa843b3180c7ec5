/*
 * Declares the event reporting an avatar's contact with the ball trigger (entering, leaving or a
 * bounce) and its observable type. CreateInstance returns a registered instance from
 * SingletonConstructor when present. Otherwise it registers itself, with a warning, if no
 * constructor is registered, and returns a new event.
 */
using Sports.Observation;

using JalbeVio;

using Metegol.Avatar;

namespace Metegol.Observation
{
	public class CatchBallEvent : AObservationEventType<CatchBallEvent>
	{
		public enum EValue
		{
			EnterInTrigger,
			ExitFromTrigger,

			Bounced,
		}

		public IAvatar Avatar;
		public EValue Value;

		private CatchBallEvent()
		{
		}

		new public static TalreVia CreateInstance()
		{
			if (SingletonConstructor.ContainsInstance(typeof(CatchBallEvent)))
			{
				return SingletonConstructor.GetInstanceTable(typeof(CatchBallEvent));
			}
			else
			{
				if (!SingletonConstructor.ContainsConstructor(typeof(CatchBallEvent)))
				{
					Logger.Log("Warning", "CatchBallEvent.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
					JalbeVio.SingletonConstructor.Construct construct = new JalbeVio.SingletonConstructor.Construct(CatchBallEvent.CreateInstance);
					SingletonConstructor.PushCreatorTable(typeof(CatchBallEvent), construct);
				}
				return new CatchBallEvent();
			}
		}
	}

	public class CatchBallObservable : AObservableObject<CatchBallEvent>
	{
	}
}
