/*
 * Freezes and restores rigidbody physics for pause layers, and watches a list of objects to report
 * when their rigidbodies switch between all kinematic and some moving. Pause counts nested calls:
 * the first call snapshots every non-kinematic Rigidbody in the scene into PhysicProps and makes
 * it kinematic, and the Resume that brings the count back to zero writes the snapshots back. While
 * not paused, FixedUpdate scans the check list each physics step, drops stale entries and fires
 * the activated or deactivated callback when the state flips. It also keeps a keyed table of
 * PhysicMaterials. Initialize registers with PauseManager on three layers, and Shutdown
 * unregisters.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using JalbeVio.Pause;

namespace JalbeVio
{
    public class PhysicManager : ManagerBase<PhysicManager> ,IPausable
    {
        public delegate void PhysicActivated();

        public delegate void PhysicDeactivated();

        /// <summary>
        /// Snapshot of one Rigidbody's settings and motion, kept between Pause and Resume; Name and
        /// GameObject let Resume report a body destroyed meanwhile.
        /// </summary>
        public class PhysicProps : TalreVia
        {
            public string Name = "";
            public GameObject GameObject = null;
            public Rigidbody Rigidbody = null;

            public float AngularDrag = 0.0f;
            public Vector3 AngularVelocity = Vector3.zero;
            public Vector3 CenterOfMass = Vector3.zero;
            public CollisionDetectionMode CollisionDetectionMode = CollisionDetectionMode.Discrete;
            public RigidbodyConstraints Constraints = RigidbodyConstraints.None;
            public bool DetectCollisions = false;
            public float Drag = 0.0f;
            public bool FreezeRotation = false;
            public Vector3 InertiaTensor = Vector3.zero;
            public Quaternion InertiaTensorRotation = Quaternion.identity;
            public RigidbodyInterpolation Interpolation = RigidbodyInterpolation.None;
            public bool IsKinematic = false;
            public float Mass = 0.0f;
            public float MaxAngularVelocity = 0.0f;
            public Vector3 Position = Vector3.zero;
            public Quaternion Rotation = Quaternion.identity;
            public float SleepAngularVelocity = 0.0f;
            public float SleepVelocity = 0.0f;
            public int SolverIterationCount = 0;
            public bool UseConeFriction = false;
            public bool UseGravity = false;
            public Vector3 Velocity = Vector3.zero;
        }

        /// <summary>
        /// These backing fields are invoked directly by CheckOnRigibodies; handlers reach them only
        /// through the private event accessors below.
        /// </summary>
        private PhysicActivated m_PhysicActivated;
        private PhysicDeactivated m_PhysicDeactivated;

        private System.Collections.Hashtable m_MaterialTable = new System.Collections.Hashtable();
        private List<GameObject> m_RigidbodiesToCheck = new List<GameObject>();

        /// <summary>
        /// True when the last scan found no non-kinematic body in the check list; starting at true
        /// means the first moving body found raises the activated callback.
        /// </summary>
        private bool m_AllKinematic = true;

        private bool m_Paused = false;
        /// <summary>
        /// Pause calls not yet matched by Resume; m_Paused is recomputed from it on each Resume.
        /// </summary>
        private int m_PauseCounter = 0;
        /// <summary>
        /// Snapshots from the outermost Pause; null when nothing is frozen or after they have been
        /// restored.
        /// </summary>
        private PhysicProps[] m_RigidbodiesProps = null;

        public static TalreVia CreateInstance()
        {
            if (SingletonConstructor.ContainsInstance(typeof(PhysicManager)))
            {
                return SingletonConstructor.GetInstanceTable(typeof(PhysicManager));
            }
            else
            {
                if (!SingletonConstructor.ContainsConstructor(typeof(PhysicManager)))
                {
                    Logger.Log("Warning", "PhysicManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                    SingletonConstructor.PushCreatorTable(typeof(PhysicManager), new JalbeVio.SingletonConstructor.Construct(CreateInstance));
                }
                return new PhysicManager();
            }
        }

        private PhysicManager() : base()
        {
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Skipping the scan while paused matters because Pause makes watched bodies kinematic,
            // which would otherwise look like a real switch and fire the deactivated callback.
            if (m_Paused)
            {
                return;
            }

            CheckOnRigibodies();
        }
        private static PhysicProps SavePhysicProps(Rigidbody rb)
        {
            // The Rigidbody reference is kept so Resume writes back to the same component.
            return new PhysicProps()
                       {
                               Rigidbody = rb,
                               AngularDrag = rb.angularDrag,
                               AngularVelocity = rb.angularVelocity,
                               CenterOfMass = rb.centerOfMass,
                               CollisionDetectionMode = rb.collisionDetectionMode,
                               Constraints = rb.constraints,
                               DetectCollisions = rb.detectCollisions,
                               Drag = rb.drag,
                               FreezeRotation = rb.freezeRotation,
                               InertiaTensor = rb.inertiaTensor,
                               InertiaTensorRotation = rb.inertiaTensorRotation,
                               Interpolation = rb.interpolation,
                               IsKinematic = rb.isKinematic,
                               Mass = rb.mass,
                               MaxAngularVelocity = rb.maxAngularVelocity,
                               Position = rb.position,
                               Rotation = rb.rotation,
                               SleepAngularVelocity = rb.sleepAngularVelocity,
                               SleepVelocity = rb.sleepVelocity,
                               SolverIterationCount = rb.solverIterationCount,
                               UseConeFriction = rb.useConeFriction,
                               UseGravity = rb.useGravity,
                               Velocity = rb.velocity,
                               Name = rb.gameObject.name,
                               GameObject = rb.gameObject
                       };
        }

        private static void RevertPhysicProps(PhysicProps props)
        {
            // Resume clears isKinematic before this call, and every snapshot holds IsKinematic
            // false because only moving bodies are saved, so the body stays non-kinematic when
            // velocity is written last.
            var rb = props.Rigidbody;
            rb.angularDrag = props.AngularDrag;
            rb.angularVelocity = props.AngularVelocity;
            rb.centerOfMass = props.CenterOfMass;
            rb.collisionDetectionMode = props.CollisionDetectionMode;
            rb.constraints = props.Constraints;
            rb.detectCollisions = props.DetectCollisions;
            rb.drag = props.Drag;
            rb.freezeRotation = props.FreezeRotation;
            rb.inertiaTensor = props.InertiaTensor;
            rb.inertiaTensorRotation = props.InertiaTensorRotation;
            rb.interpolation = props.Interpolation;
            rb.isKinematic = props.IsKinematic;
            rb.mass = props.Mass;
            rb.maxAngularVelocity = props.MaxAngularVelocity;
            rb.position = props.Position;
            rb.rotation = props.Rotation;
            rb.sleepAngularVelocity = props.SleepAngularVelocity;
            rb.sleepVelocity = props.SleepVelocity;
            rb.solverIterationCount = props.SolverIterationCount;
            rb.useConeFriction = props.UseConeFriction;
            rb.useGravity = props.UseGravity;
            rb.velocity = props.Velocity;
        }

        public object[] Pause(object layer)
        {
            Logger.Log("Physic", "PhysicManager.PausePhysic: " + m_PauseCounter);

            // m_Paused is set on every call, but the post-increment compares the old count, so
            // only the call that moves it from 0 to 1 takes snapshots. Example: pausing Game, then
            // Physic leaves the count at 2 with one set of snapshots.
            m_Paused = true;

            if (m_PauseCounter++ == 0)
            {
                List<PhysicProps> rigidbodiesPropsList = new List<PhysicProps>();

                // Bodies that are already kinematic are not saved, so Resume leaves them exactly
                // as they were.
                Rigidbody[] rigidbodies = (Rigidbody[])GameObject.FindObjectsOfType(typeof(Rigidbody));

                for (int i = 0; i < rigidbodies.Length; i++)
                {
                    if (!rigidbodies[i].isKinematic)
                    {
                        // The snapshot is taken before isKinematic is set, so it holds the moving
                        // velocity and IsKinematic false.
                        PhysicProps p = SavePhysicProps(rigidbodies[i]);
                        rigidbodies[i].isKinematic = true;
                        rigidbodiesPropsList.Add(p);
                    }
                }

                m_RigidbodiesProps = rigidbodiesPropsList.ToArray();
            }

            // Nothing is handed back to the pause system; Resume ignores its param and works from
            // m_RigidbodiesProps.
            return null;
        }

        public void Resume(object[] param, object layer)
        {
            Logger.Log("Physic", "PhysicManager.ResumePhysic: " + (m_PauseCounter - 1));

            // The pre-decrement restores only on the last matching Resume. Example: with a count
            // of 2, the first Resume leaves 1 and physics stays frozen, and the second reaches 0
            // and restores.
            if (--m_PauseCounter == 0)
            {
                if (m_RigidbodiesProps != null)
                {
                    for (int i = 0; i < m_RigidbodiesProps.Length; i++)
                    {
                        // Unity's null comparison is true for a destroyed component, so a body
                        // removed during the pause is logged with its saved name and skipped.
                        if (m_RigidbodiesProps[i].Rigidbody == null)
                        {
                            Logger.Log("Error", "PhysicManager.ResumePhysic - Unable to restore Rigidbody: " + m_RigidbodiesProps[i].Name, m_RigidbodiesProps[i].GameObject);
                            continue;
                        }
                        
                        m_RigidbodiesProps[i].Rigidbody.isKinematic = false;
                        RevertPhysicProps(m_RigidbodiesProps[i]);
                    }
                    m_RigidbodiesProps = null;
                }
            }

            // A Resume without a matching Pause drives the count to -1 without restoring anything;
            // clamping back to 0 lets the next Pause take snapshots again.
            if (m_PauseCounter < 0)
            {
                m_PauseCounter = 0;
            }

            m_Paused = m_PauseCounter > 0;
        }
        public void Register(object layer)
        {
            // Initialize calls this once for each of three layers on the same object, so a pause
            // on any of those layers moves the shared counter.
            PauseManager.Instance.RegisterObject(this, layer, true);
        }

        public void Unregister()
        {
            // Shutdown calls this once, with no layer, after Initialize registered three layers.
            PauseManager.Instance.UnregisterObject(this);
        }

        public void CreateDefaultMaterials()
        {
            // Hashtable.Add throws if this runs twice, whereas PushMaterial logs and ignores a
            // duplicate key.
            m_MaterialTable.Add("NoFrictionMaterial", CreateNoFrictionMaterial());
        }

        public void RegisterToPhysicActivationEvents(PhysicActivated physAct, PhysicDeactivated physDeact)
        {
            // The accessors use Delegate.Combine, so adding the same handler twice makes it run
            // twice per event, and each removal takes out one occurrence.
            PhysicActivatedHandler += physAct;
            PhysicDeactivatedHandler += physDeact;
        }

        public void UnregisterFromPhysicActivationEvents(PhysicActivated physAct, PhysicDeactivated physDeact)
        {
            PhysicActivatedHandler -= physAct;
            PhysicDeactivatedHandler -= physDeact;
        }

        /// <summary>
        /// Only objects with a rigidbody are accepted; duplicates are logged and ignored, so the
        /// list holds each object once.
        /// </summary>
        public void AddObjectToCheckList(GameObject obj)
        {
            if (obj == null)
            {
                Logger.Log("Error", "The object is null");
                return;
            }
            if (obj.rigidbody == null)
            {
                Logger.Log("Error", "This object (" + obj + "): does not have a rigidbody");
                return;
            }
            if (m_RigidbodiesToCheck.Contains(obj))
            {
                Logger.Log("Info", "This object (" + obj + "): is already contained in the check list");
                return;
            }
            m_RigidbodiesToCheck.Add(obj);
        }

        /// <summary>
        /// The checks mirror AddObjectToCheckList. An object that has lost its rigidbody is refused
        /// here, but CheckOnRigibodies drops such entries itself.
        /// </summary>
        public void RemoveObjectFromCheckList(GameObject obj)
        {
            if (obj == null)
            {
                Logger.Log("Error", "The object is null");
                return;
            }
            if (obj.rigidbody == null)
            {
                Logger.Log("Error", "This object (" + obj + "): does not have a rigidbody");
                return;
            }
            if (!m_RigidbodiesToCheck.Contains(obj))
            {
                Logger.Log("Info", "This object (" + obj + "): is not contained in the check list");
                return;
            }
            m_RigidbodiesToCheck.Remove(obj);
        }

        private void CheckOnRigibodies()
        {
            // i advances only over kept entries, while j counts every pass. The limit is fixed at
            // twice the starting count, so every entry is visited within one tick.
            int i = 0;
            int j = 0;
            // Example: with 3 entries the scan may take at most 6 passes.
            int maxPasses = m_RigidbodiesToCheck.Count * 2;
            // The meaning of b depends on the state. While all are kinematic, it turns true once a
            // moving body is found. Otherwise it starts true and turns false once any moving body
            // is found, so it stays true only if every watched body has become kinematic.
            bool b = true;

            if (m_AllKinematic)
            {
                b = false;
            }

            //Don't do more than twice the operations with the array
            //Because if an object is removed from the list,
            //   it is searched twice
            while (i < m_RigidbodiesToCheck.Count && j < maxPasses)
            {
                j++;

                // Example: for the list [A, null, B], pass 1 keeps A with i at 1, pass 2 removes
                // the null without moving i, and pass 3 keeps B with i at 2. The loop ends after 3
                // passes.
                if ((m_RigidbodiesToCheck[i] == null) || (!m_RigidbodiesToCheck[i].rigidbody) || (!m_RigidbodiesToCheck[i].activeInHierarchy))
                {
                    //Remove null, rigidbody-less or inactive objects
                    m_RigidbodiesToCheck.RemoveAt(i);

                    //Skip this iteration
                    continue;
                }

                if (m_AllKinematic)
                {
                    if (!m_RigidbodiesToCheck[i].rigidbody.isKinematic)
                    {
                        b = true;
                    }
                }
                else
                {
                    if (!m_RigidbodiesToCheck[i].rigidbody.isKinematic)
                    {
                        b = false;
                    }
                }

                i++;
            }

            // Example: with m_AllKinematic true and one watched body turned non-kinematic, b is
            // true, the activated callback fires and m_AllKinematic becomes false. The flip
            // happens even when no handler is set.
            if (b)
            {
                if (m_AllKinematic && m_PhysicActivated != null)
                {
                    m_PhysicActivated();
                }
                else if (!m_AllKinematic && m_PhysicDeactivated != null)
                {
                    m_PhysicDeactivated();
                }

                m_AllKinematic = !m_AllKinematic;
            }
            else
            {
                //If the rigidbody list is empty and there are no kinematic rigidbody
                //Warns all the objects that are waiting for it
                if (m_RigidbodiesToCheck.Count <= 0 && !m_AllKinematic)
                {
                    m_AllKinematic = true;
                    if (m_PhysicDeactivated != null)
                    {
                        m_PhysicDeactivated();
                    }
                }
            }
        }

        public void PushMaterial(object key, PhysicMaterial mat)
        {
            // The first material stored under a key wins, and later pushes only log an error.
            if (m_MaterialTable.ContainsKey(key))
            {
                Logger.Log("Error", "Unable to push new material to table as the key already exists: " + key);
                return;
            }

            m_MaterialTable.Add(key, mat);
        }

        public PhysicMaterial GetMaterial(object key)
        {
            PhysicMaterial mat = null;

            // A missing key yields null rather than throwing.
            mat = (PhysicMaterial)m_MaterialTable[key];

            return mat;
        }

        public override void Initialize()
        {
            base.Initialize();

            // Because all three layers share one pause counter, physics stays frozen until each
            // layer that paused it has resumed.
            Register(PauseManager.ELayer.Physic);
            Register(PauseManager.ELayer.Game);
            Register(PauseManager.ELayer.Cutscenes);
        }

        public override void Shutdown()
        {
            base.Shutdown();

            Unregister();
        }

        public override void Clear()
        {
            base.Clear();
            // The snapshots are discarded without being written back, so bodies frozen by an
            // earlier Pause stay kinematic.
            m_PauseCounter = 0;
            m_RigidbodiesProps = null;
        }
        
        public static PhysicMaterial CreateNoFrictionMaterial()
        {
            // All friction and bounce values are zero with Multiply combine, so the combined value
            // at a contact is 0 times the other material's value, which is zero for any partner.
            return new PhysicMaterial("NoFrictionMaterial")
                       {
                               dynamicFriction = 0.0f,
                               dynamicFriction2 = 0.0f,
                               staticFriction = 0.0f,
                               staticFriction2 = 0.0f,
                               bounciness = 0.0f,
                               frictionDirection2 = Vector3.zero,
                               frictionCombine = PhysicMaterialCombine.Multiply,
                               bounceCombine = PhysicMaterialCombine.Multiply
                       };
        }

        /// <summary>
        /// Custom accessors over plain delegate fields let CheckOnRigibodies test the fields for
        /// null and invoke them directly.
        /// </summary>
        private event PhysicActivated PhysicActivatedHandler
        {
            add { m_PhysicActivated = (PhysicActivated) System.Delegate.Combine(m_PhysicActivated, value); }
            remove { m_PhysicActivated = (PhysicActivated) System.Delegate.Remove(m_PhysicActivated, value); }
        }
        
        private event PhysicDeactivated PhysicDeactivatedHandler
        {
            add { m_PhysicDeactivated = (PhysicDeactivated) System.Delegate.Combine(m_PhysicDeactivated, value); }
            remove { m_PhysicDeactivated = (PhysicDeactivated) System.Delegate.Remove(m_PhysicDeactivated, value); }
        }
    }
}
