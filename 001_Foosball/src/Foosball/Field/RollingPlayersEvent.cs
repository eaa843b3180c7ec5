/*
 * Drives a rain effect that tilts the hose particle emitters toward one side and changes how
 * easily avatars move, plus an occasional thrown can. A state machine in UpdateEvent does the
 * work. StartEvent sets a target angle and enters Changing. ChangingSide blends the emitters'
 * rotation over three seconds, then settles in LeftSide or RightSide. Sided scales each avatar's
 * MoveEasinessCoef by how much it faces along the rain until the sided duration runs out, then
 * blends back to angle zero and ends in NoSide. A can chance, rolled ahead of time, decides which
 * interval GetTimeToWait returns and whether the next StartEvent throws a can.
 */
using Foosball.Avatar;
using Foosball.Field.FieldEvent;
using MelvoNia.Constants;
using System.Collections.Generic;
using UnityEngine;
using JalbeVio;
using JalbeVio.Physics;

namespace Foosball.Field
{
    using Game = MelvoNia.Constants.Game;
    public class RollingPlayersEvent : FieldEventBase
    {
        private enum ERainState
        {
            NoSide,
            Changing,
            RightSide,
            LeftSide,

            Count
        }
        #region Private

        /// <summary>
        /// Emitter objects found under FX_Rain in Initialize; they are all rotated and resized
        /// together.
        /// </summary>
        private List<GameObject> m_Rain = new List<GameObject>();

        /// <summary>
        /// Rolled in Initialize and again at the end of each parameterless StartEvent, so it
        /// describes the next start.
        /// </summary>
        private bool m_CokeCanComing;

        private float m_MinPopTime = 25.0f;
        private float m_MaxPopTime = 35.0f;

        private float m_MinCanPopTime = 35.0f;
        private float m_MaxCanPopTime = 45.0f;

        /// <summary>
        /// The defaults are equal, giving a fixed 45-second sided phase unless the config sets a
        /// range.
        /// </summary>
        private float m_MinRainDuration = 45.0f;
        private float m_MaxRainDuration = 45.0f;
        
        private float m_RainChangeDuration = 3.0f;

        /// <summary>
        /// Magnitude range for the tilt; m_RainSide supplies the sign.
        /// </summary>
        private float m_MinRainAngle = 40.0f;
        private float m_MaxRainAngle = 60.0f;

        private float m_MaxSpeedBoost = 0.75f;
        private float m_MaxSpeedReduction = 0.5f;
        private float m_CokeCanChance = 0.25f;

        private Transform m_CansRoot;
        private GameObject m_CokeCan;
        private GameObject m_CokeCanPrefab;

        private ERainState m_RainState;
        private float m_RainTimer;
        private float m_SidedRainDuration;
        /// <summary>
        /// -1 for left, 1 for right, 0 when returning upright; it decides which state ChangingSide
        /// ends in.
        /// </summary>
        private int m_RainSide;
        private float m_RainAngle;
        /// <summary>
        /// Start angle of the current blend, saved before m_RainAngle receives the new target.
        /// </summary>
        private float m_LastRainAngle;

        private float m_HeavyRainStartSize = 0.13f;
        private float m_QuietRainStartSize = 0.05f;
        /// <summary>
        /// Initialize overwrites both rates from RollingPlayersQuality.RainEmissionRate, with the
        /// quiet rate set to half the heavy one.
        /// </summary>
        private float m_HeavyRainEmissionRate = 2000;
        private float m_QuietRainEmissionRate = 1000;

        private IAvatar[] m_Avatars;
        
        #endregion

        #region Methods

        public RollingPlayersEvent()
        {
            return;
        }

        public override void Initialize(DataTable dataTable, Field field)
        {
            base.Initialize(dataTable, field);

            ConfigFile file = m_ConfigManager.GetConfigFile(Game.EConfigFile.FieldEvents) as ConfigFile;
            if(file != null)
            {
                m_MinPopTime = file.GetPropertyAsFloat("MinTimeIntervalRP");
                m_MaxPopTime = file.GetPropertyAsFloat("MaxTimeIntervalRP");
                m_MinCanPopTime = file.GetPropertyAsFloat("MinCanTimeInterval");
                m_MaxCanPopTime = file.GetPropertyAsFloat("MaxCanTimeInterval");
                m_MinRainDuration = file.GetPropertyAsFloat("MinRainDuration");
                m_MaxRainDuration = file.GetPropertyAsFloat("MaxRainDuration");
                m_MaxSpeedBoost = file.GetPropertyAsFloat("MaxSpeedBoost");
                m_MaxSpeedReduction = file.GetPropertyAsFloat("MaxSpeedReduction");
                m_CokeCanChance = file.GetPropertyAsFloat("CanChance");
            }

            m_CansRoot = (new GameObject()).transform;
            m_CansRoot.name = "CansRoot";
            m_CansRoot.parent = m_Field.transform;
            m_CokeCanPrefab = (GameObject)m_AssetManager.LoadPrefab("Prefabs/Gameplay/Field/Foosball/FieldEvent/RollingPlayers_Can");

            //Rain
            int i;
            Transform rainChild = null;
            GameObject rainContainer = Finder.FindGameObject(m_Field.transform, "FX_Rain", false);
            if(rainContainer.IsValid())
            {
                for(i = 0; i < rainContainer.transform.childCount; ++i)
                {
                    rainChild = rainContainer.transform.GetChild(i);
                    // Only children whose names contain FX_HoseTR_ are driven; other children of
                    // FX_Rain are left alone.
                    if(rainChild.name.Contains("FX_HoseTR_"))
                        m_Rain.Add(rainChild.gameObject);
                }
            }

            // A roll at or below the chance (0.25 by default) means the first wait uses the can
            // interval.
            if(Random.Range(0.0f, 1.0f) <= m_CokeCanChance)
                m_CokeCanComing = true;
            else
                m_CokeCanComing = false;

            m_Avatars = m_DataTable.Avatars;

            m_HeavyRainEmissionRate = RollingPlayersQuality.RainEmissionRate;
            m_QuietRainEmissionRate = RollingPlayersQuality.RainEmissionRate/2;
            return;
        }

        #region Events

        public override void StartEvent()
        {
            if(m_CokeCanComing)
                StartCokeCanEvent();

            if(Random.Range(0, 2) > 0)
                m_RainSide = -1;
            else
                m_RainSide = 1;

            m_LastRainAngle = m_RainAngle;
            // For example, side -1 and a roll of 50 gives a target of -50 degrees.
            m_RainAngle = m_RainSide * Random.Range(m_MinRainAngle, m_MaxRainAngle);

            m_RainTimer = 0.0f;
            m_RainState = ERainState.Changing;

            // Heavy size and emission are set at every start; Sided switches to the quiet values
            // when the sided phase ends.
            foreach(GameObject rain in m_Rain)
            {
                rain.particleSystem.startSize = m_HeavyRainStartSize;
                rain.particleSystem.emissionRate = m_HeavyRainEmissionRate;
            }

            if(Random.Range(0.0f, 1.0f) <= m_CokeCanChance)
                m_CokeCanComing = true;
            else
                m_CokeCanComing = false;

            return;
        }

        public override void StartEvent(int team)
        {
            // Team 0 puts the rain on the left and any other value on the right. Unlike the
            // parameterless overload, this one does not throw a can, change emission or reroll the
            // can chance.
            if(team == 0)
                m_RainSide = -1;
            else
                m_RainSide = 1;

            m_LastRainAngle = m_RainAngle;
            m_RainAngle = m_RainSide * Random.Range(m_MinRainAngle, m_MaxRainAngle);

            m_RainTimer = 0.0f;
            m_RainState = ERainState.Changing;
            return;
        }

        public override float GetTimeToWait()
        {
            if(m_CokeCanComing)
                return Random.Range(m_MinCanPopTime, m_MaxCanPopTime);
            else
                return Random.Range(m_MinPopTime, m_MaxPopTime);
        }

        public override void UpdateEvent()
        {
            base.UpdateEvent();

            // NoSide has no case, so the rain stays idle there until the next start.
            switch(m_RainState)
            {
                case ERainState.Changing:
                    ChangingSide();
                    break;

                case ERainState.LeftSide:
                    Sided();
                    break;

                case ERainState.RightSide:
                    Sided();
                    break;
            }

            return;
        }

        public override void FixedUpdateEvent()
        {
            base.FixedUpdateEvent();
            return;
        }

        public override void KillEvent()
        {
            base.KillEvent();
            // Zeroing the side makes the following Changing phase end in NoSide.
            m_RainSide = 0;

            // A kill during a sided phase blends back upright from the current angle. During
            // Changing, only the side is cleared and the blend keeps its target.
            switch(m_RainState)
            {
                case ERainState.RightSide:
                case ERainState.LeftSide:
                    m_RainTimer = 0;
                    m_LastRainAngle = m_RainAngle;
                    m_RainAngle = 0;
                    m_RainState = ERainState.Changing;

                    break;
            }
            return;
        }

        #endregion

        #region Rain

        private void ChangingSide()
        {
            m_RainTimer += Time.deltaTime;

            // Fraction of the blend completed. Quaternion.Lerp clamps it at 1; for example, at 1.5
            // s of 3 s the rotation is halfway.
            float coef = m_RainTimer * (1 / m_RainChangeDuration);

            for(int i = 0; i < m_Rain.Count; ++i)
            {
                // The X rotation is 90 minus the angle, so angle 0 leaves 90 and angle 50 gives
                // 40; Y and Z stay at 90.
                m_Rain[i].transform.localRotation = Quaternion.Lerp(
                    Quaternion.Euler(new Vector3(90.0f - m_LastRainAngle, 90.0f, 90.0f)),
                    Quaternion.Euler(new Vector3(90.0f - m_RainAngle, 90.0f, 90.0f)),
                    coef
                );
            }

            if(m_RainTimer >= m_RainChangeDuration)
            {
                m_RainTimer = 0.0f;
                m_SidedRainDuration = Random.Range(m_MinRainDuration, m_MaxRainDuration);
                if(m_RainSide < 0)
                    m_RainState = ERainState.LeftSide;
                else if(m_RainSide > 0)
                    m_RainState = ERainState.RightSide;
                else
                    m_RainState = ERainState.NoSide;

                // Avatars move normally again when a blend completes, until Sided starts scaling
                // them.
                for(int i = 0; i < m_Avatars.Length; ++i)
                {
                    m_Avatars[i].MoveEasinessCoef = 1.0f;
                }
            }

            return;
        }

        private void Sided()
        {
            m_RainTimer += Time.deltaTime;

            float dot = 0.0f;
            float mu = 0.0f;
            for(int i = 0; i < m_Avatars.Length; ++i)
            {
                // The dot is 1 when an avatar faces along the rain's side on X, -1 when it faces
                // against it, and 0 when it faces across it.
                dot = Vector3.Dot(m_Avatars[i].Forward.normalized, new Vector3(m_RainSide, 0.0f, 0.0f));
                // This value is the same for every avatar in a frame; its absolute value scales
                // the effect together with the dot.
                mu = Matht.GetMu(0.0f, m_MaxRainAngle, m_RainAngle);

                // Mathf.Lerp clamps its factor, so with the defaults the coefficient stays between
                // 1 and 1.75 when facing with the rain and between 0.5 and 1 when facing against
                // it. For example, dot 1 with |mu| 1 gives 1.75, and dot -1 gives 0.5.
                if(dot >= 0.0f)
                    m_Avatars[i].MoveEasinessCoef = 1.0f + Mathf.Lerp(0.0f, m_MaxSpeedBoost, dot * Mathf.Abs(mu));
                else
                    m_Avatars[i].MoveEasinessCoef = 1.0f - Mathf.Lerp(0.0f, m_MaxSpeedReduction, Mathf.Abs(dot) * Mathf.Abs(mu));
            }

            if(m_RainTimer >= m_SidedRainDuration)
            {
                m_RainTimer = 0.0f;

                m_LastRainAngle = m_RainAngle;
                m_RainSide = 0;
                // The side is 0, so the new target angle is always 0, which brings the emitters
                // back upright.
                m_RainAngle = m_RainSide * Random.Range(m_MinRainAngle, m_MaxRainAngle);

                m_RainState = ERainState.Changing;

                foreach(GameObject rain in m_Rain)
                {
                    rain.particleSystem.startSize = m_QuietRainStartSize;
                    rain.particleSystem.emissionRate = m_QuietRainEmissionRate;
                }
            }

            return;
        }

        #endregion

        #region Can

        private void StartCokeCanEvent()
        {
            m_CokeCan = (GameObject)Object.Instantiate(m_CokeCanPrefab);

            if(m_CokeCan.IsValid())
            {
                CanCollisionScript can = m_CokeCan.GetComponent<CanCollisionScript>();
                can.SetLimits(new Vector2(-30.0f, 30.0f), new Vector2(-15.0f, 15.0f));
                // The can's name takes the count returned by its collision script as a suffix.
                m_CokeCan.name = "RollingPlayer_Can_" + can.GetCanCount();
                m_CokeCan.transform.parent = m_CansRoot;
            }

            float y = 8.0f;
            // The start Z ranges over 120% of the field Z limits, so the can may begin outside
            // them.
            float z = Random.Range(m_FieldLimitZ.x * 1.2f, m_FieldLimitZ.y * 1.2f);

            float x;
            // The can starts at X -30 or 30, 8 units up. The target X is drawn between 90% and 20%
            // of the first field X limit for -30, or of the second limit for 30.
            if(Random.Range(0, 2) > 0)
            {
                m_CokeCan.transform.position = new Vector3(-30.0f, y, z);
                x = Random.Range(m_FieldLimitX.x * 0.9f, m_FieldLimitX.x * 0.2f);
            }
            else
            {
                m_CokeCan.transform.position = new Vector3(30.0f, y, z);
                x = Random.Range(m_FieldLimitX.y * 0.2f, m_FieldLimitX.y * 0.9f);
            }

            // The target Z is drawn again, this time within 70% of the field Z limits.
            z = Random.Range(m_FieldLimitZ.x * 0.7f, m_FieldLimitZ.y * 0.7f);

            Vector3 target = new Vector3(x, 0.0f, z);
            Vector3 origin = m_CokeCan.transform.position;
            Vector3 direction = target - origin;
            direction.Normalize();
            // Y is set after normalizing, which gives the aim direction a fixed upward component
            // of 0.25.
            direction.y = 0.25f;

            Vector3 velocity = PhysicPrediction.PredictVelocityNeeded(origin, direction, target, PhysicPrediction.YUnderZero, 25, 0.5f);
            m_CokeCan.rigidbody.velocity = velocity;
            // The angular velocity reuses the launch velocity vector to spin the can.
            m_CokeCan.rigidbody.angularVelocity = velocity;
        }

        #endregion

        #endregion
    }
}
