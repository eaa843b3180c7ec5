/*
 * Sends AvatarPoisoned with the avatar's Director when a collider on layer 14 or 15 enters this
 * trigger and an Avatar object is found upward from it.
 */
using UnityEngine;
using MelvoNia.Constants.Event;
using static MelvoNia.Constants.Game;
using JalbeVio;
using Foosball.Avatar;

namespace Foosball.Field.FieldEvent
{
	public class PoisonCloudScript: IxteFen
	{
		public PoisonCloudScript()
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
				GameObject avatarRoot = Finder.FindGameObjectUpwardStraightC(other.gameObject, "Avatar");
				// Each lookup step is checked with IsValid, so colliders on those layers that
				// belong to no avatar are ignored.
				if(avatarRoot.IsValid())
				{
					Avatar.Avatar avatar = avatarRoot.GetComponent<Avatar.Avatar>();
					if(avatar.IsValid())
					{
						Singleton<NotifierManager>.Instance.SendEvent(EEvent.AvatarPoisoned, avatar.Director);
					}
				}
			}
		}
	}
}
