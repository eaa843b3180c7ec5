/*
 * Runs the blizzard special skill. When an avatar of the Eastern Ice Cubes team fires the skill,
 * every opponent avatar gets a movement malus, and a plane and a particle rig attached to the
 * camera play an effect. The stages of that effect are driven each frame by the caller team's
 * special skill gauge. The constructor subscribes to every avatar's action events and builds the
 * effect objects hidden or stopped. ProceedControllerChange starts the skill through
 * ProceedSpecialSkill, UpdateRule animates it and ends it once the team's SpecialSkillEnabled
 * turns false, and Shutdown destroys what the constructor created. m_SkillActive and
 * m_TeamOfCaller are the state shared between start, update and end.
 */
using UnityEngine;


using Foosball.Avatar;
using Foosball.Team;
using Foosball.Observation;

using Sports.Observation;

using pG = MelvoNia.Constants;

using JalbeVio;
using JalbeVio.Asset;
using JalbeVio.Graphics;
using JalbeVio.Pause;
using JalbeVio.Sound;

namespace Foosball.Rules
{
    /// <summary>
    /// Regla que aplica el efecto de la ventisca de la habilidad especial de Los Hielos Orientales
    /// </summary>
    public class IceCubesSpecialSkillRule : Ruler, IObjectObserver<AvatarActionEvent>
    {
        #region constants
        //Penalización de movimiento mientras está activa la ventisca
        private const float c_BlizzardMalus = 0.2f;

        //Color del plano de Ventisca antes de ser sacudido, también es su color final luego de ser sacudido
        private const float c_BlizzardPlaneInitialColor = 107.0f;

        //Posición del orígen de las partículas de la Ventisca al ser lanzada y su posición final luego de ser sacudida
        private const float c_HorizontalParticles = -3.0f;

        //Emisividad del Emitter2 inmediatamente cuando se lanza la ventisca, y Emitter1 luego de que termina de lanzarse
        private const float c_InitialEmitter = 500.0f;

        //UV del plano luego de ser lanzado
        private const float c_InitialUV = 0.08f;

        //UV final del plano luego de ser sacudido
        private const float c_FinalUV = 0.3f;
        #endregion

        #region private members
        //Equipo que utilizó la ventisca
        private ITeam m_TeamOfCaller = null;

        //Estado de la ventisca
        private bool m_SkillActive = false;

        //Sacudida de partículas de la ventisca
        private GameObject m_BlizzardParticles = null;

        //Plano para apagar el color en la ventisca
        private GameObject m_BlizzardPlane = null;

        //Material del Plano
        private Material m_BlizzardPlaneMat = null;

        //Sacudida de partículas de la ventisca
        private ModifyOffsetUV m_UVModifier = null;

        //Emisor de Partículas
        private ParticleSystem m_ParticleEmitter1 = null;

        //Emisor de Partículas
        private ParticleSystem m_ParticleEmitter2 = null;

        //Sonido de la Ventisca
        private AudioElement m_BlizzardSound;
        #endregion

        #region contructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="dataTable">Tabla de datos.</param>
        public IceCubesSpecialSkillRule(DataTable dataTable)
        : base(dataTable)
        {
            // Subscribing to each avatar's action events is what lets ProceedControllerChange see
            // the skill being fired.
            foreach (IAvatar avatar in m_DataTable.Avatars)
            {
                avatar.AddAvatarActionObserver(this);
            }

            AssetManager tempAssetManager = Singleton<AssetManager>.Instance;
            // Both effect objects are parented under the 3D camera's transform, so they move with
            // the camera.
            Transform cameraTransform = Singleton<Sports.Camera.CameraManager>.Instance.cameraManager.Camera3D.transform;

            m_BlizzardParticles = tempAssetManager.InstantiatePrefab("Prefabs/Gameplay/Field/Foosball/FieldEvent/EasternIceCubes_Blizzard_SSFX");
            if (m_BlizzardParticles.IsValid("IceCubesSSRule.BlizzardParticles"))
            {
                Scene.SetParent(m_BlizzardParticles.transform, cameraTransform, false);

                // A missing child or component leaves the matching emitter field null, which the
                // emitter null checks in UpdateRule and ProceedSpecialSkill tolerate.
                GameObject go = Finder.FindGameObject(m_BlizzardParticles, "SpecialSkill01", false);
                if (go.IsValid("IceCubesSSRule.ParticleEmitter01"))
                {
                    m_ParticleEmitter1 = go.GetComponent<ParticleSystem>();
                    if (m_ParticleEmitter1 != null)
                    {
                        // Emitters start stopped, so nothing shows until ProceedSpecialSkill sets
                        // their rate and calls Play.
                        m_ParticleEmitter1.Stop();
                    }
                }

                go = Finder.FindGameObject(m_BlizzardParticles, "SpecialSkill02", false);
                if (go.IsValid("IceCubesSSRule.ParticleEmitter02"))
                {
                    m_ParticleEmitter2 = go.GetComponent<ParticleSystem>();
                    if (m_ParticleEmitter2 != null)
                    {
                        m_ParticleEmitter2.Stop();
                    }
                }

                m_BlizzardParticles.transform.localRotation = Quaternion.Euler(new Vector3(0, 90.0f, 0));
            }

            m_BlizzardPlane = tempAssetManager.InstantiatePrefab("Prefabs/Gameplay/Field/Foosball/FieldEvent/EasternIceCubes_Blizzard_SSFXPlane");
            if (m_BlizzardPlane.IsValid("IceCubesSSRule.BlizzardPlane"))
            {
                // The plane stays inactive until ProceedSpecialSkill turns it on, and UpdateRule
                // turns it off again when the skill ends.
                m_BlizzardPlane.SetActive(false);
                Scene.SetParent(m_BlizzardPlane.transform, cameraTransform, true);

                // In Unity, reading renderer.material gives this renderer its own material
                // instance, so the tint changes below affect only this plane.
                m_BlizzardPlaneMat = m_BlizzardPlane.renderer.material;
                // This stays null if the prefab has no ModifyOffsetUV component.
                m_UVModifier = m_BlizzardPlane.GetComponent<ModifyOffsetUV>();
            }

        }
        #endregion

        #region overrides

        /// <see cref="Ruler.UpdateRule()"/>
        public override void UpdateRule()
        {
            //Controlar el estado de la ventisca solo si está activa
            if (m_SkillActive)
            {
                // The caller team's gauge drives every stage below, and each formula caps it at 1
                // with Mathf.Min, so a value above 1 behaves like 1.
                float skillGauge = m_TeamOfCaller.SpecialSkillGauge;

                // Modificación del color del plano de la ventisca
                // Aclara hasta el color inicial sin oscurecer
                // Oscurece hasta apagar
                if (skillGauge >= 0.9f)
                {
                    Color tempColor = m_BlizzardPlaneMat.GetColor("_TintColor");
                    // Only the alpha of _TintColor changes and the RGB is kept. Here alpha rises
                    // as the gauge falls: 1.0 gives 0, 0.95 gives 53.5/255, and 0.9 gives the full
                    // 107/255. The else branch starts from that same value, so the two ranges meet
                    // without a jump.
                    float DarkerValue = c_BlizzardPlaneInitialColor * ((1.0f - Mathf.Min(1.0f, skillGauge)) / 0.1f);
                    m_BlizzardPlaneMat.SetColor("_TintColor", new Color(tempColor.r, tempColor.g, tempColor.b, DarkerValue / 255.0f));
                }
                else
                {
                    Color tempColor = m_BlizzardPlaneMat.GetColor("_TintColor");
                    // Below 0.9 the alpha falls linearly back to 0: 0.9 gives 107/255, 0.45 gives
                    // 53.5/255 and 0 gives 0.
                    float LighterValue = c_BlizzardPlaneInitialColor - (c_BlizzardPlaneInitialColor * ((0.9f - Mathf.Min(1.0f, skillGauge)) / 0.9f));
                    m_BlizzardPlaneMat.SetColor("_TintColor", new Color(tempColor.r, tempColor.g, tempColor.b, LighterValue / 255.0f));
                }

                // Animación posición de las partículas
                // Se mueve a la derecha de la pantalla al finalizar la ventisca
                if (skillGauge >= 0.5f)
                {
                    // x goes from c_HorizontalParticles at gauge 1 to 0 at gauge 0.5, while y
                    // stays at 2.3. For example, 0.75 gives -3 + 3*0.5 = -1.5.
                    m_BlizzardParticles.transform.localPosition = new Vector3( /*Final - Inicial*/ c_HorizontalParticles - (c_HorizontalParticles) * ((1.0f - Mathf.Min(1.0f, skillGauge)) / 0.5f), 2.3f, 0.0f);

                    if (m_UVModifier != null)
                    {
                        // The UV offset rises from c_InitialUV at gauge 1 to c_FinalUV at 0.5;
                        // 0.75 gives 0.08 + 0.22*0.5 = 0.19.
                        float UVIncrement = c_InitialUV + (c_FinalUV - c_InitialUV) * ((1.0f - Mathf.Min(1.0f, skillGauge)) / 0.5f);
                        m_UVModifier.m_OffsetModifier = new Vector3(UVIncrement, 0.0f, 0.0f);
                    }
                }
                else
                {
                    // Animación emitters
                    // Tormenta de particulas (Emitter 1) y satus quo (Emitter 2)
                    m_BlizzardParticles.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                    // Below 0.5 the rig sits at the origin and the effect runs in two stages. From
                    // 0.5 down to 0.25 only Emitter2 fades; below 0.25 Emitter1 and the UV offset
                    // take over.
                    if (skillGauge >= 0.25f)
                    {
                        if (m_ParticleEmitter2 != null)
                        {
                            // The rate is 500 at gauge 0.5, 250 at 0.375 and 0 at 0.25, which is
                            // the rate the next branch also sets.
                            m_ParticleEmitter2.emissionRate = c_InitialEmitter - c_InitialEmitter * ((0.5f - Mathf.Min(1.0f, skillGauge)) / 0.25f);
                        }

                    }
                    else
                    {
                        // The UV offset goes back from c_FinalUV at 0.25 to c_InitialUV at 0.15
                        // over a 0.1 span; 0.2 gives 0.3 - 0.22*0.5 = 0.19. Mathf.Max holds it at
                        // 0.08 below 0.15.
                        float UVIncrement = c_FinalUV - (c_FinalUV - c_InitialUV) * ((0.25f - Mathf.Min(1.0f, skillGauge)) / 0.1f);
                        m_UVModifier.m_OffsetModifier = new Vector3(Mathf.Max(c_InitialUV, UVIncrement), 0.0f, 0.0f);
                        if (m_ParticleEmitter1 != null)
                        {
                            // Emitter1's rate is 500 at 0.25, 250 at 0.2 and 0 at 0.15, over the
                            // same 0.1 span as the UV offset.
                            m_ParticleEmitter1.emissionRate = c_InitialEmitter - c_InitialEmitter * ((0.25f - Mathf.Min(1.0f, skillGauge)) / 0.1f); ;
                        }
                        if (m_ParticleEmitter2 != null)
                        {
                            m_ParticleEmitter2.emissionRate = 0.0f;
                        }
                    }
                }
            }

            // The end check runs after the animation in the same call, so the last frame still
            // applies the gauge stages before the reset. m_TeamOfCaller is still set at this point
            // and is needed to reach the opponents.
            if ((m_TeamOfCaller != null) && (m_TeamOfCaller.SpecialSkillEnabled == false) && m_SkillActive)
            {
                m_SkillActive = false;
                // The skill becomes available to the team again, undoing the flag cleared in
                // ProceedSpecialSkill.
                m_TeamOfCaller.SpecialSkillAvailable = true;

                ITeam opponentTeam = m_TeamOfCaller.OpponentTeam;
                foreach (IAvatar avatar in opponentTeam.Avatars)
                {
                    // This clears c_BlizzardMalus by writing 0, not by restoring an earlier value.
                    avatar.MoveMalus = 0.0f;
                }
                // Cleared only after the opponents have been reached through it above.
                m_TeamOfCaller = null;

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
                    // The sound fades out with a 0.5 argument instead of stopping at once;
                    // Shutdown stops it outright.
                    m_SoundManager.FadeOut(m_BlizzardSound, 0.5f);
                }
            }
        }

        /// <see cref="Ruler.ApplyRule()"/>
        public override void ApplyRule()
        {
        }

        /// <see cref="Ruler.Shutdown()"/>
        public override void Shutdown()
        {
            base.Shutdown();
            // Unity's implicit bool check on a GameObject is false for null or already destroyed
            // objects, so only live ones are destroyed.
            if (m_BlizzardParticles)
            {
                GameObject.Destroy(m_BlizzardParticles);
            }
            if (m_BlizzardPlane)
            {
                GameObject.Destroy(m_BlizzardPlane);
            }

            if (m_BlizzardSound)
            {
                m_SoundManager.Stop(m_BlizzardSound);
            }
        }

        /// <see cref="Ruler.Pause(object)"/>
        public override object[] Pause(object layer)
        {
            // The array holds, in order, whether Emitter1 was playing, whether Emitter2 was
            // playing, and the previous m_IsEnabled. Resume reads it by those same indices.
            object[] savedState = new object[3];

            if (m_ParticleEmitter1.isPlaying)
            {
                savedState[0] = true;
                // Only emitters that were playing are paused, so Resume restarts just those.
                m_ParticleEmitter1.Pause();
            }
            else
            {
                savedState[0] = false;
            }

            if (m_ParticleEmitter2.isPlaying)
            {
                savedState[1] = true;
                m_ParticleEmitter2.Pause();
            }
            else
            {
                savedState[1] = false;
            }

            savedState[2] = m_IsEnabled;
            // The rule is disabled while paused; its old value is kept in slot 2.
            m_IsEnabled = false;

            return savedState;
        }

        /// <see cref="Ruler.Resume(object[], object)"/>
        public override void Resume(object[] param, object layer)
        {
            // A null state returns without restarting emitters or changing m_IsEnabled.
            if (param == null)
            {
                return;
            }

            if ((bool)param[0])
            {
                m_ParticleEmitter1.Play();
            }

            if ((bool)param[1])
            {
                m_ParticleEmitter2.Play();
            }

            // Restores the flag saved by Pause rather than forcing it on.
            m_IsEnabled = (bool)param[2];
        }
        #endregion

        #region private methods
        /// <summary>
        /// Cuando un arquero usa la habilidad
        /// </summary>
        /// <param name="catcher">Avatar que la llamó</param>
        private void ProceedSpecialSkill(IAvatar catcher)
        {
            m_SkillActive = true;

            // This team's gauge drives UpdateRule's animation, and its SpecialSkillEnabled ends
            // the skill.
            m_TeamOfCaller = catcher.Team;
            // This blocks another use until UpdateRule ends this one and sets the flag back to
            // true.
            m_TeamOfCaller.SpecialSkillAvailable = false;

            IAvatar[] contraryAvatars = catcher.Team.OpponentTeam.Avatars;
            foreach (IAvatar avatar in contraryAvatars)
            {
                // Each opponent avatar gets c_BlizzardMalus, 0.2, and UpdateRule writes 0 back at
                // the end.
                avatar.MoveMalus = c_BlizzardMalus;
            }

            m_BlizzardPlane.SetActive(true);

            Color tempColor = m_BlizzardPlaneMat.GetColor("_TintColor");
            // Alpha starts at 0, the same value UpdateRule's gauge formula gives at gauge 1, so
            // the plane fades in instead of popping.
            m_BlizzardPlaneMat.SetColor("_TintColor", new Color(tempColor.r, tempColor.g, tempColor.b, 0 / 255.0f));

            if (m_UVModifier != null)
            {
                // The starting UV equals what UpdateRule computes at gauge 1.
                m_UVModifier.m_OffsetModifier = new Vector3(c_InitialUV, 0.0f, 0.0f);
            }

            // x matches UpdateRule at gauge 1, while UpdateRule sets y to 2.3 from its first
            // frame.
            m_BlizzardParticles.transform.localPosition = new Vector3(c_HorizontalParticles, 0, 0);
            if (m_ParticleEmitter1 != null)
            {
                m_ParticleEmitter1.emissionRate = c_InitialEmitter;
                // Both emitters start at rate 500. UpdateRule later fades Emitter2 between gauge
                // 0.5 and 0.25, and Emitter1 below 0.25.
                m_ParticleEmitter1.Play();
            }

            if (m_ParticleEmitter2 != null)
            {
                m_ParticleEmitter2.emissionRate = c_InitialEmitter;
                m_ParticleEmitter2.Play();
            }

            //Sonido de la ventisca
            m_BlizzardSound = m_SoundManager.Play("EasternIceCubes_SpecialSkill_Effect_1", SoundConfig.EAudioGroup.SFX, PauseManager.ELayer.Game, 0.25f, 0.25f, 1.0f, 64, true, false, true);
            if (m_BlizzardSound)
            {
                // The sound is parented to the caller's transform at its local origin, so it
                // follows the avatar that fired the skill.
                m_BlizzardSound.GameObject.transform.parent = catcher.Transform;
                m_BlizzardSound.GameObject.transform.localPosition = Vector3.zero;
            }
        }

        #endregion

        #region IObjectObserver<AvatarActionEvent> implementation
        /// <see cref="IObjectObserver.NotifyObserverAdded(IObjectObserver, AObservableObject)"/>
        public void NotifyObserverAdded(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
        {

        }

        /// <see cref="IObjectObserver.NotifyObserverRemoved(IObjectObserver, AObservableObject)"/>
        public void NotifyObserverRemoved(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
        {

        }

        /// <see cref="IObjectObserver.NotifyEventRegisterNeeded(AObservableObject)"/>
        public void NotifyEventRegisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
        {
            // Routes the avatar's action events to ProceedControllerChange; the unregister call
            // below must pass the same handler.
            observableObject.RegisterToEvent(this, ProceedControllerChange);
        }

        /// <see cref="IObjectObserver.NotifyEventUnregisterNeeded(AObservableObject)"/>
        public void NotifyEventUnregisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
        {
            observableObject.UnregisterFromEvent(this, ProceedControllerChange);
        }

        private void ProceedControllerChange(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
        {
            // Only the SpecialSkill action is handled; every other action falls through the
            // switch.
            switch (evt.m_Action)
            {
                case AvatarActionEvent.EValue.SpecialSkill:
                    // This reacts only to the Eastern Ice Cubes team, and only on the Event phase
                    // of the action.
                    if ((evt.m_AvatarCaller.SpecialSkillAvailable() == pG.Game.ETeam.EasternIceCubes) && (evt.m_Time == AvatarActionEvent.ETime.Event))
                    {
                        ProceedSpecialSkill(evt.m_AvatarCaller);
                    }
                    break;
            }
        }

        #endregion
    }
}
