/*
 * Runs two belts, an inclined one feeding a flat one, that carry a pool of body-part models. Start
 * works out which quadrant of the field the first child sits in, picks the model, tint and speeds
 * for that quadrant, reads four marker positions and creates just enough inactive copies to cover
 * the parts in flight. Each Update counts down to the next spawn and takes a part from the pool
 * onto the inclined belt. It then moves every inclined part and every flat part, and hands parts
 * that passed a belt's end to the next stage through the shared m_ChangeList. Parts leaving the
 * flat belt go back to the pool, and pausing freezes all of this.
 */
using System.Collections.Generic;

using UnityEngine;
using JalbeVio;
using JalbeVio.Pause;
using JalbeVio.Asset;

public class BodyPartConveyors : IxteFen, IPausable
{
    public enum ETexture
    {
        Blank,
        Textured
    };

    #region values_shown_in_editor

    public GameObject m_TerminatorPartModel;
        
    #endregion//values_shown_in_editor

    #region configurable_values

    public float m_InclinedSpeed = 2.50f;
    public float m_FlatSpeed = 1.80f;

    public ETexture m_Texture = ETexture.Textured;

    public float m_TimeBetween = 3.0f;

    #endregion//configurable_values

    /// <summary>
    /// Quadrant flags set from the sign of the first child's world x (negative means left) and z
    /// (positive means top). They choose the configuration in Start and the direction of the
    /// end-of-belt tests.
    /// </summary>
    private bool m_Left;
    private bool m_Top;

    /// <summary>
    /// Only triggering control and valid options if conveyor has proper values
    /// </summary>
    private bool m_IsValid;

    #region moving_pieces
    
    /// <summary>
    /// Parts moving on the inclined belt. Each frame, those past its end are collected in
    /// m_ChangeList and moved to m_OnFlat.
    /// </summary>
    private List<GameObject> m_OnInclined = new List<GameObject>();
    /// <summary>
    /// Scratch list shared by both stages. MoveOnInclined or MoveOnFlat fills it, and ChangeToFlat
    /// or ChangeToInactive empties it in the same Update, so it is empty again before the next
    /// stage uses it.
    /// </summary>
    private List<GameObject> m_ChangeList = new List<GameObject>();

    private List<GameObject> m_OnFlat = new List<GameObject>();

    /// <summary>
    /// Pool of deactivated parts. ComingIn takes from the front, and parts leaving the flat belt
    /// are appended at the back.
    /// </summary>
    private List<GameObject> m_Inactive = new List<GameObject>();

    #endregion//moving_pieces

    private Vector3 m_InclinedBeginning = Vector3.zero;
    private Vector3 m_InclinedEnding = Vector3.zero;

    private Vector3 m_FlatBeginning = Vector3.zero;
    private Vector3 m_FlatEnding = Vector3.zero;

    /// <summary>
    /// Seconds left until the next spawn. It counts down in Update and ComingIn resets it to
    /// m_TimeBetween.
    /// </summary>
    private float m_NextSpawn;

    private bool m_IsPaused;
    private Transform m_BodyPartsRoot;

    protected override void Start ()
    {
        base.Start();
        Transform childInitialTransform;

        //Early exit, parent had no children
        if (this.transform.childCount == 0)
        {
            // With no children the conveyor never becomes valid and is not registered with the
            // pause manager.
            return;
        }

        childInitialTransform = transform.GetChild(0);
        
        //Get position range
        if (childInitialTransform.position.x < 0.0f)
        {
            m_Left = true;
        }
        else
        {
            m_Left = false;
        }

        if (childInitialTransform.position.z > 0.0f)
        {
            m_Top = true;
        }
        else
        {
            m_Top = false;
        }

        // The per-quadrant values replace whatever the inspector set for model, texture, speeds
        // and spawn interval.
        if (m_Left == true)
        {
            if (m_Top == true)
            {
                m_TerminatorPartModel = (GameObject)Singleton<AssetManager>.Instance.LoadPrefab("Prefabs/Gameplay/Field/Foosball/FieldEvent/IntentionalFoolers_TerminatorHead");
                m_Texture = ETexture.Textured;

                m_InclinedSpeed = 2.2f;
                m_FlatSpeed = 2.0f;
                m_TimeBetween = 3.0f;
            }
            else
            {
                m_TerminatorPartModel = (GameObject)Singleton<AssetManager>.Instance.LoadPrefab("Prefabs/Gameplay/Field/Foosball/FieldEvent/IntentionalFoolers_TerminatorBody");
                m_Texture = ETexture.Textured;

                m_InclinedSpeed = 2.2f;
                m_FlatSpeed = 2.0f;
                m_TimeBetween = 3.0f;
            }
        }
        else
        {
            // It's on the Right side of the field
            if (m_Top == true)
            {
                m_TerminatorPartModel = (GameObject)Singleton<AssetManager>.Instance.LoadPrefab("Prefabs/Gameplay/Field/Foosball/FieldEvent/IntentionalFoolers_TerminatorBody");
                m_Texture = ETexture.Blank;

                m_InclinedSpeed = 2.8f;
                m_FlatSpeed = 1.8f;
                m_TimeBetween = 3.0f;
            }
            else
            {
                m_TerminatorPartModel = (GameObject)Singleton<AssetManager>.Instance.LoadPrefab("Prefabs/Gameplay/Field/Foosball/FieldEvent/IntentionalFoolers_TerminatorHead");
                m_Texture = ETexture.Blank;

                m_InclinedSpeed = 2.2f;
                m_FlatSpeed = 2.0f;
                m_TimeBetween = 3.0f;
            }
        }

        if (UnityEngineExtensions.IsValid(m_TerminatorPartModel, "BodyPartConveyors.m_TerminatorPartModel"))
        {
            Transform marker;

            marker = Finder.FindTransform(transform, "InclinedBeginning");
            if (marker == null)
            {
                // A missing marker returns before m_IsValid is set. Update then does nothing, no
                // parts are created and the object is not registered for pausing.
                return;
            }
            m_InclinedBeginning = marker.position;

            marker = Finder.FindTransform(transform, "InclinedEnd");
            if (marker == null)
            {
                return;
            }
            m_InclinedEnding = marker.position;

            marker = Finder.FindTransform(transform, "FlatBeginning");
            if (marker == null)
            {
                return;
            }
            m_FlatBeginning = marker.position;

            marker = Finder.FindTransform(transform, "FlatEnd");
            if (marker == null)
            {
                return;
            }
            m_FlatEnding = marker.position;

            // The first part spawns one full interval after Start.
            m_NextSpawn = m_TimeBetween;
            m_IsValid = true;

            float inclinedLenght = (m_InclinedEnding - m_InclinedBeginning).magnitude;
            float flatLenght = (m_FlatEnding - m_FlatBeginning).magnitude;
            float inclinedTime = inclinedLenght / m_InclinedSpeed;
            float flatTime = flatLenght / m_FlatSpeed;
            // The pool size is the number of spawn intervals in one trip over both belts, rounded
            // up. For example, a 4.4 long incline at 2.2 takes 2 s and a 4.0 long flat belt at 2.0
            // takes 2 s; 4 s / 3 s rounds up to 2 parts.
            int m_Max = Mathf.CeilToInt((flatTime + inclinedTime) / m_TimeBetween);

            // Every pooled part is parented under this new root, which sits at this object's local
            // origin with no rotation.
            m_BodyPartsRoot = new GameObject().transform;
            m_BodyPartsRoot.name = "BodyPartsRoot";
            m_BodyPartsRoot.parent = transform;
            m_BodyPartsRoot.transform.localPosition = Vector3.zero;
            m_BodyPartsRoot.transform.localRotation = Quaternion.identity;

            for (int i = 0; i < m_Max; ++i)
            {
                CreateTermiPart(i);
            }
        }

        Register(PauseManager.ELayer.Game);
    }

    protected override void Update()
    {
        base.Update();
        if (m_IsPaused)
        {
            return;
        }

        if (m_IsValid)
        {
            m_NextSpawn -= Time.deltaTime;
            if (m_NextSpawn <= 0.0f)
            {
                ComingIn();
            }

            // Inclined parts are handled before flat ones, so a part handed to the flat belt this
            // frame also gets its first flat step in the same frame.
            if (m_OnInclined.Count != 0)
            {
                m_OnInclined.ForEach(MoveOnInclined);

                if(m_ChangeList.Count != 0)
                {
                    ChangeToFlat();
                }
            }

            if (m_OnFlat.Count != 0)
            {
                m_OnFlat.ForEach(MoveOnFlat);

                if (m_ChangeList.Count != 0)
                {
                    ChangeToInactive();
                }
            }
        }
    }

    #region IPausable

    public object[] Pause(object layer)
    {
        m_IsPaused = true;
        return null;
    }

    public void Resume(object[] param, object layer)
    {
        m_IsPaused = false;
    }

    public void Register(object layer)
    {
        Singleton<PauseManager>.Instance.RegisterObject(this, layer);
    }

    public void Unregister()
    {
        Singleton<PauseManager>.Instance.UnregisterObject(this);
    }

    #endregion //IPausable

    private void CreateTermiPart(int bodyPartIdx)
    {
        // We grab the GameObject to instantiate. Preferably the Prefab. 
        GameObject temiObject = Object.Instantiate(m_TerminatorPartModel) as GameObject;
        temiObject.transform.parent = m_BodyPartsRoot;
        temiObject.transform.position = m_InclinedBeginning;
        temiObject.name = "BodyPart_" + bodyPartIdx;

            // If we have no texture, we will paint it white.
            if (m_Texture == ETexture.Blank)
            {
                // Assuming it's a head first. 
                GameObject paintObject = Finder.FindGameObject(temiObject.transform, "Man_Head");

                // If it's not the head, then the head is not part of the terminator's head. Find it assuming it's the body.
                if (paintObject == null)
                {
                    // Falls back to the body when the copy has no head.
                    paintObject = Finder.FindGameObject(temiObject.transform, "Man_Body");
                }

                // We can take the renderer's materials directly, because goes as we are in the by part's root, the body portion will alwasy have only one material
                // but the head will have all the smiley faces of the terminator, and we need to dissable the texture and paint it to white for all of them. 
                Material[] m = paintObject.renderer.materials;
                // For a blank texture, every material on the found renderer loses its main texture
                // and is tinted white. This happens once per pooled copy, when it is created.
                for(int i = 0; i < m.Length; ++i)
                {
                    m[i].SetTexture("_MainTex", null);
                    m[i].SetColor("_Color", Color.white);
                }
            }

            // This items are on the left sides, so we have some dynamic care to take. 
            if (m_Left == true)
            {
                // Assuming the Body is the torso, the head will be the head, and we twist it around its own coordinates.
                Transform bodyTransform = Finder.FindTransform(temiObject.transform, "Man_Body");
                if (bodyTransform == null)
                {
                    bodyTransform = Finder.FindTransform(temiObject.transform, "Man_Head");
                }
                // On left-side conveyors, the body (or the head if there is no body) is turned 180
                // degrees about its local z axis.
                bodyTransform.Rotate(new Vector3(0.0f, 0.0f, 180.0f));
            }

            // New copies wait inactive in the pool until ComingIn activates them.
            temiObject.SetActive(false);

            m_Inactive.Add(temiObject);
    }


    private void ComingIn()
    {
        m_NextSpawn = m_TimeBetween;

        //Choose any piece from the inactive
        GameObject temiGo = m_Inactive[0];
        m_Inactive.Remove(temiGo);

        //Turn on temi piece
        temiGo.SetActive(true);
        temiGo.transform.position = m_InclinedBeginning;
        // Each child goes back to its parent's origin with a fixed rotation and zero velocity,
        // which clears anything its rigidbody picked up on the previous trip.
        for(int i = 0; i < temiGo.transform.childCount; ++i)
        {
            Transform child = temiGo.transform.GetChild(i);
            child.transform.localPosition = Vector3.zero;
            child.transform.localRotation = Quaternion.Euler(new Vector3(270.0f, 180.0f, 0.0f));
            child.transform.rigidbody.velocity = new Vector3(0.0f, 0.0f, 0.0f);
        }

        //Add to inclined
        m_OnInclined.Add(temiGo);
    }

    private void MoveOnInclined(GameObject go)
    {
        //Move model!
        Vector3 frontMovement = m_InclinedEnding - m_InclinedBeginning;
        // The speed is in units per second along the normalised direction from the beginning
        // marker to the end marker.
        go.transform.Translate(frontMovement.NormalizedSafe() * m_InclinedSpeed * Time.deltaTime);

        GameObject bodyGo = go;

        // In the top-left quadrant, and in the bottom-right when the part has children, the end
        // test uses the first child's position instead of the parent's.
        if ((m_Left == true && m_Top == true) || (m_Left == false && m_Top == false && go.transform.childCount > 0))
        {
            bodyGo = go.transform.GetChild(0).gameObject;
        }

        // Top conveyors end when z drops below the inclined end marker, and bottom ones when z
        // rises above it.
        if ((m_Top && bodyGo.transform.position.z < m_InclinedEnding.z) || (m_Top == false && bodyGo.transform.position.z > m_InclinedEnding.z))
        {
            m_ChangeList.Add(go);
        }
    }

    private void MoveOnFlat(GameObject go)
    {
        Vector3 frontMovement = m_FlatEnding - m_FlatBeginning;
        go.transform.Translate(frontMovement.NormalizedSafe() * m_FlatSpeed * Time.deltaTime);

        // Left flat belts end when x falls below the flat end marker, and right ones when x rises
        // above it.
        if ((!m_Left && go.transform.position.x > m_FlatEnding.x) || (m_Left && go.transform.position.x < m_FlatEnding.x))
        {
            m_ChangeList.Add(go);
        }
    }

    private void ChangeToFlat()
    {
        foreach(GameObject go in m_ChangeList)
        {
            m_OnInclined.Remove(go);
            m_OnFlat.Add(go);

            if (go.transform.childCount > 0)
            {
                UnityEngine.Transform firstChild = go.transform.GetChild(0);
                if (firstChild.rigidbody.isKinematic)
                {
                    // When a part moves to the flat belt, only the z component of a kinematic
                    // first child's velocity is cleared; x and y are kept.
                    firstChild.rigidbody.velocity = new Vector3(firstChild.rigidbody.velocity.x, firstChild.rigidbody.velocity.y, 0);
                }
            }
        }
        m_ChangeList.Clear();

    }

    private void ChangeToInactive()
    {
        foreach (GameObject go in m_ChangeList)
        {
            // List.Remove does nothing for an item that is not present, so removing from both
            // lists covers a part in either stage.
            m_OnInclined.Remove(go);
            m_OnFlat.Remove(go);
            m_Inactive.Add(go);
            go.SetActive(false);
        }

        m_ChangeList.Clear();
    }

    /// <summary>
    /// Takes a part off the flat belt and destroys it instead of returning it to the pool.
    /// </summary>
    private void DestroyBodyPart(GameObject go)
    {
        m_OnFlat.Remove(go);
        Destroy(go);
    }
}
