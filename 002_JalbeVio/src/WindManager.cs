/*
 * Drives one global wind strength and direction and pushes them to registered IWindable objects.
 * Initialize starts StartWind, which loops forever, picks a random entry of m_Patterns, and waits
 * for the matching coroutine to finish. Strength patterns ramp m_CurrentForce in a straight line
 * toward a target over a random time. Direction patterns replace or nudge the unit vector
 * m_WindVector. Update sends the force to every windable each call, while direction is sent only
 * on a change and once at registration.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
namespace JalbeVio
{
    public class WindManager : ManagerBase<WindManager>
    {
        public enum EPatternName
        {
            WindRise,
            WindFallQuickly,
            WindStop,
            WindFallSlowly,
            WindNonStop,
            ChangeWindDirection,
            ChangeWindDirectionX,
            ChangeWindDirectionY,
            ChangeWindDirectionZ
        }

        // Unity Editor Param ---------------------------------------------------------------------
        [SerializeField] private float m_WindRiseForceMin = 8f;
        [SerializeField] private float m_WindRiseForceMax = 9f;
        [SerializeField] private float m_WindRiseTimeMin = 1f;
        [SerializeField] private float m_WindRiseTimeMax = 1.5f;
    
        /// <summary>
        /// The fall and stop patterns use these fixed target forces; only their ramp or hold time
        /// is random.
        /// </summary>
        [SerializeField] private float m_WindFallSlowlyWindForce = 0.5f;
        [SerializeField] private float m_WindFallSlowlyTimeMin = 2f;
        [SerializeField] private float m_WindFallSlowlyTimeMax = 5f;

        [SerializeField] private float m_WindFallQuicklyWindForce = 0.5f;
        [SerializeField] private float m_WindFallQuicklyTimeMin = 1f;
        [SerializeField] private float m_WindFallQuicklyTimeMax = 2f;
    
        [SerializeField] private float m_WindStopForce = 0.5f;
        [SerializeField] private float m_WindStopTimeMin = 3f;
        [SerializeField] private float m_WindStopTimeMax = 5f;

        [SerializeField] private float m_WindNonStopTimeMin = 3f;
        [SerializeField] private float m_WindNonStopTimeMax = 7f;
    
        /// <summary>
        /// Each offset is added to one component before renormalizing. With these mostly positive
        /// ranges, a nudge tends to turn the vector toward that axis.
        /// </summary>
        [SerializeField] private float m_ValueChangeDirectionXMin = -0.1f;
        [SerializeField] private float m_ValueChangeDirectionXMax = 0.8f;
        [SerializeField] private float m_ValueChangeDirectionYMin = -0.1f;
        [SerializeField] private float m_ValueChangeDirectionYMax = 0.8f;
        [SerializeField] private float m_ValueChangeDirectionZMin = -0.1f;
        [SerializeField] private float m_ValueChangeDirectionZMax = 0.8f;
        //-----------------------------------------------------------------------------------------

        private CoroutineManager m_CoroutineManager;

        private float m_WindForce;
        /// <summary>
        /// m_CurrentForce is the only strength windables see. It starts at 0, so the first rise
        /// ramps up from zero.
        /// </summary>
        private float m_CurrentForce;
        /// <summary>
        /// Intercept and slope of the current ramp line, rewritten on every ComputeForce call.
        /// </summary>
        private float m_B;
        private float m_A;
        private float m_WantedTime;
        /// <summary>
        /// Force at the moment the current ramp began. It stays fixed for the whole ramp so every
        /// sample lies on the same line.
        /// </summary>
        private float m_OriginWind;

        private Vector3 m_WindVector;

        /// <summary>
        /// Picks are uniform over entries, so duplicates weight the draw: WindRise 3/12,
        /// ChangeWindDirection 3/12, WindFallQuickly 2/12, WindStop 2/12, WindFallSlowly 1/12,
        /// WindNonStop 1/12. The X, Y and Z nudge patterns run only if added here.
        /// </summary>
        public EPatternName[] m_Patterns = new EPatternName[]
        {
            EPatternName.WindFallQuickly, EPatternName.WindRise, EPatternName.WindStop,
            EPatternName.WindRise, EPatternName.WindFallSlowly, EPatternName.WindRise,
            EPatternName.WindFallQuickly, EPatternName.WindStop, EPatternName.WindNonStop,
            EPatternName.ChangeWindDirection, EPatternName.ChangeWindDirection, EPatternName.ChangeWindDirection
        };

        private List<IWindable> m_Windables = new List<IWindable>();

        private WindManager()
        {
        }

        /// <summary>
        /// Factory used by SingletonConstructor. It returns the table entry if one exists. If no
        /// constructor is registered, it logs and registers itself, then builds a new instance
        /// through the private constructor.
        /// </summary>
        public static TalreVia CreateInstance()
        {
            if (SingletonConstructor.ContainsInstance(typeof(WindManager)))
            {
                return SingletonConstructor.GetInstanceTable(typeof(WindManager));
            }

            if (SingletonConstructor.ContainsConstructor(typeof(WindManager)) == false)
            {
                Logger.Log(
                    "Warning",
                    "WindManager.CreateInstance() was called without being defined in SingletonCreator tables. " +
                    "This function is not meant to be used directly!");
                SingletonConstructor.PushCreatorTable(typeof(WindManager), new SingletonConstructor.Construct(CreateInstance));
            }

            return new WindManager();
        }

        /// <summary>
        /// The current direction is pushed at once, so a late registrant matches the others; its
        /// force arrives on the next Update. Registering twice adds two entries, and UpdateWind is
        /// then called twice per Update.
        /// </summary>
        public void Register(IWindable windable)
        {
            m_Windables.Add(windable);
            windable.ComputeValueVector(m_WindVector);
        }

        public void UnRegister(IWindable windable)
        {
            // List.Remove drops only the first matching entry and does nothing if the windable is
            // absent.
            m_Windables.Remove(windable);
        }

        public override void Initialize()
        {
            // base.Initialize must run first to build and register the GameObject. The direction
            // starts at +X just before the pattern loop begins; windables registered before this
            // received the zero vector.
            base.Initialize();

            Singleton<CoroutineManager>.GetInstance(ref m_CoroutineManager);
            m_WindVector = new Vector3(1, 0, 0);
            m_CoroutineManager.StartCoroutine(StartWind(), this);
        }

        public override void Update()
        {
            base.Update();
            for (int dummy = 0; dummy < m_Windables.Count; ++dummy)
            {
                m_Windables[dummy].UpdateWind(m_CurrentForce);
            }
        }

        /// <summary>
        /// Straight line from currentWind at time 0 to windForce at wantedTime. For example,
        /// currentWind 0.5, windForce 8.5, wantedTime 1.25 and time 0.5 give a slope of 6.4 and a
        /// result of 0.5 + 3.2 = 3.7. wantedTime must be above 0; the default ranges keep it at 1
        /// or more. Past wantedTime it returns 0, but ComputeCurrentForce never asks for that.
        /// </summary>
        private float ComputeForce(
            float windForce,
            float currentTime,
            float currentWind,
            float wantedTime)
        {
            var ret = 0f;
            if (currentTime <= wantedTime)
            {
                m_B = currentWind;
                m_A = (windForce - currentWind) / (wantedTime - 0f);

                ret = (m_A * currentTime + m_B);
            }

            return ret;
        }

        /// <summary>
        /// With the defaults, the target is 8 to 9 and the ramp lasts 1 to 1.5 s. The pattern ends
        /// only when the ramp coroutine finishes.
        /// </summary>
        private IEnumerator WindRise()
        {
            m_WindForce = UnityEngine.Random.Range(m_WindRiseForceMin, m_WindRiseForceMax);
            m_WantedTime = UnityEngine.Random.Range(m_WindRiseTimeMin, m_WindRiseTimeMax);

            yield return m_CoroutineManager.StartCoroutine(ComputeCurrentForce(), this);
        }

        private IEnumerator WindFallSlowly()
        {
            m_WindForce = m_WindFallSlowlyWindForce;
            m_WantedTime = UnityEngine.Random.Range(m_WindFallSlowlyTimeMin, m_WindFallSlowlyTimeMax);

            yield return m_CoroutineManager.StartCoroutine(ComputeCurrentForce(), this);
        }

        /// <summary>
        /// Same 0.5 target as WindFallSlowly; only the shorter 1 to 2 s ramp differs.
        /// </summary>
        private IEnumerator WindFallQuickly()
        {
            m_WindForce = m_WindFallQuicklyWindForce;
            m_WantedTime = UnityEngine.Random.Range(m_WindFallQuicklyTimeMin, m_WindFallQuicklyTimeMax);

            yield return m_CoroutineManager.StartCoroutine(ComputeCurrentForce(), this);
        }

        /// <summary>
        /// Each frame advances time by deltaTime and writes the force for that time. The loop exits
        /// on the first frame where time reaches m_WantedTime without writing again, so the last
        /// value set is the one for the final frame before the deadline.
        /// </summary>
        private IEnumerator ComputeCurrentForce()
        {
            var time = 0f;
            var end = false;
            // Starting from the live force lets every ramp continue from wherever the previous
            // pattern left it.
            m_OriginWind = m_CurrentForce;

            while (!end)
            {
                time += Time.deltaTime;

                if (time < m_WantedTime)
                {
                    m_CurrentForce = ComputeForce(m_WindForce, time, m_OriginWind, m_WantedTime);
                    yield return new WaitForEndOfFrame();
                }
                else
                {
                    end = true;
                }
            }
        }

        /// <summary>
        /// Ramps down as WindFallQuickly does, then sets the force directly and holds it for 3 to 5
        /// s. With the defaults, both values are 0.5, so the set causes no jump.
        /// </summary>
        private IEnumerator WindStop()
        {
            yield return m_CoroutineManager.StartCoroutine(WindFallQuickly(), this);
            m_CurrentForce = m_WindStopForce;
            yield return new WaitForSeconds(UnityEngine.Random.Range(m_WindStopTimeMin, m_WindStopTimeMax));
        }

        /// <summary>
        /// Rises, then holds the reached force for 3 to 7 s before the next pattern.
        /// </summary>
        private IEnumerator WindNonStop()
        {
            yield return m_CoroutineManager.StartCoroutine(WindRise(), this);
            yield return new WaitForSeconds(UnityEngine.Random.Range(m_WindNonStopTimeMin, m_WindNonStopTimeMax));
        }

        /// <summary>
        /// Each component is drawn in [-1, 1], the vector is scaled to unit length, and every
        /// windable gets it at once. yield return null makes the pattern last a single frame.
        /// </summary>
        private IEnumerator ChangeWindDirection()
        {
            m_WindVector = new Vector3(
                UnityEngine.Random.Range(-1f, 1f),
                UnityEngine.Random.Range(-1f, 1f),
                UnityEngine.Random.Range(-1f, 1f));

            m_WindVector.Normalize();
            for (int dummy = 0; dummy < m_Windables.Count; ++dummy)
            {
                m_Windables[dummy].ComputeValueVector(m_WindVector);
            }

            yield return null;
        }

        private IEnumerator ChangeWindDirectionX()
        {
            m_WindVector = new Vector3(
                m_WindVector.x + UnityEngine.Random.Range(m_ValueChangeDirectionXMin, m_ValueChangeDirectionXMax),
                m_WindVector.y,
                m_WindVector.z);

            m_WindVector.Normalize();
            for (int dummy = 0; dummy < m_Windables.Count; ++dummy)
            {
                m_Windables[dummy].ComputeValueVector(m_WindVector);
            }

            yield return null;
        }

        /// <summary>
        /// Example nudge: from (1, 0, 0), adding 0.5 to y gives (1, 0.5, 0), which normalizes to
        /// about (0.894, 0.447, 0).
        /// </summary>
        private IEnumerator ChangeWindDirectionY()
        {
            m_WindVector = new Vector3(
                m_WindVector.x,
                m_WindVector.y + UnityEngine.Random.Range(m_ValueChangeDirectionYMin, m_ValueChangeDirectionYMax),
                m_WindVector.z);

            m_WindVector.Normalize();
            for (int dummy = 0; dummy < m_Windables.Count; ++dummy)
            {
                m_Windables[dummy].ComputeValueVector(m_WindVector);
            }

            yield return null;
        }

        private IEnumerator ChangeWindDirectionZ()
        {
            m_WindVector = new Vector3(
                m_WindVector.x,
                m_WindVector.y,
                m_WindVector.z + UnityEngine.Random.Range(m_ValueChangeDirectionZMin, m_ValueChangeDirectionZMax));

            m_WindVector.Normalize();
            for (int dummy = 0; dummy < m_Windables.Count; ++dummy)
            {
                m_Windables[dummy].ComputeValueVector(m_WindVector);
            }

            yield return null;
        }

        /// <summary>
        /// Each pattern runs as its own coroutine and is awaited, so patterns never overlap. The
        /// loop has no exit condition.
        /// </summary>
        private IEnumerator StartWind()
        {
            IEnumerator pattern = null;
            while (true)
            {
                // The int overload of Random.Range excludes the upper bound, so the index runs
                // from 0 to Length - 1. An empty m_Patterns would throw here.
                switch (m_Patterns[UnityEngine.Random.Range(0, m_Patterns.Length)])
                {
                    case EPatternName.ChangeWindDirection:
                        pattern = ChangeWindDirection();
                        break;
                    case EPatternName.ChangeWindDirectionX:
                        pattern = ChangeWindDirectionX();
                        break;
                    case EPatternName.ChangeWindDirectionY:
                        pattern = ChangeWindDirectionY();
                        break;
                    case EPatternName.ChangeWindDirectionZ:
                        pattern = ChangeWindDirectionZ();
                        break;
                    case EPatternName.WindFallQuickly:
                        pattern = WindFallQuickly();
                        break;
                    case EPatternName.WindFallSlowly:
                        pattern = WindFallSlowly();
                        break;
                    case EPatternName.WindNonStop:
                        pattern = WindNonStop();
                        break;
                    case EPatternName.WindRise:
                        pattern = WindRise();
                        break;
                    case EPatternName.WindStop:
                        pattern = WindStop();
                        break;
                }

                yield return m_CoroutineManager.StartCoroutine(pattern, this);
            }
        }
    }
}
