using PassToTen.Ball;
using MelvoNia;
using MelvoNia.Constants.Config;
using MelvoNia.Constants.Game;
using MelvoNia.Tools;
using MelvoNia.Tools.AI;
using MelvoNia.Tools.Event;
using Sports.Avatar.StateMachines;
using UnityEngine;
using JalbeVio;
using PassToTen.Observation;
using MelvoNia.Constants.Debug;
using JalbeVio.DecoratableBehaviour;
using Sports.Avatar;

namespace PassToTen
{
    namespace Avatar
    {
        public class AvatarComponentDefault : AAvatarComponentBase<AvatarComponentDefault>
        {
            public AvatarComponentDefault(Avatar avatar): base(avatar)
            {
            }
		}
    }
}
