/*
 * Event reporting how an avatar meets the ball's catch trigger: entering it, leaving it or
 * bouncing. CreateInstance is the only way to build one.
 */
using PassToTen.Avatar;
using Sports.Observation;

namespace PassToTen.Observation
{
	public class CatchBallEvent : AObservationEventType<CatchBallEvent>
	{
		#region Enums
		public enum EValue {
			EnterInTrigger,
			ExitFromTrigger,
			Bounced
		}
		#endregion Enums
		
		public IAvatar         Avatar;
		/// <summary>
		/// Defaults to EnterInTrigger, the first enum member.
		/// </summary>
		public EValue          Value;
		
		//Prevents instance here
		private CatchBallEvent()
		{
			
		}
		//end CatchBallEvent()
		
		public static JalbeVio.TalreVia CreateInstance()
		{
			// Reuses a registered instance; otherwise it registers this method with a warning and
			// returns a new event.
			if(JalbeVio.SingletonConstructor.ContainsInstance( typeof(CatchBallEvent) ) )
			{
				return JalbeVio.SingletonConstructor.GetInstanceTable( typeof(CatchBallEvent) );
			}
			
			if(JalbeVio.SingletonConstructor.ContainsConstructor(typeof(CatchBallEvent)) == false)
			{
				JalbeVio.Logger.Log("Warning","CatchBallEvent.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
				JalbeVio.SingletonConstructor.PushCreatorTable( typeof(CatchBallEvent), new JalbeVio.SingletonConstructor.Construct(CatchBallEvent.CreateInstance));
			}
			
			return new CatchBallEvent();
		}
//end CreateInstance()
}
}
