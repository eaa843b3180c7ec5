/*
 * Satisfies IAvatarPrivate with empty virtual members, so a derived proxy overrides only the calls
 * it must forward or handle. Action methods do nothing, ref arguments return unchanged, and the
 * parameterless PlayAnimation reports false. Reset does only what the base proxy's Reset does.
 */
using Sports;
using Sports.Actor;
using Sports.Avatar;
using Foosball.Team;
using Foosball.Ball;
using Foosball.Observation;
using JalbeVio.Pause;
using JalbeVio.DecoratableBehaviour;
using MelvoNia.Constants;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Debug;
using MelvoNia.Config;
using UnityEngine;

namespace Foosball.Avatar
{
  /// <summary>
  /// ToProxyInterface must derive from IActorBase and is passed to AAvatarProxy together with
  /// IAvatarPrivate, which this class also implements.
  /// </summary>
  public class AvatarProxy< ToProxyInterface > :
    AAvatarProxy< IAvatarPrivate, ToProxyInterface >, IAvatarPrivate
    where ToProxyInterface : IActorBase {
    public AvatarProxy() { }

    /// <summary>
    /// Adds nothing to the base reset; an override here can extend it as long as it still calls
    /// base.Reset.
    /// </summary>
    public override void Reset() {
      base.Reset();
    }

    public virtual void CancelAllActions() { }

    public virtual void Idle() { }

    public virtual void Move( Vector3 direction, EMoveType moveType ) { }

    /// <summary>
    /// Takes the same ref arguments as the component's CatchBallInto but leaves all three as passed
    /// in.
    /// </summary>
    public virtual void CatchBall( ref Transform inTransform, ref float animationTime, ref bool canRotate ) { }

    public virtual void DropBall( IBall ball ) { }

    public virtual void PrepareShoot( float angleBetweenDirAndGoalCenter, float gaugePercent ) { }

    public virtual void Shoot() { }

    public virtual void Shooted( ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType ) { }

    public virtual void PreparePass( IAvatar passDestination, float gaugePercent, bool center ) { }

    public virtual void Pass() { }

    /// <summary>
    /// All six ref arguments come back as the caller set them.
    /// </summary>
    public virtual void Passed( ref IAvatar passDestination, ref Vector3 ballDestination, ref Vector3 receiverPosition, ref float time, ref float gaugePercent, ref EPassType passType ) { }

    public virtual void Tackle( Vector3 direction ) { }

    public virtual void FallOnContact( Vector3 direction ) { }

    public virtual void Dribble( Vector3 direction ) { }

    public virtual void PrepareSpecialSkillShoot( float angleBetweenDirAndGoalCenter, float gaugePercent ) { }

    public virtual void PrepareSpecialSkillPass( IAvatar passDestination, float gaugePercent, bool center ) { }

    public virtual void PrepareSpecialSkillDribble( Vector3 direction ) { }

    public virtual void PrepareSpecialSkillTackle( Vector3 direction ) { }

    public virtual void PrepareSpecialSkillAction() { }

    public virtual void SpecialSkill( Vector3 direction ) { }

    public virtual void SpecialSkillShootDone( ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType ) { }

    public virtual void SpecialSkillPassDone( ref IAvatar passDestination, ref Vector3 passDirection, ref float time, ref float gaugePercent, ref float minSpeed, ref bool center ) { }

    public virtual void SpecialSkillDribbleDone() { }

    public virtual void SpecialSkillTackleDone() { }

    public virtual void SpecialSkillActionDone() { }

    public virtual void PlayAnimation( EAnimatorState animState ) { }

    /// <summary>
    /// Parameterless overload, distinct from PlayAnimation(EAnimatorState); it plays nothing and
    /// answers false.
    /// </summary>
    public virtual bool PlayAnimation() {
      return false;
    }

    public virtual void DebugAvatar( EAvatarCapacity debug, bool active ) { }

    public virtual void SelectPlayer( bool select ) { }

    public virtual void SetControllerColor( Color controllerColor ) { }
  }
}
