/*
 * Typed version of the component contract. It adds ShutDown and exposes the component as
 * ComponentInterface, its owner as BehaviourType, and a reference bridge, all over the same three
 * type arguments. BehaviourType must be an IxteFenTyped over those arguments and must also
 * implement BehaviourInterface.
 */
using JalbeVio.Event;
using UnityEngine;

namespace JalbeVio.DecoratableBehaviour
{
    public interface IxteFenTypedComponentInterface< BehaviourType, BehaviourInterface, ComponentInterface >
        where BehaviourType : IxteFenTyped<BehaviourType, BehaviourInterface, ComponentInterface>, BehaviourInterface
	{
        void				Initialize();
        void				ShutDown();
        void				OnUpdate( float updateTime );
        void				OnFixedUpdate();
        void				OnLateUpdate();
        void				OnBecameVisible();
        void				OnBecameInvisible();


		ComponentInterface	ComponentTyped	{ get; }
		IxteFenTypedComponentBaseRef
        <
            BehaviourType,
            BehaviourInterface,
            ComponentInterface
        >
                            ReferenceBridge		{ get; }
        BehaviourType		BehaviourTyped		{ get; }
	}
}
