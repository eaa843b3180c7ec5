/*
 * Adds a Dribble special skill to foosball avatars on top of the AvatarDecoratorSpecialSkill state
 * machine, with two generic bases and two team decorators built on them. A run is gated by
 * IsReadyToPrepareSpecialSkill, started by a Prepare call, and then moves through the Prepare,
 * SpecialSkill and FinishSpecialSkill states, each driven by its Enter, Update, ShouldExit and
 * ExitFrom hooks. Each base keeps its own m_IsSpecialSkillActive flag, which stays true while the
 * base class's flag is switched off for the run; ExitFromFinishSpecialSkill sets both back to
 * true. Each team decorator has a nested Builder that registers itself with SingletonConstructor
 * and creates the decorator for an avatar component.
 */
using MelvoNia.Constants;
using UnityEngine;
 
namespace Metegol.Avatar
{
	using Game = MelvoNia.Constants.Game;
	/// <summary>
	/// Generic base whose Dribble skill waits in the prepare state until a subclass sets
	/// m_ReadyToSpecialSkill, then plays the SpecialSkill animator state.
	/// </summary>
	public class AvatarDecoratorActionSS<SubclassType> : AvatarDecoratorSpecialSkill<SubclassType>
		where SubclassType : AvatarDecoratorActionSS<SubclassType>
    {
		/// <summary>
		/// Cleared on entering prepare; while m_IsSpecialSkillActive is true, prepare cannot end
		/// until a subclass sets this back to true.
		/// </summary>
		protected bool m_ReadyToSpecialSkill = false;
		/// <summary>
		/// Local copy of the active flag; Prepare calls switch off only the base class's flag, so
		/// this one stays true for the whole run.
		/// </summary>
		protected bool m_IsSpecialSkillActive = true;

		public AvatarDecoratorActionSS(Game.ETeam team,
			JalbeVio.DecoratableBehaviour.IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) : base(team, internalComponent)
		{
		}

		public override bool HasSpecialSkill(Game.EAction skill)
		{
			if (skill == Game.EAction.Dribble)
            {
				return true;
            }
			return base.HasSpecialSkill(skill);
		}

		public override void SetSpecialSkillActive(bool active)
		{
			base.SetSpecialSkillActive(active);
			m_IsSpecialSkillActive = active;
		}

		public override bool IsReadyToPrepareSpecialSkill(Game.EAction skill)
		{
			// Since ret starts true, the Dribble branch is simply HasTheBall() &&
			// !IsTurningBack(); every other skill is decided by the base.
			bool ret = true;
			if (skill == Game.EAction.Dribble)
            {
				ret &= HasTheBall();
				ret &= !IsTurningBack();
			}
			else
            {
				ret = base.IsReadyToPrepareSpecialSkill(skill);
            }
			return ret;
		}

		public override void PrepareSpecialSkillAction()
		{
			if (m_IsSpecialSkillActive)
			{
				// Calls the base version directly so that m_IsSpecialSkillActive stays true,
				// letting the later state hooks still run their team-specific steps.
				base.SetSpecialSkillActive(false);
			}
			base.PrepareSpecialSkillAction();
		}

		protected override void EnterInPrepareSpecialSkill()
		{
			base.EnterInPrepareSpecialSkill();
			if (m_IsSpecialSkillActive)
			{
				// Each new prepare starts not ready, so a true value left from an earlier run
				// cannot end prepare at once.
				m_ReadyToSpecialSkill = false;
			}
		}

		protected override bool ShouldExitPrepareSpecialSkill()
		{
			bool ret = base.ShouldExitPrepareSpecialSkill();
			if (m_IsSpecialSkillActive)
			{
				// The base condition and the ready flag must both hold, e.g. base true with ready
				// false keeps the avatar in prepare.
				ret &= m_ReadyToSpecialSkill;
			}
			return ret;
		}

		public override void SpecialSkillActionDone()
		{
			base.SpecialSkillActionDone();
		}

		protected override void EnterInSpecialSkill()
		{
			base.EnterInSpecialSkill();
			if (m_IsSpecialSkillActive)
			{
				SetAnimatorTeam();
				SetAnimatorState(EAnimatorState.SpecialSkill);
			}
		}

		protected override void ExitFromSpecialSkill()
		{
			base.ExitFromSpecialSkill();
		}

		protected override void EnterInFinishSpecialSkill()
		{
			base.EnterInFinishSpecialSkill();
		}

		protected override void UpdateFinishSpecialSkill()
		{
			base.UpdateFinishSpecialSkill();
		}

		protected override void ExitFromFinishSpecialSkill()
		{
			base.ExitFromFinishSpecialSkill();
			// Goes through the override, so both the base class's flag and m_IsSpecialSkillActive
			// are set back to true, ready for the next run.
			SetSpecialSkillActive(true);
		}
	}
 
	/// <summary>
	/// Same flow as AvatarDecoratorActionSS, with the prepare step taking a direction and the
	/// avatar reported as dribbling from prepare until the finish state ends.
	/// </summary>
	public class AvatarDecoratorDribbleSS<SubclassType> : AvatarDecoratorSpecialSkill<SubclassType>
		where SubclassType : AvatarDecoratorDribbleSS<SubclassType>
    {
		/// <summary>
		/// Set on entering prepare and cleared in ExitFromFinishSpecialSkill; it is ORed into
		/// IsDribbling for that span.
		/// </summary>
		protected bool m_IsDribbling = false;
		protected bool m_ReadyToSpecialSkill = false;
		protected bool m_IsSpecialSkillActive = true;

		public AvatarDecoratorDribbleSS(Game.ETeam team,
			JalbeVio.DecoratableBehaviour.IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) : base(team, internalComponent)
		{
		}

		public override bool IsDribbling()
		{
			// True if either the base reports dribbling or this decorator's run is in progress.
			return base.IsDribbling() || m_IsDribbling;
		}

		public override bool HasSpecialSkill(Game.EAction skill)
		{
			if (skill == Game.EAction.Dribble)
            {
				return true;
            }
			return base.HasSpecialSkill(skill);
		}

		public override void SetSpecialSkillActive(bool active)
		{
			base.SetSpecialSkillActive(active);
			m_IsSpecialSkillActive = active;
		}

		public override bool IsReadyToPrepareSpecialSkill(Game.EAction skill)
		{
			bool ret = true;
			if (skill == Game.EAction.Dribble)
            {
				ret &= HasTheBall();
				ret &= !IsTurningBack();
			}
			else
            {
				ret = base.IsReadyToPrepareSpecialSkill(skill);
            }
			return ret;
		}

		public override void PrepareSpecialSkillDribble(Vector3 direction)
		{
			if (m_IsSpecialSkillActive)
			{
				// Calls the base version directly so that m_IsSpecialSkillActive stays true for
				// the state hooks of this run.
				base.SetSpecialSkillActive(false);
			}
			base.PrepareSpecialSkillDribble(direction);
		}

		protected override void EnterInPrepareSpecialSkill()
		{
			base.EnterInPrepareSpecialSkill();
			if (m_IsSpecialSkillActive)
			{
				m_ReadyToSpecialSkill = false;
				m_IsDribbling = true;
				// Avatar.Stats.Dribble is called once each time prepare is entered with the local
				// flag set.
				Avatar.Stats.Dribble();
			}
		}

		protected override bool ShouldExitPrepareSpecialSkill()
		{
			bool ret = base.ShouldExitPrepareSpecialSkill();
			if (m_IsSpecialSkillActive)
			{
				ret &= m_ReadyToSpecialSkill;
			}
			return ret;
		}

		public override void SpecialSkillDribbleDone()
		{
			base.SpecialSkillDribbleDone();
		}

		protected override void EnterInSpecialSkill()
		{
			base.EnterInSpecialSkill();
			if (m_IsSpecialSkillActive)
			{
				SetAnimatorTeam();
				SetAnimatorState(EAnimatorState.SpecialSkill);
			}
		}

		protected override void ExitFromSpecialSkill()
		{
			base.ExitFromSpecialSkill();
		}

		protected override void EnterInFinishSpecialSkill()
		{
			base.EnterInFinishSpecialSkill();
		}

		protected override void UpdateFinishSpecialSkill()
		{
			base.UpdateFinishSpecialSkill();
		}

		protected override void ExitFromFinishSpecialSkill()
		{
			base.ExitFromFinishSpecialSkill();
			// Re-enables both flags before m_IsDribbling is cleared, so IsDribbling turns false
			// only after the run has ended.
			SetSpecialSkillActive(true);
			m_IsDribbling = false;
		}
	}
 
	/// <summary>
	/// Ice team decorator: prepare is ready at once and launches the ice plane effect, and the
	/// skill state ends when the animation is three quarters done.
	/// </summary>
	public class AvatarDecoratorEasternIceCubesSS : AvatarDecoratorActionSS<AvatarDecoratorEasternIceCubesSS>
		{
		/// <summary>
		/// Stays null if the special-skill object or its component is missing;
		/// EnterInPrepareSpecialSkill checks for that.
		/// </summary>
		private Foosball.Avatar.Tools.EasternIcecubesIce m_IcePlane = null;

		public AvatarDecoratorEasternIceCubesSS(
		    JalbeVio.DecoratableBehaviour.IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent)
		  : base(Game.ETeam.EasternIceCubes, internalComponent)
			{
			// The special-skill object is switched on and its ice component cached only if the
			// IsValid check passes.
			GameObject go = Avatar.GetSpecialSkillObject(Game.ESpecialSkillObject.FoosballEasternIceCubesSSFXPlaneMan);
			if (UnityEngineExtensions.IsValid(go, "AvatarDecoratorEasternIcecubes.FoosballEasternIceCubesSSFXPlaneMan"))
				{
				go.SetActive(true);
				m_IcePlane = go.GetComponent<Foosball.Avatar.Tools.EasternIcecubesIce>();
				UnityEngineExtensions.IsValid(m_IcePlane, "AvatarDecoratorEasternIcecubes.EasternIcecubesIce");
				}
 
			// Adds a CurveEventDetector to the avatar's GameObject, set to the SFX_SpecialSkill
			// curve at value 0.2 on the right-hand bone, with one sound effect and the avatar as
			// its sound interface.
			CurveEventDetector specialSkillCurveEventDetector = Avatar.GameObject.AddComponent<CurveEventDetector>();
			specialSkillCurveEventDetector.m_CurveName = "SFX_SpecialSkill";
			specialSkillCurveEventDetector.m_CurveValue = 0.2f;
			specialSkillCurveEventDetector.m_AffectedNode = JalbeVio.Finder.FindTransform(Avatar.Transform, "BipedMan R Hand");
			specialSkillCurveEventDetector.m_SoundEffects = new SoundEffect[1];
			specialSkillCurveEventDetector.m_SoundEffects[0] = new SoundEffect();
			specialSkillCurveEventDetector.m_SoundEffects[0].m_RandomSound = true;
			specialSkillCurveEventDetector.m_SoundEffects[0].m_SoundId = "SpecialSkill_Effect";
			specialSkillCurveEventDetector.SoundsInterface = Avatar;
			}
 
		protected override void EnterInPrepareSpecialSkill()
			{
			base.EnterInPrepareSpecialSkill();
			if (m_IsSpecialSkillActive)
			{
				// Runs after the base has cleared the flag, so the ready flag is set again on the
				// same entry and prepare can end as soon as the base condition allows.
				m_ReadyToSpecialSkill = true;
			}
			if(m_IcePlane != null)
				{
				m_IcePlane.LaunchIcing();
				}
			// The int overload of UnityEngine.Random.Range excludes its upper bound, so the id is
			// always Freeze_1 or Freeze_2.
			string effectId = "Freeze_" + Random.Range(1, 3);
			Avatar.PlaySound(effectId, false, 1f, Avatar.Transform);
			}
 
		public override bool IsReadyToPrepareSpecialSkill(Game.EAction skill)
			{
			bool ret = true;
			// Unlike the base, Dribble here does not need the ball: only not turning back is
			// checked.
			if (skill == Game.EAction.Dribble)
            {
				ret &= !IsTurningBack();
            }
			else
            {
				ret = base.IsReadyToPrepareSpecialSkill(skill);
            }
			return ret;
			}
 
		protected override void ExitFromSpecialSkill()
			{
			base.ExitFromSpecialSkill();
			// Sets the animator back to Idle whenever the skill state is left, whether or not the
			// local flag is set.
			SetAnimatorState(EAnimatorState.Idle);
			}
 
		protected override bool ShouldExitSpecialSkill()
			{
			bool ret = base.ShouldExitSpecialSkill();
			if (m_IsSpecialSkillActive)
			{
				AnimatorStateInfo currentBaseState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
				// Needs the current state on the default layer to be tagged SpecialSkill and at
				// least 0.75 of the way through its clip, e.g. 0.5 keeps the state running.
				ret &= currentBaseState.IsTag("SpecialSkill") && currentBaseState.normalizedTime >= 0.75f;
			}
			return ret;
			}
 
		public override bool IsDribbleInvincible()
			{
			// Always true for this team, whatever the base returns.
			return true;
			}
 
		public class Builder : AAvatarDecoratorBase<AvatarDecoratorEasternIceCubesSS>.Builder<AvatarDecoratorEasternIceCubesSS.Builder>
		{
			private Builder() {}
			public static JalbeVio.TalreVia CreateInstance()
				{
				// Returns the already registered instance if there is one; otherwise registers
				// CreateInstance as the creator when none exists, logging a warning, and returns a
				// new Builder.
				if(JalbeVio.SingletonConstructor.ContainsInstance(typeof(AvatarDecoratorEasternIceCubesSS.Builder)))
					{
					return JalbeVio.SingletonConstructor.GetInstanceTable(typeof(AvatarDecoratorEasternIceCubesSS.Builder));
					}
				if(!JalbeVio.SingletonConstructor.ContainsConstructor(typeof(AvatarDecoratorEasternIceCubesSS.Builder)))
					{
					JalbeVio.Logger.Log("Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
					JalbeVio.SingletonConstructor.PushCreatorTable(typeof(AvatarDecoratorEasternIceCubesSS.Builder), CreateInstance);
					}
				return new AvatarDecoratorEasternIceCubesSS.Builder();
				}
			public override AAvatarDecoratorBase<AvatarDecoratorEasternIceCubesSS> Build(IAvatarComponent component)
				{
				// The 'as' cast yields null when the component does not implement that interface,
				// and null is then passed to the constructor.
				return new AvatarDecoratorEasternIceCubesSS(component as JalbeVio.DecoratableBehaviour.IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
				}
			} // End of class Builder
		} // End of class AvatarDecoratorEasternIceCubesSS
 
	/// <summary>
	/// Red team decorator: prepare ends when the StartSpecialSkill animation reaches 0.6, the
	/// dribble then lasts 0.5 s at 1.5x animator speed while turning toward the input, and finish
	/// ends when EndSpecialSkill reaches 0.7.
	/// </summary>
	public class AvatarDecoratorGranatesSS : AvatarDecoratorDribbleSS<AvatarDecoratorGranatesSS>
		{
		/// <summary>
		/// 540 degrees per second in radians, about 9.42 rad/s, scaled by deltaTime and the
		/// avatar's move easiness in SpecialSkill.
		/// </summary>
		private const float c_RotationSpeedWithBall = 540f * Mathf.Deg2Rad;
		/// <summary>
		/// Seconds of dribble time needed, counted in UpdateSpecialSkill, before the skill state
		/// may end.
		/// </summary>
		private const float c_DribbleDuration = 0.5f;
		private const float c_AnimatorSpeed = 1.5f;
		private float m_DribbleTime = 0f;
		private GameObject m_BallFX;
		private GameObject m_Trail;
 
		public AvatarDecoratorGranatesSS(
		    JalbeVio.DecoratableBehaviour.IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent)
		  : base(Game.ETeam.Granates, internalComponent)
			{
			// This first detector drives the particle object at the GFX_specialSkill curve value
			// 0.3 on Ball_Node_Translate and has no sounds.
			Avatar.ActivateSkillObject(Game.ESpecialSkillObject.FoosballGranatesSSFX, true);
 
			CurveEventDetector fxCurveEventDetector = Avatar.GameObject.AddComponent<CurveEventDetector>();
			// CurveDetector
			fxCurveEventDetector.m_CurveName = "GFX_specialSkill";
			fxCurveEventDetector.m_CurveValue = 0.3f;
			fxCurveEventDetector.m_AffectedNode = JalbeVio.Finder.FindTransform(Avatar.Transform, "Ball_Node_Translate");
			// ParticleAnimator
			fxCurveEventDetector.m_ParticlesAnimators = new ParticlesAnimator[1];
			fxCurveEventDetector.m_ParticlesAnimators[0] = new ParticlesAnimator();
			fxCurveEventDetector.m_ParticlesAnimators[0].m_InstantiateParticles = false; // instantiate once
			fxCurveEventDetector.m_ParticlesAnimators[0].m_StopAtLeave = true; // With true, it's used to stop the system
			GameObject specialSkillObject = Avatar.GetSpecialSkillObject(Game.ESpecialSkillObject.FoosballGranatesSSFX);
			if (UnityEngineExtensions.IsValid(specialSkillObject, "AvatarDecoratorGranates.SSFX"))
				{
				// Object with VFX for Instantiate: la esfera de distorsión.
				fxCurveEventDetector.m_ParticlesAnimators[0].m_ObjectWithParticles = specialSkillObject;
 
				// Ball que se activará y desactivará dependiendo de si esta durante el especial
				m_BallFX = JalbeVio.Finder.FindGameObject(specialSkillObject, "Ball");
				// The Ball and Trail children start hidden and are only shown between
				// EnterInSpecialSkill and ExitFromSpecialSkill.
				if (m_BallFX != null)
					{
					m_BallFX.SetActive(false);
					}
 
				// Trail que se activará y desactivará dependiendo de si esta durante el especial
				m_Trail = JalbeVio.Finder.FindGameObject(specialSkillObject, "Trail");
				if (m_Trail != null)
					{
					m_Trail.SetActive(false);
					}
				}
			fxCurveEventDetector.m_SoundEffects = new SoundEffect[0];
 
			// This second detector plays the single SpecialSkill_Effect sound at the
			// SFX_SpecialSkill curve value 0.2 on the right-hand bone.
			CurveEventDetector specialSkillCurveEventDetector = Avatar.GameObject.AddComponent<CurveEventDetector>();
			specialSkillCurveEventDetector.m_CurveName = "SFX_SpecialSkill";
			specialSkillCurveEventDetector.m_CurveValue = 0.2f;
			specialSkillCurveEventDetector.m_AffectedNode = JalbeVio.Finder.FindTransform(Avatar.Transform, "BipedMan R Hand");
			specialSkillCurveEventDetector.m_SoundEffects = new SoundEffect[1];
			specialSkillCurveEventDetector.m_SoundEffects[0] = new SoundEffect();
			specialSkillCurveEventDetector.m_SoundEffects[0].m_RandomSound = true;
			specialSkillCurveEventDetector.m_SoundEffects[0].m_SoundId = "SpecialSkill_Effect";
			specialSkillCurveEventDetector.SoundsInterface = Avatar;
			}
 
		public override bool IsDribbleInvincible()
			{
			return base.IsDribbleInvincible();
			}
 
		protected override void UpdatePrepareSpecialSkill()
			{
			base.UpdatePrepareSpecialSkill();
			if (m_IsSpecialSkillActive)
			{
				AnimatorStateInfo currentBaseState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
				// Recomputed every prepare update, so it is true only while the StartSpecialSkill
				// state is at 0.6 or more of its clip, e.g. 0.59 keeps prepare running.
				m_ReadyToSpecialSkill = currentBaseState.IsTag("StartSpecialSkill") && currentBaseState.normalizedTime >= 0.6f;
			}
			}
 
		protected override void EnterInPrepareSpecialSkill()
			{
			base.EnterInPrepareSpecialSkill();
			if (m_IsSpecialSkillActive)
			{
				SetAnimatorTeam();
				// The animator goes to the SpecialSkill state as early as prepare, because the
				// StartSpecialSkill tag tested in UpdatePrepareSpecialSkill has to be reached from
				// here.
				SetAnimatorState(EAnimatorState.SpecialSkill);
				Avatar.PlaySound("SpecialSkill_Effect", true, 1f, Avatar.Transform);
			}
			}
 
		public override void SpecialSkill(Vector3 direction)
			{
			if (m_IsSpecialSkillActive)
			{
				// A direction with squared length up to 1e-05, which is a length of about 0.0032,
				// is replaced by the avatar's forward so Orient always gets a usable heading.
				if (direction.sqrMagnitude <= 1e-05f)
				{
					direction = Avatar.Forward;
				}
				// Turn step for this frame, e.g. at deltaTime 1/60 with both easiness factors 1:
				// 9.42 * 0.0167, about 0.157 rad or 9 degrees.
				Orient(direction, c_RotationSpeedWithBall * Time.deltaTime * Avatar.Stats.MoveEasiness * Avatar.MoveEasinessCoef);
			}
			// The base receives the replaced direction when the input was near zero.
			base.SpecialSkill(direction);
			}
 
		protected override void EnterInSpecialSkill()
			{
			base.EnterInSpecialSkill();
			if (m_IsSpecialSkillActive)
			{
				if (m_BallFX != null)
				{
					m_BallFX.SetActive(true);
				}
				if (m_Trail != null)
				{
					m_Trail.SetActive(true);
				}
				m_Animator.AnimSpeed = c_AnimatorSpeed;
				// Restarting the timer here gives each run a full 0.5 s, whatever time was left
				// from an earlier run.
				m_DribbleTime = 0f;
			}
			}
 
		protected override void ExitFromSpecialSkill()
			{
			base.ExitFromSpecialSkill();
			SetAnimatorState(EAnimatorState.Idle);
			// The Ball and Trail effects are hidden on every exit, even when the local flag is
			// false.
			if(m_BallFX != null)
				{
				m_BallFX.SetActive(false);
				}
			if(m_Trail != null)
				{
				m_Trail.SetActive(false);
				}
			}
 
		protected override void UpdateSpecialSkill()
			{
			base.UpdateSpecialSkill();
			if (m_IsSpecialSkillActive)
			{
				m_DribbleTime += Time.deltaTime;
			}
			}
 
		protected override bool ShouldExitSpecialSkill()
			{
			bool ret = base.ShouldExitSpecialSkill();
			if (m_IsSpecialSkillActive)
			{
				// The skill ends once the base agrees and the timer reaches 0.5 s, e.g. about 30
				// frames at 60 fps.
				ret &= m_DribbleTime >= c_DribbleDuration;
			}
			return ret;
			}
 
		protected override void ExitFromFinishSpecialSkill()
			{
			base.ExitFromFinishSpecialSkill();
			// Puts back the normal animator speed that EnterInSpecialSkill had set to 1.5; this
			// runs after the base has re-enabled the flags.
			m_Animator.AnimSpeed = 1f;
			}
 
		protected override bool ShouldExitFinishSpecialSkill()
			{
			bool ret = base.ShouldExitFinishSpecialSkill();
			if (m_IsSpecialSkillActive)
			{
				AnimatorStateInfo currentBaseState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
				// Finish ends only once the EndSpecialSkill state on the default layer is at least
				// 0.7 of the way through its clip.
				ret &= currentBaseState.IsTag("EndSpecialSkill") && currentBaseState.normalizedTime >= 0.7f;
			}
			return ret;
			}
 
		public class Builder : AAvatarDecoratorBase<AvatarDecoratorGranatesSS>.Builder<AvatarDecoratorGranatesSS.Builder>
		{
			private Builder() {}
			public static JalbeVio.TalreVia CreateInstance()
				{
				// Returns the registered instance if there is one; otherwise registers
				// CreateInstance as the creator when none exists, logging a warning, and returns a
				// new Builder.
				if(JalbeVio.SingletonConstructor.ContainsInstance(typeof(AvatarDecoratorGranatesSS.Builder)))
					{
					return JalbeVio.SingletonConstructor.GetInstanceTable(typeof(AvatarDecoratorGranatesSS.Builder));
					}
				if(!JalbeVio.SingletonConstructor.ContainsConstructor(typeof(AvatarDecoratorGranatesSS.Builder)))
					{
					JalbeVio.Logger.Log("Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
					JalbeVio.SingletonConstructor.PushCreatorTable(typeof(AvatarDecoratorGranatesSS.Builder), CreateInstance);
					}
				return new AvatarDecoratorGranatesSS.Builder();
				}
			public override AAvatarDecoratorBase<AvatarDecoratorGranatesSS> Build(IAvatarComponent component)
				{
				// A component that is not the typed interface becomes null through the 'as' cast
				// before it reaches the constructor.
				return new AvatarDecoratorGranatesSS(component as JalbeVio.DecoratableBehaviour.IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
				}
			} // End of class Builder
		} // End of class AvatarDecoratorGranatesSS
}
