/*
 * Supplies a neutral default for every avatar component hook, so a concrete component overrides
 * only the behaviour it handles and inherits no-ops for the rest. Most queries answer false or
 * zero, action methods do nothing, and ref or out arguments come back untouched or reset, while a
 * few defaults instead return something usable, such as the avatar's own position or team.
 * Initialize runs the base initialization and then registers the component with the pause manager
 * on the game layer. ShutDown unregisters it before the base shutdown, so these two calls bracket
 * the component's pause registration. The pause hooks themselves save nothing and restore nothing.
 */
using System;
using Sports.Actor;
using Sports.Avatar;
using JalbeVio.DecoratableBehaviour;
using JalbeVio.Pause;
using JalbeVio;
using Foosball.Observation;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Debug;
using UnityEngine;
using Foosball.Ball;

namespace Foosball.Avatar
{
  /// <summary>
  /// AvatarComponentDefault passes its own type as SubclassType; the constraint requires that type
  /// to be both a typed component over Avatar and IAvatarPrivate and an IAvatarComponent.
  /// </summary>
  public abstract class AAvatarComponentBase< SubclassType > :
    IxteFenTypedComponentBase< Avatar, IAvatarPrivate, SubclassType, IAvatarComponent >, 
    IAvatarComponent, 
    IPausable
    where SubclassType : IxteFenTypedComponentBase< Avatar, IAvatarPrivate, SubclassType, IAvatarComponent >, IAvatarComponent {
    
    /// <summary>
    /// Factory contract for creating a component bound to a given Avatar; each concrete builder
    /// decides which subclass Build returns.
    /// </summary>
    public abstract class Builder {
      public abstract AAvatarComponentBase< SubclassType > Build( Avatar avatar );
    }

    //// Constructors ////
    public AAvatarComponentBase( Avatar avatar ) :
      base( avatar ) {
    }

    //// IxteFenTypedComponentBase< Avatar, IAvatarPrivate, SubclassType, IAvatarComponent > implementation ////
    public override void ShutDown() {
      // Leaves the pause manager before the base shutdown runs, the reverse of Initialize, which
      // registers only after base initialization.
      Unregister();

      base.ShutDown();
    }

    public override void Initialize() {
      base.Initialize();

      // Joins the game pause layer only once the base is initialized; ShutDown undoes this through
      // Unregister.
      Register( PauseManager.ELayer.Game );
    }

    /////////////////////////////////////////
    //// Mono Event System Reply Functions //
    /////////////////////////////////////////
    public virtual void OnAnimatorMove() { }
    public virtual void OnRenderObject() { }
    public virtual void OnAnimatorIK( int layerIndex ) { }
    //////////////////////////////////////
    
    public virtual void OnControllerStateEnter( int stateIdentifier ) { }

    public virtual void OnControllerStateExit( int stateIdentifier ) { }

    /// <summary>
    /// Default false means the component never asks the controller to leave a state; the state
    /// callbacks around it are empty hooks.
    /// </summary>
    public virtual bool ControllerShouldExitState( int stateIdentifier ) { return false; }

    public virtual void OnControllerStateUpdate( int stateIdentifier ) { }

    public virtual void OnControllerStateFixedUpdate( int stateIdentifier ) { }

    public virtual void OnControllerStateLateUpdate( int stateIdentifier ) { }

    public virtual void Reset() { }

    ////////////////////////////
    //// IAvatarComponent ///////
    ////////////////////////////

    #region IAvatarComponent Members

    public virtual void CancelAllActions() { }

#region Idle      
    /// <summary>
    /// Readiness checks here and in the sections below default to false, so a component that
    /// overrides none of them never reports being ready for any action.
    /// </summary>
    public virtual bool IsReadyToIdle() { return false; }

    public virtual void Idle() { }
#endregion

#region Move
    public virtual bool IsReadyToMove() { return false; }

    public virtual bool IsTurningBack() { return false; }

    public virtual bool IsInField() { return false; }

    public virtual void Move( Vector3 direction, EMoveType moveType ) { }

    public virtual void Orient( Vector3 direction ) { }

    public virtual void Orient( Vector3 direction, float rotationSpeed ) { }

    public virtual float ComputeSpeed() { return 0.0F; }
#endregion

#region Ball 
    public virtual void SetHasBall( bool hasBall ) { }

    /// <summary>
    /// Typed owner taken from the base class; the position and team defaults below read through it.
    /// </summary>
    public Avatar Avatar { get { return BehaviourTyped; } }

    /// <summary>
    /// Without an override, the catch point and both hand positions collapse to the avatar's own
    /// position.
    /// </summary>
    public virtual Vector3 CatchPosition { get { return Avatar.Position; } }

    public virtual Vector3 LeftHandPosition { get { return Avatar.Position; } }

    public virtual Vector3 RightHandPosition { get { return Avatar.Position; } }

    public virtual void CatchBallInto( ref Transform inTransform, ref float animationTime, ref bool canRotate ) { }

    public virtual bool HasTheBall() { return false; }

    /// <summary>
    /// Unlike most queries here, this defaults to true, so a plain component does not block
    /// catching.
    /// </summary>
    public virtual bool IsAbleToCatchBall() { return true; }

    public virtual void DropBall( IBall ball ) { }

    public virtual bool IsBallControlled() { return false; }

    public virtual bool IsControllingBall() { return false; }

    public virtual void ControlBall( Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime, bool fromPass, EAction nextAction ) { }

#endregion

#region Shoot
    public virtual bool IsReadyToPrepareShoot() { return false; }
    
    public virtual void PrepareShoot( float angleBetweenDirAndGoalCenter, float gaugePercent ) { }

    /// <summary>
    /// The language requires every out argument to be set, so the default writes zero positions and
    /// an accuracy of 1, and returns 0.
    /// </summary>
    public virtual float ComputeShootCone( out Vector3 leftPos, out Vector3 rightPos, out Vector3 topPos, out float accuracy ) {
      leftPos = Vector3.zero;
      rightPos = Vector3.zero;
      topPos = Vector3.zero;
      accuracy = 1.0F;

      return 0.0F;
    }

    public virtual void Shoot() { }

    /// <summary>
    /// Returns false and leaves time and direction as the caller passed them; the shot and pass
    /// callbacks below likewise leave their ref arguments unchanged.
    /// </summary>
    public virtual bool AskedForShoot( IAvatar shooter, MelvoNia.Constants.Game.EShootType shootType, ref float time, ref Vector3 direction ) { return false; }

    public virtual void Shooted( ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType ) { }
#endregion

#region Pass
    public virtual bool IsReadyToPreparePass() { return false; }

    public virtual void PreparePass( IAvatar passDestination, float gaugePercent, bool center ) { }
    
    public virtual void Pass() { }
    
    public virtual void AskedForPass( IAvatar passSender, float gaugePercent, ref float time, ref Vector3 position, ref Vector3 ballPosition, ref EPassType passType ) { }

    public virtual void Passed( ref IAvatar passDestination, ref Vector3 ballDestination, ref Vector3 receiverPosition, ref float time, ref float gaugePercent, ref EPassType passType ) { }

    public virtual void MissControlPass() { }
#endregion

#region Tackle
    public virtual bool IsReadyToTackle() { return false; }

    public virtual bool IsTackling() { return false; }

    public virtual bool IsTackleDangerous() { return false; }

    public virtual Vector3 GetTacklePositionOffest() { return Vector3.zero; }

    public virtual void Tackle( Vector3 direction ) { }
#endregion

#region Dribble
    public virtual bool IsReadyToDribble() { return false; }

    public virtual void Dribble( Vector3 direction ) { }

    public virtual bool IsDribbling() { return false; }

    public virtual bool IsDribbleEvent( AvatarFinishedActionObservable observableObject ) { return false; }

    public virtual bool IsDribbleInvincible() { return false; }

    /// <summary>
    /// Reads Avatar.Team, so even this default needs the avatar to have a team.
    /// </summary>
    public virtual ETeam GetDribble() { return Avatar.Team.TeamEnum; }
#endregion

#region Fall
    public virtual void FallOnContact( Vector3 direction ) { }

    public virtual bool IsFalling() { return false; }
#endregion

#region Projection
    public virtual bool IsProjectable() { return false; }
#endregion

#region Mark the foul
    /// <summary>
    /// The setter discards its value, so the getter stays false until a subclass overrides both
    /// accessors.
    /// </summary>
    public virtual bool CanMarkTheFoul {
      get { return false; }
      set { }
    }

    public virtual void MarkTheFoul() { }

    public virtual bool IsMarkingTheFoul() { return false; }
#endregion

#region Interception
    public virtual bool IsGoalKeeper() { return false; }

    public virtual bool IsDiving() { return false; }

    public virtual bool IsBlocking() { return false; }

    public virtual bool HasBallInHands() { return false; }
#endregion

#region Special skill
    public virtual bool HasSpecialSkill( EAction skill ) { return false; }

    /// <summary>
    /// Answers ETeam.Count rather than a named team.
    /// </summary>
    public virtual ETeam SpecialSkillAvailable() { return ETeam.Count; }

    public virtual void SetSpecialSkillActive( bool active ) { }

    public virtual bool IsReadyToPrepareSpecialSkill( EAction skill ) { return false; }

    public virtual void PrepareSpecialSkillShoot( float angleBetweenDirAndGoalCenter, float gaugePercent ) { }

    public virtual void PrepareSpecialSkillPass( IAvatar passDestination, float gaugePercent, bool center ) { }

    public virtual void PrepareSpecialSkillDribble( Vector3 direction ) { }
    
    public virtual void PrepareSpecialSkillTackle( Vector3 direction ) { }

    public virtual void PrepareSpecialSkillAction() { }

    public virtual void SpecialSkill( Vector3 direction ) { }

    public virtual void SpecialSkillShootDone( ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType ) { }

    public virtual void SpecialSkillPassDone( ref IAvatar passDestination,  ref Vector3 passDirection, ref float time, ref float gaugePercent, ref float minSpeed, ref bool center ) { }

    public virtual void SpecialSkillDribbleDone()                                                             { }
    public virtual void SpecialSkillTackleDone()                                                              { }
    public virtual void SpecialSkillActionDone() { }

    public virtual bool IsInSpecialSkill() { return false; }
#endregion

#region Effects
    public virtual void Vanish() { }

    public virtual void Stun() { }

    public virtual void Curtsy() { }
#endregion

#region spawn
    public virtual void PlayAnimation( EAnimatorState animState ) { }

    public virtual bool IsPlayingAnimation( string animationClipName, int indexLayer ) { return false; }

#endregion

#region Animation
    public virtual void SetAnimatorState( EAnimatorState state ) { }

    /// <summary>
    /// SetAnimatorState ignores its argument and this getter returns EAnimatorState.Count, so by
    /// default the state read back never matches one that was set.
    /// </summary>
    public virtual EAnimatorState AnimatorState {
      get { return EAnimatorState.Count; }
    }
#endregion

#region Decorator
    /// <summary>
    /// Returns the component itself, so a plain component is its own result when a decorator is
    /// removed.
    /// </summary>
    public virtual IAvatarComponent RemoveDecorator() { return this; }
#endregion
    
    public virtual void DebugAvatar( EAvatarCapacity debug, bool active ) { }

    /// <summary>
    /// Defaults to true, so orientation is allowed unless a subclass forbids it.
    /// </summary>
    public virtual bool CanOrient() { return true; }

    public virtual void SelectPlayer( bool select ) { }

    public virtual void SetControllerColor( Color controllerColor ) { }

    public virtual bool IsHuman() { return false; }

    public virtual void CollisionWithAvatar( Avatar otherAvatar ) { }

    public virtual void ResetGoal() { }

    #endregion

    //////////////////////////
    //// IPausable ///////////
    //////////////////////////

    #region IPausable Members

    public virtual object[] Pause( object layer ) { return null; }

    /// <summary>
    /// Ignores both arguments, matching Pause, which saves no state and returns null.
    /// </summary>
    public virtual void Resume( object[] param, object layer ) { }

    /// <summary>
    /// Initialize calls this with PauseManager.ELayer.Game. An override that skips RegisterObject
    /// leaves the component outside the pause manager.
    /// </summary>
    public virtual void Register( object layer ) {
      PauseManager.Instance.RegisterObject( this, layer );
    }

    public virtual void Unregister() {
      // Takes no layer, unlike Register.
      PauseManager.Instance.UnregisterObject( this );
    }
    #endregion
  }
}
