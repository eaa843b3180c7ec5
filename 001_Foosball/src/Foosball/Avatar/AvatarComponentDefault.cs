/*
 * Concrete avatar component that overrides nothing, so it carries every default no-op and the
 * pause registration from its base.
 */
using Sports.Actor;
using Sports.Avatar;
using JalbeVio.DecoratableBehaviour;
using JalbeVio;
using Foosball.Observation;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Debug;
using UnityEngine;

namespace Foosball.Avatar
{
	public class AvatarComponentDefault : AAvatarComponentBase< AvatarComponentDefault >
	{
		//// Constructors ////
		public AvatarComponentDefault( Avatar avatar ) :
			base( avatar ) {
		}
	}
}
