/*
 * Reports each hit from an avatar attack collider to the notifier as EEvent.BallAvatarCollision,
 * passing the avatar and the offset from this object to it.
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

	public class FieldEventCollisionScript : JalbeVio.IxteFen
	{
		// Use this for initialization
		protected override void Start() {
			base.Start();
		}
		
		// Update is called once per frame
		protected override void Update () {
			base.Update();
		}
		
		void OnCollisionEnter(Collision collision)
		{
			if(collision.collider.gameObject.layer == (int)ELayer.FleshAttack
			|| collision.collider.gameObject.layer == (int)ELayer.LegoAttack)
			{
				// The Avatar component is read from the object Finder returns when walking up from
				// the collided object.
				GameObject avatarObj = Finder.FindGameObjectUpwardStraightC(collision.gameObject, "Avatar");
				
				if (avatarObj.IsValid())
				{
					Avatar avatar = avatarObj.GetComponent<Avatar>();
					
					if (avatar.IsValid())
					{
						// The event is sent for every qualifying hit, regardless of speed.
						Singleton<NotifierManager>.Instance.SendEvent(EEvent.BallAvatarCollision, avatar, avatar.Position - transform.position);
					}
				}			
			}
		}
	}
}
