/*
 * Static helpers for Unity transform hierarchies. Most of them apply a layer, static flag,
 * renderer visibility, material alpha or render queue to a transform and each of its descendants
 * by depth-first recursion, and stop quietly on a null transform. Layer names resolve to numbers
 * only through s_PhysicLayers, which SetPhysicLayer must fill before SetLayerRecursively is called
 * by name. The Find helpers throw when nothing matches, while the CheckAssertion overloads log,
 * optionally pause the editor and return false.
 */
using System;
using System.Collections;
using UnityEngine;

namespace JalbeVio
{
    public static class Scene
    {
        /// <summary>
        /// Maps a layer name to a layer number; the first registration of a name wins and later
        /// ones are ignored.
        /// </summary>
        private static readonly Hashtable s_PhysicLayers = new Hashtable();

        public static void SetPhysicLayer(string name, int layer)
        {
            if (!s_PhysicLayers.ContainsKey(name))
            {
                s_PhysicLayers.Add(name, layer);
            }
        }

        public static void SetLayerRecursively(Transform t, string lyr)
        {
            if (s_PhysicLayers.ContainsKey(lyr))
            {
                SetLayerRecursively(t, (int)s_PhysicLayers[lyr]);
            }
            else
            {
                // An unregistered name throws instead of leaving the hierarchy unchanged.
                throw new ArgumentException("Undefined layer " + lyr);
            }
        }

        public static void SetLayerRecursively(Transform t, int lyr)
        {
            if (t == null)
            {
                return;
            }
            t.gameObject.layer = lyr;
            for (int i = 0; i < t.childCount; ++i)
            {
                SetLayerRecursively(t.GetChild(i), lyr);
            }
        }

        public static void SetStaticRecursively(Transform t, bool s)
        {
            if (t == null)
            {
                return;
            }
            t.gameObject.isStatic = s;
            for (int i = 0; i < t.childCount; ++i)
            {
                SetStaticRecursively(t.GetChild(i), s);
            }
        }

        public static void ShowRecursively(Transform t, bool shown)
        {
            if (t == null)
            {
                return;
            }
            if (t.renderer != null)
            {
                t.renderer.enabled = shown;
            }
            for (int i = 0; i < t.childCount; ++i)
            {
                ShowRecursively(t.GetChild(i), shown);
            }
        }

        public static void SetAlphaRecursively(Transform t, float alpha)
        {
            if (t == null)
            {
                return;
            }
            Renderer rend = t.renderer;
            if (rend != null)
            {
                // Reading Renderer.material gives that renderer its own material instance, so the
                // alpha change does not touch other objects sharing the asset.
                Material mat = rend.material;
                // Material.color reads and writes _Color, so materials whose shader lacks that
                // property are skipped rather than erroring.
                if (mat != null && mat.HasProperty("_Color"))
                {
                    Color c = mat.color;
                    c.a = alpha;
                    mat.color = c;
                }
            }

            for (int i = 0; i < t.childCount; ++i)
            {
                SetAlphaRecursively(t.GetChild(i), alpha);
            }
        }

        public static void SetRenderQueueRecursively(Transform root, int queue)
        {
            if(root == null)
            {
                return;
            }

            if(root.renderer != null)
            {
                // As with alpha, this writes to the renderer's own material instance.
                root.renderer.material.renderQueue = queue;
            }
            if (root.childCount > 0)
            {
                for (int i = 0; i < root.childCount; ++i)
                {
                    // Each level down adds one to the queue. Example: a root at 3000 gives its
                    // children 3001 and their children 3002, while siblings share the same value.
                    SetRenderQueueRecursively(root.GetChild(i), queue + 1);
                }
            }
        }

        /// <summary>
        /// Has the same effect as ShowRecursively: it toggles Renderer.enabled down the whole tree.
        /// </summary>
        public static void ActivateRendererRecursively(Transform root, bool b)
        {
            if (root == null)
            {
                return;
            }

            if(root.renderer != null)
            {
                root.renderer.enabled = b;
            }

            for (int i = 0; i < root.childCount; ++i)
            {
                ActivateRendererRecursively(root.GetChild(i), b);
            }
        }

        public static void AdaptBoxColliderToRenderer(BoxCollider collider, Renderer renderer)
        {
            if (!renderer.transform.IsChildOf(collider.transform))
            {
                Logger.LogYellow("Error", "Scene :: AdaptBoxColliderTorenderer - To be adapted to the renderer, the given collider must be direct parent of it");
                return;
            }

            // Example: a child whose mesh spans one unit at localPosition (0,1,0) and localScale
            // (2,1,3) gives the box a center of (0,1,0) and a size of (2,1,3).
            collider.center = renderer.transform.localPosition;
            collider.size = renderer.transform.localScale;
        }

        /// <summary>
        /// Walks up through the parents rather than down through the children, marking the given
        /// object and each ancestor up to the root.
        /// </summary>
        public static void DontDestroyOnLoadRecursivelyDownTop(Transform t)
        {
            if (t == null)
            {
                return;
            }
            GameObject.DontDestroyOnLoad(t.gameObject);
            DontDestroyOnLoadRecursivelyDownTop(t.parent);
        }

        public static void Destroy(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }
            obj.transform.parent = null;
            // DestroyImmediate removes the object at once instead of at the end of the frame.
            GameObject.DestroyImmediate(obj);
            Misc.FreeMem();
        }

        public static GameObject DuplicateGameObject(GameObject originalGO)
        {
            // Instantiate puts the clone at the scene root, so the parent and local transform are
            // copied afterwards to make it sit exactly where the original does.
            GameObject goClone = (GameObject)UnityEngine.Object.Instantiate(originalGO);
            goClone.transform.parent = originalGO.transform.parent;
            goClone.transform.localPosition = originalGO.transform.localPosition;
            goClone.transform.localRotation = originalGO.transform.localRotation;
            goClone.transform.localScale = originalGO.transform.localScale;
            return goClone;
        }

        public static void SetParent(Transform t, Transform parent, bool keepLocalTransformations = false)
        {
            // Setting Transform.parent keeps the world pose and changes the local values; this
            // branch restores the old local values so the object keeps its offset relative to the
            // new parent.
            if (keepLocalTransformations)
            {
                var oldLocalPos = t.localPosition;
                var oldLocalEuler = t.localEulerAngles;
                var oldLocalScale = t.localScale;
                t.parent = parent;
                t.localPosition = oldLocalPos;
                t.localEulerAngles = oldLocalEuler;
                t.localScale = oldLocalScale;
            }
            else
            {
                t.parent = parent;
            }
        }

        public static T FindGameObjectComponent<T>(string name) where T : Component
        {
            // GameObject.Find only finds active objects, so an inactive object also leads to the
            // ArgumentException.
            var obj = GameObject.Find(name);
            if (obj == null)
            {
                throw new ArgumentException(name + " not found");
            }
            var comp = obj.GetComponent<T>();
            if (comp == null)
            {
                throw new UnityException("Failed to find the asked component on obj " + name);
            }
            return comp;
        }

        public static GameObject FindGameObject(string name)
        {
            var obj = GameObject.Find(name);
            if (obj == null)
            {
                throw new ArgumentException(name + " not found");
            }
            return obj;
        }

        public static bool CheckAssertion(UnityEngine.Object obj, string msg)
        {
            return CheckAssertion(obj, msg, true);
        }
        public static bool CheckAssertion(UnityEngine.Object obj, string msg, bool debugBreak)
        {
            // This overload uses Unity's equality, so a destroyed object also fails the assertion;
            // the plain object overload checks only for a null reference.
            if (obj == null)
            {
                Logger.LogRed("Error", "Assertion failed: " + msg);
                if (debugBreak)
                {
                    // Debug.Break pauses play in the editor, so the failing state can be
                    // inspected.
                    Debug.Break();
                }
                return false;
            }
            return true;
        }

        public static bool CheckAssertion(object obj, string msg)
        {
            return CheckAssertion(obj, msg, true);
        }
        public static bool CheckAssertion(object obj, string msg, bool debugBreak)
        {
            if (obj == null)
            {
                Logger.LogRed("Error", "Assertion failed: " + msg);
                if (debugBreak)
                {
                    Debug.Break();
                }
                return false;
            }
            return true;
        }

        public static bool CheckAssertion(bool b, string msg)
        {
            return CheckAssertion(b, msg, true);
        }
        public static bool CheckAssertion(bool b, string msg, bool debugBreak)
        {
            if (!b)
            {
                Logger.LogRed("Error", "Assertion failed: " + msg);
                if (debugBreak)
                {
                    Debug.Break();
                }
                return false;
            }
            return true;
        }

    }
}
