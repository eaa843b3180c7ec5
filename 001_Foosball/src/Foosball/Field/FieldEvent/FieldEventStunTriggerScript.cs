/*
 * Trigger zone that stuns an avatar when one of its attack colliders enters and resets the
 * avatar's director when that collider leaves.
 */
using UnityEngine;
using Foosball.Avatar;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;
using MelvoNia.Constants.Layer;
using JalbeVio;

namespace Foosball.Field.FieldEvent
{
	using Avatar = global::Foosball.Avatar.Avatar;

	public class FieldEventStunTriggerScript : JalbeVio.IxteFen
	{
		// Use this for initialization
		protected override void Start() {
			base.Start();
		}
		
		// Update is called once per frame
		protected override void Update () {
			base.Update();
		}

		void OnTriggerEnter(Collider other)
		{
			if(other.gameObject.layer == (int)ELayer.FleshAttack
			|| other.gameObject.layer == (int)ELayer.LegoAttack)
			{
				GameObject avatarObj = Finder.FindGameObjectUpwardStraightC(other.gameObject, "Avatar");
				
				if (avatarObj.IsValid())
				{
					Avatar avatar = avatarObj.GetComponent<Avatar>();
					
					if (avatar.IsValid())
					{
						// Each entry of an attack-layer collider calls Stun, with no check of the
						// avatar's current state.
						avatar.Director.Stun();
					}
				}
			}
		}

		void OnTriggerExit(Collider other)
		{
			if(other.gameObject.layer == (int)ELayer.FleshAttack
			|| other.gameObject.layer == (int)ELayer.LegoAttack)
			{
				GameObject avatarObj = Finder.FindGameObjectUpwardStraightC(other.gameObject, "Avatar");
				
				if (avatarObj.IsValid())
				{
					Avatar avatar = avatarObj.GetComponent<Avatar>();
					
					// The reset runs only while the avatar is still stunned, so an avatar whose
					// stun has already ended is left as it is.
					if (avatar.IsValid() && avatar.Director.IsStunned())
					{
						avatar.Director.Reset();
					}
				}
			}
		}
	}
}
