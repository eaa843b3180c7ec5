/*
 * Pins a chosen foot to the ground. Every LateUpdate it shifts the object by however far that foot
 * has drifted from a saved marker, so the foot stays put in world space while the animation plays
 * in place. The reference foot is picked from the current clip's name and normalised time on layer
 * 0. All instances parent their markers under one shared static root. While the component is
 * enabled root motion is off, and disabling it turns root motion back on.
 */
using UnityEngine;
using JalbeVio.Anim;

namespace PanYQueso.Avatar
{
    public class FootLocker : MonoBehaviour
    {
        private Transform m_ReferenceFoot;
        private Transform m_LastFootPlace;

        /// <summary>
        /// Indexed by (int)EFoot and filled by SetFoot; null entries are skipped, and a null pick
        /// never replaces the reference.
        /// </summary>
        public Transform[] m_Feet = new Transform[2];
    
        private Mecanimator m_Animator;

        /// <summary>
        /// Shared by every FootLocker; only the first Start to run creates it.
        /// </summary>
        public static Transform s_FeetRoot = null;

        /// <summary>
        /// Start runs after the Awake that added this component and set the feet. The marker
        /// created here is what UpdatePosition compares against.
        /// </summary>
        void Start()
        {
            if (s_FeetRoot == null)
            {
                s_FeetRoot = new GameObject("FeetRoot").transform;                    
            }

            m_LastFootPlace = new GameObject("LastFootPlace").transform;            
            m_LastFootPlace.parent = s_FeetRoot;

            m_Animator = gameObject.GetComponent<Mecanimator>();
            m_Animator.ApplyRootMotion = false;
        }

        /// <summary>
        /// Position is corrected with the current reference before a new one may be chosen, so a
        /// switch never moves the body in the same frame.
        /// </summary>
        void LateUpdate()
        {
            if (m_ReferenceFoot != null)
            {
                UpdatePosition();
            }

            UpdateReferenceFoot();
        }

        /// <summary>
        /// On the first enable Start has not run yet and m_Animator is null, so only later
        /// re-enables change root motion; Start turns it off itself.
        /// </summary>
        void OnEnable()
        {
            if (m_Animator != null)
            {
                m_Animator.ApplyRootMotion = false;
            }
        }

        void OnDisable()
        {
            if (m_Animator != null)
            {
                m_Animator.ApplyRootMotion = true;
            }
        }

        /// <summary>
        /// Returns the lowest non-null foot by world y, or null when both are missing; on a tie the
        /// earlier entry wins.
        /// </summary>
        private Transform FindLowerFoot()
        {
            Transform returnTransform = null;
            foreach (Transform foot in m_Feet)
            {
                if (foot == null)
                    continue;

                if (returnTransform == null)
                {
                    returnTransform = foot;
                }
                else if (foot.position.y < returnTransform.position.y)
                {
                    returnTransform = foot;
                }
            }

            return returnTransform;
        }

        /// <summary>
        /// Keeps the current reference unless a rule matches. Past 90% of a clip whose name
        /// contains WALK, it switches to the side named in the clip, left by default. Before that
        /// point it picks a foot only when none is set yet: the named side for PAN idle clips and
        /// the right foot for PAN choose clips. Names are compared upper-cased, so case does not
        /// matter.
        /// </summary>
        private Transform GetReferenceFoot()
        {
            Transform retFoot = m_ReferenceFoot;

            if (m_Animator != null)
            {
                AnimationInfo[] curAnimClip = m_Animator.GetCurrentAnimationClipState(0);

                if (curAnimClip.Length >= 1)
                {
                    EFoot side = EFoot.Left;
                    float normTime = m_Animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
                    string clipNameUpper = curAnimClip[0].clip.name.ToUpperInvariant();
                    if (normTime > 0.9f)
                    {
                        if (clipNameUpper.Contains("Walk".ToUpperInvariant()))
                        {
                            if (clipNameUpper.Contains("Right".ToUpperInvariant()))
                            {
                                side = EFoot.Right;
                            }
                            else if (clipNameUpper.Contains("Left".ToUpperInvariant()))
                            {
                                side = EFoot.Left;
                            }

                            retFoot = m_Feet[(int)side];
                        }
                    }
                    else
                    {
                        if (retFoot == null)
                        {
                            if (clipNameUpper.StartsWith("Pan".ToUpperInvariant()))
                            {
                                if (clipNameUpper.Contains("Idle".ToUpperInvariant()))
                                {
                                    if (clipNameUpper.Contains("Right".ToUpperInvariant()))
                                    {
                                        side = EFoot.Right;
                                    }
                                    else if (clipNameUpper.Contains("Left".ToUpperInvariant()))
                                    {
                                        side = EFoot.Left;
                                    }

                                    retFoot = m_Feet[(int)side];
                                }
                                else if (clipNameUpper.Contains("Choose".ToUpperInvariant()))
                                {
                                    side = EFoot.Right;
                                    retFoot = m_Feet[(int)side];
                                }
                            }
                        }
                    }
                }
            }

            return retFoot;
        }

        /// <summary>
        /// Example: with the marker at x = 2.0 and the foot animated to x = 2.1, the delta is −0.1,
        /// so the body moves back 0.1 and the foot returns to 2.0. The marker then takes the foot's
        /// current position.
        /// </summary>
        private void UpdatePosition()
        {            
            Vector3 deltaMovement = m_LastFootPlace.position - m_ReferenceFoot.position;
            
            deltaMovement = deltaMovement.NoY();
           
            transform.position +=  deltaMovement;

            m_LastFootPlace.position = m_ReferenceFoot.position;
        }

        private void UpdateReferenceFoot()
        {
            Transform newReference = GetReferenceFoot();

            // Moving the marker onto the new foot makes the next delta start at zero, so switching
            // feet causes no jump.
            if (m_ReferenceFoot != newReference && newReference != null)
            {
                m_ReferenceFoot = newReference;
                m_LastFootPlace.position = m_ReferenceFoot.position;
            }
        }

        public void SetFoot(EFoot footIdx, Transform foot)
        {
            m_Feet[(int)footIdx] = foot;
        }
    }
}
