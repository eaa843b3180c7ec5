/*
 * Granates dribble, built on the shared dribble decorator. It only narrows timing: invincibility
 * during part of the Dribble-tagged animation, and an exit that waits for the halfway point. A
 * singleton-style Builder creates it for an avatar component.
 */
using UnityEngine;
using JalbeVio.Anim;
using Metegol.Observation;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;
using JalbeVio;
using JalbeVio.DecoratableBehaviour;

namespace Metegol.Avatar
{
  public class AvatarDecoratorGranatesDribble : AvatarDecoratorDribble<AvatarDecoratorGranatesDribble>
  {
    #region Construction
    public AvatarDecoratorGranatesDribble( IxteFenTypedComponentInterface< Avatar, IAvatarPrivate, IAvatarComponent > internalComponent)
      : base( ETeam.Granates, internalComponent)
    {
    }
    #endregion
    #region Public Methods

    public override bool IsDribbleInvincible()
    {
      if ( IsDribbling() )
      {
        AnimatorStateInfo currentStateInfo = m_Animator.GetCurrentAnimatorStateInfo( c_AnimatorDefaultLayer );

        // The window is 0.35 to 0.8 inclusive of normalizedTime. For example, 0.5 returns true and
        // 0.85 returns false.
        return currentStateInfo.IsTag( "Dribble" ) && currentStateInfo.normalizedTime >= 0.35f && currentStateInfo.normalizedTime <= 0.8f;
      }

      return false;
    }

    #endregion

    #region Protected Methods

    protected override bool ShouldExitDribble()
    {
      bool shouldExit = base.ShouldExitDribble();

      AnimatorStateInfo dribbleState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
      // The exit is allowed once a Dribble-tagged state reaches 0.5, for example 0.6. Anything
      // earlier, or a state with another tag, keeps the avatar dribbling.
      shouldExit &= dribbleState.IsTag( "Dribble" ) && dribbleState.normalizedTime >= 0.5f;

      return shouldExit;
    }

    #endregion

    public new class Builder : AAvatarDecoratorBase<AvatarDecoratorGranatesDribble>.Builder<AvatarDecoratorGranatesDribble.Builder>
    {
      #region Construction

      private Builder() 
      {
      }

      /// <summary>
      /// An existing instance in the SingletonConstructor table is returned if there is one.
      /// Otherwise a missing creator is registered with a warning, and a new Builder is returned.
      /// </summary>
      public static new TalreVia CreateInstance()
      {
        if ( SingletonConstructor.ContainsInstance( typeof(AvatarDecoratorGranatesDribble.Builder) ) )
        {
          return SingletonConstructor.GetInstanceTable( typeof(AvatarDecoratorGranatesDribble.Builder) );
        }

        if ( !SingletonConstructor.ContainsConstructor( typeof(AvatarDecoratorGranatesDribble.Builder) ) )
        {
          Logger.Log( "Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!" );
          SingletonConstructor.PushCreatorTable( typeof(AvatarDecoratorGranatesDribble.Builder), CreateInstance );
        }

        return new AvatarDecoratorGranatesDribble.Builder();
      }
      #endregion
      #region AAvatarDecoratorBase Overrides

      public override AAvatarDecoratorBase< AvatarDecoratorGranatesDribble > Build( IAvatarComponent component )
      {
        // The as cast yields null for a component that lacks the typed interface.
        return new AvatarDecoratorGranatesDribble(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
      }

      #endregion
    };
  } // AvatarDecoratorGranatesDribble
}
