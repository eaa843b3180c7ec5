/*
 * Gives one team's avatar a special skill on the action-started flow. Preparing launches an ice
 * effect and a freeze sound, and the skill animation is held until three quarters of it has
 * played. The constructor switches on the ice plane object, keeps its EasternIcecubesIce
 * component, and adds a curve detector that plays a sound at the right hand. A Builder creates the
 * decorator around an avatar component, and IsDribbleInvincible always returns true.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using JalbeVio.DecoratableBehaviour;
using Foosball.Avatar.Tools;

namespace Foosball.Avatar
{
	/**
	 * @brief 'Special Skill' extension for a 'Avatar'.
	 */ 
	public class AvatarDecoratorEasternIceCubesSS : AvatarDecoratorActionSS<AvatarDecoratorEasternIceCubesSS>
	{
		#region Builder

		public new class Builder : AAvatarDecoratorBase<AvatarDecoratorEasternIceCubesSS>.Builder<AvatarDecoratorEasternIceCubesSS.Builder>
		{
			private Builder()
			{
			}
			
			/// <summary>
			/// Returns the instance already held in the singleton table for Builder. If none is
			/// held, it logs a warning and registers CreateInstance as creator when none is listed,
			/// then returns a new Builder.
			/// </summary>
			public static new JalbeVio.TalreVia CreateInstance()
			{
				if(JalbeVio.SingletonConstructor.ContainsInstance(typeof(Builder)))
				{
					return JalbeVio.SingletonConstructor.GetInstanceTable(typeof(Builder));
				}
				
				if(!JalbeVio.SingletonConstructor.ContainsConstructor(typeof(Builder)))
				{
					JalbeVio.Logger.Log("Warning", 
					                   "Builder.CreateInstance() was called without being defined in SingletonCreator "+
					                   "tables. This function is not meant to be used directly!");
					JalbeVio.SingletonConstructor.PushCreatorTable(typeof(Builder),CreateInstance);
				}
				
				return new Builder();
			}
			
			public override AAvatarDecoratorBase<AvatarDecoratorEasternIceCubesSS> Build(IAvatarComponent component)
			{
				// The 'as' cast passes null to the constructor when the component does not
				// implement the typed interface.
				return new AvatarDecoratorEasternIceCubesSS(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate,IAvatarComponent>);
			}
		}

		#endregion
		
		#region Constructor
		public AvatarDecoratorEasternIceCubesSS(IxteFenTypedComponentInterface<Avatar,IAvatarPrivate,IAvatarComponent> internalComponent)
			: base(ETeam.EasternIceCubes, internalComponent)
		{
			GameObject iceBlockPrefab = Avatar.GetSpecialSkillObject(ESpecialSkillObject.FoosballEasternIceCubesSSFXPlaneMan);
			// m_IcePlane stays null when the prefab is not valid, which is why preparation checks
			// it before icing.
			if(iceBlockPrefab.IsValid("AvatarDecoratorEasternIcecubes.SSFXStart"))
			{
				iceBlockPrefab.SetActive(true);
				m_IcePlane = iceBlockPrefab.GetComponent<EasternIcecubesIce>();
			}
			
			CurveEventDetector ssStart = Avatar.GameObject.AddComponent<CurveEventDetector>();
			ssStart.m_CurveName = "SFX_SpecialSkill";
			// The sound fires when the SFX_SpecialSkill animation curve reaches 0.2, at the
			// right-hand node.
			ssStart.m_CurveValue = 0.2f;
			ssStart.m_AffectedNode = JalbeVio.Finder.FindTransform(Avatar.Transform, "BipedMan R Hand", false);
			ssStart.m_SoundEffects = new SoundEffect[1];
			ssStart.m_SoundEffects[0] = new SoundEffect();
			ssStart.m_SoundEffects[0].m_RandomSound = true;
			ssStart.m_SoundEffects[0].m_SoundId = "SpecialSkill_Effect";
			ssStart.SoundsInterface = Avatar;
		}
		#endregion

		#region Methods
		protected override void EnterInPrepareSpecialSkill()
		{
			base.EnterInPrepareSpecialSkill();
			if(m_IsSpecialSkillActive)
			{
				// Ready at once, so prepare ends as soon as the base condition allows, with no
				// animation wait.
				m_ReadyToSpecialSkill					= true;
			}
			// Icing (when the ice plane is valid) and the freeze sound sit outside the active
			// check and run on every preparation.
			if(m_IcePlane != null)
			{
				m_IcePlane.LaunchIcing();
			}
			// Random.Range with int bounds excludes the upper one, so this picks Freeze_1 or
			// Freeze_2.
			string freeze = "Freeze_" + Random.Range(1, 3);
			Avatar.PlaySound(freeze, false, 1.0f, Avatar.Transform);
		}

		public override bool IsReadyToPrepareSpecialSkill(EAction skill)
		{
			bool result = true;
			
			if(skill == EAction.Dribble)
			{
				// Unlike the inherited check, holding the ball is not required; only turning back
				// blocks the dribble skill.
				result &= !IsTurningBack();
			}
			else
			{
				result = base.IsReadyToPrepareSpecialSkill(skill);
			}
			return result;
		}

		protected override void ExitFromSpecialSkill()
		{
			base.ExitFromSpecialSkill();
			SetAnimatorState(EAnimatorState.Idle);
		}

		protected override bool ShouldExitSpecialSkill()
		{
			bool result = base.ShouldExitSpecialSkill();
			if(m_IsSpecialSkillActive)
			{
				AnimatorStateInfo state = m_Animator.GetCurrentAnimatorStateInfo(0);
				// Exit needs the SS-tagged state at 75% of its length or more. For example,
				// normalizedTime 0.5 keeps the skill running, and 0.75 lets it end if the base
				// also agrees.
				result &= (state.IsTag(c_SSTag) && (state.normalizedTime >= 0.75f));
			}
			return result;
		}

		public override bool IsDribbleInvincible()
		{
			return true;
		}
		#endregion

		#region Attributes

		// Attributes
		private EasternIcecubesIce m_IcePlane;
		#endregion
	}
}
