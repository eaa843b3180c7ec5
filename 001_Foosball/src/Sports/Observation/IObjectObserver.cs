namespace Sports.Observation
{
	/*
	 * An observer of AObservableObject : the observable tells it when observers come and go,
	 * and when it must register (or unregister) its methods to the observable's event.
	 * */
	public interface IObjectObserver<EventType> where EventType : AObservationEventType<EventType>
	{
		void NotifyObserverAdded(IObjectObserver<EventType> objectObserver, AObservableObject<EventType> observableObject);
		void NotifyObserverRemoved(IObjectObserver<EventType> objectObserver, AObservableObject<EventType> observableObject);

		void NotifyEventRegisterNeeded(AObservableObject<EventType> observableObject);
		void NotifyEventUnregisterNeeded(AObservableObject<EventType> observableObject);
	}
}
