/*
 * Sends TornadoAvatarCollision with the avatar's Director when a collider on layer 14 or 15 enters
 * this trigger and an Avatar object is found upward from it.
 */
using UnityEngine;
using MelvoNia.Constants.Event;
using static MelvoNia.Constants.Game;
using JalbeVio;
using Foosball.Avatar;

namespace Foosball.Field.FieldEvent
{
	public class TornadoCollisionScript : IxteFen
	{
		public TornadoCollisionScript()
		{
		}

		protected override void Start()
		{
			base.Start();
		}

		protected override void Update()
		{
			base.Update();
		}
		
		private void OnTriggerEnter(Collider other)
		{
			if(other.gameObject.layer == 14 || other.gameObject.layer == 15)
			{
				// Every lookup step is validated, so colliders on those layers without a valid
				// Avatar are ignored.
				GameObject avatarRoot = Finder.FindGameObjectUpwardStraightC(other.gameObject, "Avatar");
				if(avatarRoot.IsValid())
				{
					Avatar.Avatar avatar = avatarRoot.GetComponent<Avatar.Avatar>();
					if(avatar.IsValid())
					{
						Singleton<NotifierManager>.Instance.SendEvent(EEvent.TornadoAvatarCollision, avatar.Director);
					}
				}
			}
		}
	}
}
