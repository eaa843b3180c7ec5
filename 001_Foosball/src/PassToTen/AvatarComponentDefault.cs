/*
 * An avatar component with no overrides, so all of its behaviour is the neutral defaults inherited
 * from AAvatarComponentBase, with itself as the subclass type.
 */
using PassToTen.Ball;
using MelvoNia;
using static MelvoNia.Constants.Game;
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
