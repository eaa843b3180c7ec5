/*
 * Turns a pass into a team special skill. When the skill is armed, the destination chosen while
 * preparing is kept, and the finished pass is then aimed at it with a full gauge. A pass can only
 * be prepared while the avatar holds the ball and is not turning back. The class keeps its own
 * m_IsSpecialSkillActive flag apart from the base one. Preparing clears only the base flag, so the
 * local flag still gates the animator and exit checks through the skill. Both flags are set back
 * to true when the finish state exits. The skill state ends once the animator's "passed" parameter
 * is raised.
 */
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Graphics;
using UnityEngine;
using JalbeVio.Anim;
using JalbeVio.DecoratableBehaviour;


namespace PassToTen.Avatar
{

  /// <summary>
  /// SubclassType must be the concrete derived decorator, so the generic base members are typed by
  /// that class.
  /// </summary>
  public class AvatarDecoratorPassSS<SubclassType> : AvatarDecoratorSpecialSkill<SubclassType> where SubclassType : AvatarDecoratorPassSS<SubclassType>
  {

    #region Constructors ------------------------------------
		public AvatarDecoratorPassSS(
      MelvoNia.Constants.Game.ETeam team, 
      IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) : base(team, internalComponent)
		{
      // Hashed once here so the per-frame IsAnimatorPassed check looks the parameter up by
      // integer.
      c_Animator_PassedVar = Mecanimator.StringToHash ("passed");

      // These overwrite the base class's initial 0.5 and 0.75, because a constructor body runs
      // after the base field initializers.
      m_ZoomInDistance = 1.5f;
      // (1.5 + 1.0) / 2.0 = 1.25, halfway between the zoom-in distance and 1.
      m_ReducedZoomInDistance = (m_ZoomInDistance + 1.0f) / 2.0f;
    }
    #endregion


    #region Virtual Functions. Overriding Avatar behaviour ----


    /// <summary>
    /// Pass is reported as a special skill here, and any other action is answered by the base
    /// class.
    /// </summary>
    public override bool HasSpecialSkill (MelvoNia.Constants.Game.EAction skill)
    {
      if (skill == MelvoNia.Constants.Game.EAction.Pass)
      {
        return true;
      }

      return base.HasSpecialSkill (skill);
    }
    /// <summary>
    /// Keeps the base flag and the local copy in step. The local copy is what the state hooks below
    /// test.
    /// </summary>
    public override void SetSpecialSkillActive (bool active)
    {
      base.SetSpecialSkillActive (active);

      m_IsSpecialSkillActive = active;
    }

    #region Player states. Actions ----------------------


    /// <summary>
    /// Unlike the shoot variant, the local armed flag is not checked here. For any action other
    /// than Pass, only the base answer counts.
    /// </summary>
    public override bool IsReadyToPrepareSpecialSkill (MelvoNia.Constants.Game.EAction skill)
    {
      bool bReadyToPrepare = true;

      if (skill == MelvoNia.Constants.Game.EAction.Pass)
      {
        bReadyToPrepare &= HasTheBall ();
        bReadyToPrepare &= !IsTurningBack ();
      }
      else
      {
        bReadyToPrepare = base.IsReadyToPrepareSpecialSkill (skill);
      }

      return bReadyToPrepare;
    }

    /// <summary>
    /// When armed, this calls base.SetSpecialSkillActive rather than this class's override, so only
    /// the base flag drops and m_IsSpecialSkillActive stays true for the rest of the skill. The
    /// gauge and destination are stored for SpecialSkillPassDone. When not armed, nothing is
    /// stored.
    /// </summary>
    public override void PrepareSpecialSkillPass (IAvatar passDestination, float gaugePercent, bool center)
    {

      if (m_IsSpecialSkillActive)
      {
        base.SetSpecialSkillActive (false);

        m_SS_GaugePercent = gaugePercent;

        // Maintain pass destination
        m_PassDestination = passDestination;
      }


      base.PrepareSpecialSkillPass (passDestination, gaugePercent, center);
    }

    protected override void EnterInPrepareSpecialSkill ()
    {
      base.EnterInPrepareSpecialSkill ();

      // Setting the ready flag is what lets ShouldExitPrepareSpecialSkill end the prepare state.
      // This class never clears the flag.
      if (m_IsSpecialSkillActive)
      {
        m_ReadyToSpecialSkill = true;
      }
    }
    protected override void UpdatePrepareSpecialSkill ()
    {
      base.UpdatePrepareSpecialSkill ();
    }
    protected override bool ShouldExitPrepareSpecialSkill ()
    {
      bool bExitSpecialSkill = base.ShouldExitPrepareSpecialSkill ();

      // The prepare state ends only when the base agrees and the ready flag is true.
      bExitSpecialSkill &= m_ReadyToSpecialSkill;

      return bExitSpecialSkill;
    }

    public override void SpecialSkillPassDone (ref IAvatar passDestination, 
                                               ref Vector3 passDirection, 
                                               ref float time, 
                                               ref float gaugePercent, 
                                               ref float minSpeed, 
                                               ref bool center)
    {
      // The base fills the ref values first, so the armed branch below overrides whatever it
      // chose.
      base.SpecialSkillPassDone(ref passDestination, ref passDirection, ref time, ref gaugePercent, ref minSpeed, ref center);

      if (m_IsSpecialSkillActive)
      {
        // With a null destination the pass goes 10 units along the avatar's forward. Otherwise it
        // goes from the avatar's catch position to the destination's, unnormalized. Example: from
        // (0,0,0) to (4,0,3) gives a direction of length 5.
        passDestination = m_PassDestination;
        if (passDestination != null)
        {
          passDirection = passDestination.CatchPosition - Avatar.CatchPosition;
        }
        else
        {
          passDirection = Avatar.Forward * 10.0f;
        }
        gaugePercent = 1.0f;
      }
    }

    protected override void EnterInSpecialSkill ()
    {
      base.EnterInSpecialSkill ();

      if (m_IsSpecialSkillActive)
      {
        // The team id must reach the animator before the SpecialSkill state is selected.
        SetAnimatorTeam ();
        SetAnimatorState (EAnimatorState.SpecialSkill);
      }
    }
    protected override bool ShouldExitSpecialSkill ()
    {
      bool bExitSpecialSkill = base.ShouldExitSpecialSkill ();

      if (m_IsSpecialSkillActive)
      {
        // While armed, the skill state also waits for the "passed" parameter.
        bExitSpecialSkill &= IsAnimatorPassed ();
      }

      return bExitSpecialSkill;
    }
    protected override void ExitFromSpecialSkill ()
    {
      base.ExitFromSpecialSkill ();
    }

    protected override void EnterInFinishSpecialSkill ()
    {
      base.EnterInFinishSpecialSkill ();
    }
    protected override void UpdateFinishSpecialSkill ()
    {
      base.UpdateFinishSpecialSkill ();
    }
    protected override void ExitFromFinishSpecialSkill ()
    {
      base.ExitFromFinishSpecialSkill ();

      // Runs after the base has cleared the animator's team value. It re-arms both flags so the
      // next pass can be special again.
      SetSpecialSkillActive (true);
    }

    #endregion
    #endregion
    #region Non-Virtual. Users behaviour building functionalities -

    protected bool IsAnimatorPassed ()
    {
      // A float parameter of 0.05 or more counts as passed, while 0.04 does not.
      bool bPassed = m_Animator.GetFloat (c_Animator_PassedVar) >= 0.05f;

      return bPassed;
    }
    #endregion
    #region Non-Virtual Attributes. -------------------------

    /// <summary>
    /// Exposes the gauge stored by PrepareSpecialSkillPass to subclasses.
    /// </summary>
    protected float SpecialSkillGaugePercent
    {
      get
      {
        return m_SS_GaugePercent;
      }
      set
      {
        m_SS_GaugePercent = value;
      }
    }


    #endregion
    #region Non-Virtual Attributes. Only visible for children -------------------------

    private const float c_RotationSpeedWithBall = 9.424778f;

    protected bool m_ReadyToSpecialSkill = false;

    /// <summary>
    /// Destination saved at preparation and read back in SpecialSkillPassDone. It is null until an
    /// armed pass is prepared.
    /// </summary>
    private IAvatar m_PassDestination = null;

    protected float m_SS_GaugePercent = 0.0f;

    protected bool m_IsSpecialSkillActive = true;

    protected readonly int c_Animator_PassedVar = -1;


    #endregion
  }
}
