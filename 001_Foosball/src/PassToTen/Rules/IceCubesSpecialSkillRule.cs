/*
 * Runs a blizzard special skill: when an avatar whose SpecialSkillAvailable() returns
 * EasternIceCubes fires it, the opponents get a movement malus, while a camera-attached plane, two
 * particle emitters and a sound start up. While the skill is active, UpdateRule drives the plane's
 * tint alpha, the particle position, the UV scrolling and the emission rates from the caller
 * team's SpecialSkillGauge. Once that team's SpecialSkillEnabled turns false, UpdateRule clears
 * the malus, stops the effects and makes the skill available again. m_SkillActive and
 * m_TeamOfCaller carry this state between ProceedSpecialSkill and UpdateRule. Pause and Resume
 * save and restore the emitters' playing state and the enabled flag.
 */
using PassToTen.Avatar;
using PassToTen.Observation;
using MelvoNia.Constants;

using Sports.Observation;

using UnityEngine;
using JalbeVio;
using JalbeVio.Asset;
using JalbeVio.Graphics;
using JalbeVio.Pause;
using JalbeVio.Sound;

using System;
using System.Xml.Serialization;

using TalreVia = JalbeVio.TalreVia;
using Object = UnityEngine.Object;

namespace PassToTen.Rules
{
    using Game = MelvoNia.Constants.Game;
    public class IceCubesSpecialSkillRule : Ruler, IObjectObserver<AvatarActionEvent>
    {
        /// <summary>
        /// Value written to each opponent's MoveMalus while the skill is active; it is reset to 0
        /// when the skill ends.
        /// </summary>
        private const float c_BlizzardMalus = 0.3f;
        /// <summary>
        /// Peak tint alpha on a 0 to 255 scale; it is divided by 255 before being set on the
        /// material.
        /// </summary>
        private const float c_BlizzardPlaneInitialColor = 107.0f;
        /// <summary>
        /// Starting local x of the particle root under the camera; it moves toward 0 as the gauge
        /// falls to 0.5.
        /// </summary>
        private const float c_HorizontalParticles = -3.0f;
        /// <summary>
        /// Full emission rate for both emitters when the skill starts.
        /// </summary>
        private const float c_InitialEmitter = 500.0f;
        /// <summary>
        /// UV offset runs from c_InitialUV at a full gauge up to c_FinalUV at half gauge, then
        /// eases back down below a quarter gauge.
        /// </summary>
        private const float c_InitialUV = 0.08f;
        private const float c_FinalUV = 0.3f;

        /// <summary>
        /// Team whose avatar started the skill; it is null when no skill is running.
        /// </summary>
        PassToTen.Team.ITeam m_TeamOfCaller;
        bool m_SkillActive;

        GameObject m_BlizzardParticles;
        GameObject m_BlizzardPlane;
        Material m_BlizzardPlaneMat;
        ModifyOffsetUV m_UVModifier;

        ParticleSystem m_ParticleEmitter1;
        ParticleSystem m_ParticleEmitter2;

        AudioElement m_BlizzardSound;

        public IceCubesSpecialSkillRule(DataTable dataTable)
            : base(dataTable)
        {
            // Avatars
            foreach (IAvatar avatar in m_DataTable.Avatars)
            {
                avatar.AddAvatarActionObserver(this);
            }

            // Particles
            var assetManager = Singleton<AssetManager>.Instance;

            // The effects are parented to the 3D camera so they stay in view wherever the camera
            // moves.
            var mainCamera = Singleton<Sports.Camera.CameraManager>.Instance.cameraManager.Camera3D.transform;

            m_BlizzardParticles = assetManager.InstantiatePrefab("Prefabs/Gameplay/Field/Foosball/FieldEvent/EasternIceCubes_Blizzard_SSFX");
            // Each lookup is guarded by IsValid, so a missing prefab or child leaves the matching
            // field null.
            if (m_BlizzardParticles.IsValid("IceCubesSSRule.BlizzardParticles"))
            {
                m_BlizzardParticles.transform.SetParent(mainCamera, false);

                var emitter1 = Finder.FindGameObject(m_BlizzardParticles, "SpecialSkill01", false);
                if (emitter1.IsValid("IceCubesSSRule.ParticleEmitter01"))
                {
                    m_ParticleEmitter1 = emitter1.GetComponent<ParticleSystem>();
                    // Emitters are stopped at once, so nothing shows until ProceedSpecialSkill
                    // plays them.
                    if (m_ParticleEmitter1 != null)
                        m_ParticleEmitter1.Stop();
                }

                var emitter2 = Finder.FindGameObject(m_BlizzardParticles, "SpecialSkill02", false);
                if (emitter2.IsValid("IceCubesSSRule.ParticleEmitter02"))
                {
                    m_ParticleEmitter2 = emitter2.GetComponent<ParticleSystem>();
                    if (m_ParticleEmitter2 != null)
                        m_ParticleEmitter2.Stop();
                }

                // Turns the particle root a quarter turn about the camera's vertical axis.
                m_BlizzardParticles.transform.localRotation = Quaternion.Euler(new Vector3(0, 90, 0));
            }

            // Plane
            m_BlizzardPlane = assetManager.InstantiatePrefab("Prefabs/Gameplay/Field/Foosball/FieldEvent/EasternIceCubes_Blizzard_SSFXPlane");
            if (m_BlizzardPlane.IsValid("IceCubesSSRule.BlizzardPlane"))
            {
                // Hidden until the skill starts; SetParent with true keeps the plane's world
                // placement instead of adopting local values relative to the camera.
                m_BlizzardPlane.SetActive(false);
                m_BlizzardPlane.transform.SetParent(mainCamera, true);

                m_BlizzardPlaneMat = m_BlizzardPlane.renderer.material;
                m_UVModifier = m_BlizzardPlane.GetComponent<ModifyOffsetUV>();
            }
        }

        public override void UpdateRule()
        {
            if (m_SkillActive)
            {
                float gauge = m_TeamOfCaller.SpecialSkillGauge;

                // Above 0.9 the alpha fades from 107 at a gauge of 0.9 to 0 at a gauge of 1; for
                // example, 0.95 gives 107 × 0.05 / 0.1 = 53.5, which is set as 53.5 / 255 ≈ 0.21.
                if (gauge >= 0.9f)
                {
                    var color = m_BlizzardPlaneMat.GetColor("_TintColor");
                    float alpha = c_BlizzardPlaneInitialColor * ((1.0f - Mathf.Min(1.0f, gauge)) / 0.1f);
                    m_BlizzardPlaneMat.SetColor("_TintColor", new Color(color.r, color.g, color.b, alpha / 255));
                }
                else
                {
                    // At or below 0.9 the alpha works out to 107 × gauge / 0.9, so it is 107 at
                    // 0.9, 53.5 at 0.45 and 0 at an empty gauge.
                    var color = m_BlizzardPlaneMat.GetColor("_TintColor");
                    float alpha = c_BlizzardPlaneInitialColor -
                        c_BlizzardPlaneInitialColor * (((0.9f - Mathf.Min(1.0f, gauge)) / 0.9f));
                    m_BlizzardPlaneMat.SetColor("_TintColor", new Color(color.r, color.g, color.b, alpha / 255));
                }

                // From a gauge of 1 down to 0.5, the particle root slides from x = -3 to x = 0 at
                // height 2.3; for example, 0.75 gives -3 + 3 × 0.5 = -1.5.
                if (gauge >= 0.5f)
                {
                    m_BlizzardParticles.transform.localPosition = new Vector3(
                        c_HorizontalParticles - c_HorizontalParticles * (((1.0f - Mathf.Min(1.0f, gauge)) / 0.5f)), 2.3f, 0.0f);

                    if (m_UVModifier != null)
                    {
                        // The UV offset rises linearly from 0.08 at a gauge of 1 to 0.3 at 0.5; a
                        // gauge of 0.75 gives 0.08 + 0.22 × 0.5 = 0.19.
                        float uvSlice = c_InitialUV +
                            ((c_FinalUV - c_InitialUV) * ((1.0f - Mathf.Min(1.0f, gauge)) / 0.5f));
                        m_UVModifier.m_OffsetModifier = new Vector3(uvSlice, 0, 0);
                    }
                }
                else
                {
                    // Below half gauge the particle root sits at the camera's origin.
                    m_BlizzardParticles.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);

                    if (gauge >= 0.25f)
                    {
                        if (m_ParticleEmitter2 != null)
                        {
                            // The second emitter thins from 500 at a gauge of 0.5 to 0 at 0.25; a
                            // gauge of 0.375 gives 500 − 500 × 0.5 = 250.
                            m_ParticleEmitter2.emissionRate = c_InitialEmitter -
                                c_InitialEmitter * (((0.5f - Mathf.Min(1.0f, gauge)) / 0.25f));
                        }

                    }
                    else
                    {
                        // Below a quarter gauge the UV offset falls back from 0.3 at 0.25 to 0.08
                        // at 0.15, and Mathf.Max holds it at 0.08 below that; a gauge of 0.2 gives
                        // 0.3 − 0.22 × 0.5 = 0.19.
                        float uvSlice = c_FinalUV - ((c_FinalUV - c_InitialUV) * ((0.25f - Mathf.Min(1.0f, gauge)) / 0.1f));
                        m_UVModifier.m_OffsetModifier = new Vector3(Mathf.Max(c_InitialUV, uvSlice), 0, 0);

                        if (m_ParticleEmitter1 != null)
                        {
                            // The first emitter thins from 500 at a gauge of 0.25 toward 0 at
                            // 0.15; a gauge of 0.2 gives 250.
                            m_ParticleEmitter1.emissionRate = c_InitialEmitter -
                                c_InitialEmitter * (((0.25f - Mathf.Min(1.0f, gauge)) / 0.1f));
                        }

                        if (m_ParticleEmitter2 != null)
                        {
                            m_ParticleEmitter2.emissionRate = 0.0f;
                        }
                    }
                }
            }

            // Ends the skill once the caller's team reports SpecialSkillEnabled as false; this
            // runs after the gauge-driven updates of the same frame.
            if (m_TeamOfCaller != null && !m_TeamOfCaller.SpecialSkillEnabled && m_SkillActive)
            {
                m_SkillActive = false;

                // The team can fire the skill again after this.
                m_TeamOfCaller.SpecialSkillAvailable = true;

                // Eliminar malus
                IAvatar[] avatars = m_TeamOfCaller.OpponentTeam.Avatars;
                foreach (IAvatar opponent in avatars)
                {
                    opponent.MoveMalus = 0;
                }

                // Cleared only after the loop above, which reaches the opponents through
                // m_TeamOfCaller.
                m_TeamOfCaller = null;

                // Desactiva plano y particulas
                if (m_ParticleEmitter1 != null)
                {
                    m_ParticleEmitter1.emissionRate = 0.0f;
                    m_ParticleEmitter1.Stop();
                }

                if (m_ParticleEmitter2 != null)
                {
                    m_ParticleEmitter2.emissionRate = 0.0f;
                    m_ParticleEmitter2.Stop();
                }


                m_BlizzardPlane.SetActive(false);

                if (m_BlizzardSound)
                {
                    // Fades the blizzard sound out instead of stopping it abruptly.
                    m_SoundManager.FadeOut(m_BlizzardSound, 0.5f);
                }
            }

        }

        public override void ApplyRule()
        {
        }

        /// <summary>
        /// Destroys the two instantiated effect objects; their child emitters go with them.
        /// </summary>
        public override void Shutdown()
        {
            base.Shutdown();

            if (m_BlizzardParticles)
            {
                Object.Destroy(m_BlizzardParticles);
            }

            if (m_BlizzardPlane)
            {
                Object.Destroy(m_BlizzardPlane);
            }
        }

        /// <summary>
        /// Starts the skill for the catcher's team; a second start while one is running replaces
        /// m_TeamOfCaller and applies everything again.
        /// </summary>
        private void ProceedSpecialSkill(IAvatar catcher)
        {
            m_SkillActive = true;
            m_TeamOfCaller = catcher.Team;

            m_TeamOfCaller.SpecialSkillAvailable = false;

            // Aplicar malus
            IAvatar[] avatars = catcher.Team.OpponentTeam.Avatars;
            foreach (IAvatar opponent in avatars)
            {
                // Each opponent gets a MoveMalus of 0.3; UpdateRule sets it back to 0 when the
                // skill ends.
                opponent.MoveMalus = c_BlizzardMalus;
            }

            // Activa plano
            m_BlizzardPlane.SetActive(true);
            var color = m_BlizzardPlaneMat.GetColor("_TintColor");
            // The plane starts fully transparent, and UpdateRule raises the alpha from the gauge
            // on later frames.
            m_BlizzardPlaneMat.SetColor("_TintColor", new Color(color.r, color.g, color.b, 0.0f));

            if (m_UVModifier != null)
            {
                m_UVModifier.m_OffsetModifier = new Vector3(c_InitialUV, 0, 0);
            }

            // The particle root starts at x = -3, the same x that UpdateRule computes for a full
            // gauge.
            m_BlizzardParticles.transform.localPosition = new Vector3(c_HorizontalParticles, 0, 0);

            if (m_ParticleEmitter1 != null)
            {
                m_ParticleEmitter1.emissionRate = c_InitialEmitter;
            }

            if (m_ParticleEmitter2 != null)
            {
                m_ParticleEmitter2.emissionRate = c_InitialEmitter;
            }

            if (m_ParticleEmitter1 != null)
            {
                m_ParticleEmitter1.Play();
            }

            if (m_ParticleEmitter2 != null)
            {
                m_ParticleEmitter2.Play();
            }

            m_BlizzardSound = m_SoundManager.Play(
                "EasternIceCubes_SpecialSkill_Effect_1",
                SoundConfig.EAudioGroup.SFX,
                PauseManager.ELayer.Game,
                0.25f, 0.25f);

            // The sound is attached to the catcher only if Play returned a valid element, so it
            // then follows that avatar.
            if (m_BlizzardSound)
            {
                m_BlizzardSound.GameObject.transform.parent = catcher.Transform;
                m_BlizzardSound.GameObject.transform.localPosition = Vector3.zero;
            }
        }

        public void NotifyObserverAdded(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
        {
        }

        public void NotifyObserverRemoved(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
        {
        }

        public void NotifyEventRegisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
        {
            observableObject.RegisterToEvent(this, ProceedControllerChange);
        }

        public void NotifyEventUnregisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
        {
            observableObject.UnregisterFromEvent(this, ProceedControllerChange);
        }

        private void ProceedControllerChange(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
        {
            switch (evt.m_Action)
            {
                case AvatarActionEvent.EValue.SpecialSkill:
                    // Starts only on the Event moment of a skill action whose caller's
                    // SpecialSkillAvailable() returns EasternIceCubes.
                    if (evt.m_AvatarCaller.SpecialSkillAvailable() == Game.ETeam.EasternIceCubes && evt.m_Time == AvatarActionEvent.ETime.Event)
                    {
                        ProceedSpecialSkill(evt.m_AvatarCaller);
                    }
                    break;
            }

        }

        /// <summary>
        /// Returns three values in the order Resume reads them: whether emitter 1 was playing,
        /// whether emitter 2 was playing, and the enabled flag before pausing; the rule is then
        /// disabled.
        /// </summary>
        public override object[] Pause(object layer)
        {
            object[] values = new object[3];

            // Only emitters that are playing get paused, and only those are restarted by Resume.
            if (m_ParticleEmitter1.isPlaying)
            {
                values[0] = true;
                m_ParticleEmitter1.Pause();
            }
            else
            {
                values[0] = false;
            }

            if (m_ParticleEmitter2.isPlaying)
            {
                values[1] = true;
                m_ParticleEmitter2.Pause();
            }
            else
            {
                values[1] = false;
            }

            values[2] = m_IsEnabled;
            m_IsEnabled = false;

            return values;
        }

        public override void Resume(object[] param, object layer)
        {
            // A null array leaves the emitters and the enabled flag as they are.
            if (param == null) return;

            if ((bool)param[0])
            {
                m_ParticleEmitter1.Play();
            }

            if ((bool)param[1])
            {
                m_ParticleEmitter2.Play();
            }

            // Restores the enabled state saved by Pause, so a rule that was disabled before
            // pausing stays disabled.
            m_IsEnabled = (bool)param[2];
        }
    }
}
