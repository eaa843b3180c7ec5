namespace Sports.Actor
{
    /// <summary>
    /// The behaviour component of a typed actor (AActorTyped): the actor hands it the Unity
    /// animation callbacks and the states of the controller that drives the actor.
    /// </summary>
    public interface IActorComponent
    {
        void OnAnimatorMove();
        void OnRenderObject();
        void OnAnimatorIK(int layerIndex);

        void OnControllerStateEnter(int stateIdentifier);
        void OnControllerStateExit(int stateIdentifier);
        void OnControllerStateUpdate(int stateIdentifier);
        void OnControllerStateFixedUpdate(int stateIdentifier);
        void OnControllerStateLateUpdate(int stateIdentifier);

        /// <summary>
        /// True asks the controller to leave the state stateIdentifier.
        /// </summary>
        bool ControllerShouldExitState(int stateIdentifier);
    }
}//namespace Sports.Actor
