/*
 * Runs a looping conveyor event in which a small pool of terminator prefabs cycles through four
 * stages: inactive, on the belt, waiting under the pipe while it vibrates, and moving through the
 * pipe. Start picks the side from the sign of world x, and the side fixes the route. On the right,
 * a terminator rides the belt to the pipe, then passes through the pipe and is hidden. On the
 * left, it comes out of the pipe onto the belt and is hidden at the far end. Update drives the
 * stage changes through the shared m_ChangeList and m_InactiveList, and starts or stops the belt
 * texture scroll to match.
 */
using System;
using System.Collections.Generic;

using JalbeVio;
using JalbeVio.Asset;
using JalbeVio.Graphics;
using JalbeVio.Pause;
using UnityEngine;

public class TerminatorConveyor : IxteFen, IPausable {

	//--TYPES--
	#region Types

    public enum ETexture {
		Blank,
		Textured,
	}

	#endregion

	//--FIELDS--
	#region Fields

	public ETexture m_WhichTexture;
	public GameObject m_TerminatorModel;
	public GameObject m_ConveyorBelt;

    /// <summary>
    /// The ChangeTo helpers move a terminator between these stage lists by adding it to the target
    /// list and removing it from the other two.
    /// </summary>
    private List<GameObject> m_TerminatorsOnBelt= new List<GameObject>();
    private List<GameObject> m_TerminatorsInPipe = new List<GameObject>();
    private List<GameObject> m_TerminatorsUnderPipe = new List<GameObject>();
    /// <summary>
    /// This is a staging list. The Move callbacks add terminators that reached a stage boundary,
    /// and the ChangeTo helpers apply and clear them later, so the list being iterated by ForEach
    /// is not modified inside it.
    /// </summary>
    private List<GameObject> m_ChangeList = new List<GameObject>();
    /// <summary>
    /// This is the pool of hidden terminators. It is never cleared, so ChangeToInactive rescans
    /// every pooled object each time it runs, and ComingIn takes from its front.
    /// </summary>
    private List<GameObject> m_InactiveList = new List<GameObject>();
    private float m_ConveyorAxis = -2;
    private float m_ConveyorHeight;
    /// <summary>
    /// This is the distance from the belt end to the pipe on local x. The right side spawns here,
    /// and the left side hides terminators at its negative value.
    /// </summary>
    private float m_InExtremity = 8;
    private float m_InPipe;
    private Transform m_TerminatorsRoot;
    private ModifyOffsetUV[] m_SpeedBeltModifier;
    private float m_InitialBeltSpeed;
    private Vector3 m_InitialPipe1Pos = Vector3.zero;
    private Vector3 m_InitialPipe2Pos= Vector3.zero;
    private float m_TimeBetween;
    public float m_PipeInTimeBetween = 3;
    public float m_PipeOutTimeBetween = 5;
    public float m_ConveyorSpeed =1.8f;
    public float m_SuckingSpeed = 30;
    public float m_PipeVibration = 0.05f;
    private Transform m_Pipe1;
    private Transform m_Pipe2;
    /// <summary>
    /// Seconds until the next launch. It counts down only while the belt runs or carries nothing.
    /// </summary>
    private float m_LaunchNextTime;
    private bool m_IsVibrating = false;
    private float m_VibrationDuration = 1.5f;
    /// <summary>
    /// Holds the remaining vibration seconds, counted down in Update, not an absolute time.
    /// </summary>
    private float m_VibrationEndTime;
    private bool m_IsConveying = false;
    private bool m_IsPaused = false;
    private bool m_Left;

    #endregion

    //--CONSTRUCTORS--
    #region Constructors

    override protected void Start() {
        base.Start();
        m_TerminatorModel = Singleton<AssetManager>.Instance.LoadPrefab("Prefabs/Gameplay/Field/Foosball/FieldEvent/IntentionalFoolers_Terminator") as GameObject;
        if (! m_TerminatorModel.IsValid("TerminatorConveyor.m_TerminatorModel"))
            return;

        // Find left and right belt
        if (transform.position.x < 0)
            m_Left = true;
        else
            m_Left = false;

        // The belt is looked up by exact scene object name. GameObject.Find returns null if the
        // object is renamed or missing.
        if (m_Left)
            m_ConveyorBelt = GameObject.Find("LeftBeltMidIn__ST_MCFC_MTBelt_BHModifyUVBeltIllumSlow_BHModifyUVBeltMainTexSlow");
        else
            m_ConveyorBelt = GameObject.Find("RightBeltMidIn__ST_MCFC_MTBelt_BHModifyUVBeltIllumSlow_BHModifyUVBeltMainTexSlow");

        // These fixed values replace whatever was serialized on the public tuning fields.
        m_PipeInTimeBetween = 3;
        m_PipeOutTimeBetween = 5;
        m_ConveyorSpeed = 1.8f;
        m_SuckingSpeed = 30;
        m_PipeVibration = 0.05f;
        if (! m_ConveyorBelt.IsValid("TerminatorConveyor.m_ConveyorBelt"))
            return;
        
        // Every ModifyOffsetUV on the belt is driven together. The running speed comes from the
        // first one only, and BeltMoving writes that same value to all of them.
        m_SpeedBeltModifier = m_ConveyorBelt.GetComponents<ModifyOffsetUV>();
        m_InitialBeltSpeed = m_SpeedBeltModifier[0].m_OffsetModifier.x;
        // The belt starts still and moves only once a terminator is being conveyed.
        BeltMoving(false);
        m_IsConveying = false;

        // Find the pipe and vibration timer
        if (! m_Left) {
            m_WhichTexture = ETexture.Blank;
            m_Pipe1 = Finder.FindTransform(transform, "RightArmaMidIn__ST_MTFramBelt_DC");
            if (! m_Pipe1.IsValid("TerminatorConveyor.m_Pipe1"))
                return;

            m_Pipe2 = Finder.FindTransform(transform, "RightTubeMidIn__ST_MTPipe");
            if (! m_Pipe2.IsValid("TerminatorConveyor.m_Pipe2"))
                return;

            m_InitialPipe1Pos = m_Pipe1.position;
            m_InitialPipe2Pos = m_Pipe2.position;
            // The right side waits m_PipeInTimeBetween (3 s) between launches, and the left side
            // waits m_PipeOutTimeBetween (5 s).
            m_TimeBetween = m_PipeInTimeBetween;
        }
        else {
            m_WhichTexture = ETexture.Textured;
            m_Pipe1 = Finder.FindTransform(transform, "LeftArmadOut__ST_MTFramBelt_DC");
            if (! m_Pipe1.IsValid("TerminatorConveyor.m_Pipe1"))
                return;

            m_Pipe2 = Finder.FindTransform(transform, "LeftTubeMidOut__ST_MTPipe");
            if (! m_Pipe2.IsValid("TerminatorConveyor.m_Pipe2"))
                return;
            m_InitialPipe1Pos = m_Pipe1.position;
            m_InitialPipe2Pos = m_Pipe2.position;
            m_TimeBetween = m_PipeOutTimeBetween;
        }

        // Register for pause
        m_LaunchNextTime = m_TimeBetween;
        Register(PauseManager.ELayer.Game);

        // INSTANTIATES THE TERMINATORS    
        float totalTime = m_InExtremity / m_ConveyorSpeed + m_VibrationDuration;
        // The pool covers one full trip divided by the launch interval. For example, 8 / 1.8 + 1.5
        // ≈ 5.94 s gives ceil(5.94 / 3) = 2 on the right and ceil(5.94 / 5) = 2 on the left.
        int terminatorCount = Mathf.CeilToInt(totalTime / m_TimeBetween);
            
        // All terminators sit under this child at zero local offset and rotation, so their local
        // positions are in the conveyor's own frame.
        m_TerminatorsRoot = new GameObject().transform;
        m_TerminatorsRoot.name = "TerminatorsRoot";
        m_TerminatorsRoot.parent = transform;
        m_TerminatorsRoot.transform.localPosition = Vector3.zero;
        m_TerminatorsRoot.transform.localRotation = Quaternion.identity;
        for (int i = 0; i < terminatorCount; ++i)
            CreateTerminator(i);
    }

    #endregion

	//--PROPERTIES--
	#region Properties

	#endregion

	//--METHODS--
	#region Methods

    override protected void Update() {
        base.Update();

        if (m_IsPaused) {
            return;
        }

        // The launch timer holds while the belt is stopped with terminators still on it.
        if (m_IsConveying || m_TerminatorsOnBelt.Count==0) {
            m_LaunchNextTime -= Time.deltaTime;
        }

        // TERMINATOR COMING IN
        if ( m_IsVibrating==false && m_LaunchNextTime<=0 ) {            
            ComingIn();
            // Launches are blocked while the pipe vibrates. Only the right side starts the belt
            // here, because a left terminator first waits under the pipe.
            if (transform.position.x > 0) {
                BeltMoving(true);                
                m_IsConveying = true;
            }
        }
        
        // IF CONVEYOR BELT PASSED
        if (m_IsConveying && m_TerminatorsOnBelt.Count != 0) {
            // Moving can queue right-side arrivals at the pipe in m_ChangeList, or pool left-side
            // terminators that reached the far end. Both are applied after ForEach finishes.
            m_TerminatorsOnBelt.ForEach(new Action<GameObject>(MoveOnConveyor));
            if ( m_ChangeList.Count != 0) {
                // On the right, terminators that reached the pipe wait under it while the belt
                // stops and a 1.5 s vibration begins.
                ChangeToUnderPipe();
                BeltMoving(false);
                m_IsConveying = false;
                m_IsVibrating = true;
                m_VibrationEndTime = m_VibrationDuration;
            }            
            if (m_InactiveList.Count != 0) {
                // Newly hidden terminators are removed from the stage lists, and the belt stops if
                // nothing is left on it.
                ChangeToInactive();
                if (m_TerminatorsOnBelt.Count == 0) {
                    BeltMoving(false);
                    m_IsConveying = false;
                }
            }
        }

        // MOVING PIPE
        if (m_IsVibrating) {
            Vibrate();

            m_VibrationEndTime -= Time.deltaTime;
            if (m_VibrationEndTime <= 0) {
                // When the vibration ends, every waiting terminator moves into the pipe. The belt
                // resumes only if it still carries others.
                m_IsVibrating = false;
                // Sucking
                foreach (GameObject terminator in m_TerminatorsUnderPipe) {
                    m_ChangeList.Add(terminator);
                }
                ChangeToInPipe();
                if (m_TerminatorsOnBelt.Count != 0) {
                    BeltMoving(true);
                    m_IsConveying = true;
                }
            }
        }
        
        // IF PIPE PASSED
        if (m_TerminatorsInPipe.Count!=0) {
            // Pipe movement can hide terminators on the right or land them on the belt through
            // m_ChangeList on the left. A landing restarts the belt.
            m_TerminatorsInPipe.ForEach(new Action<GameObject>(MoveInPipe));
            ChangeToInactive();
            if (m_ChangeList.Count != 0) {
                ChangeToConveyor();

                // Restart Moving Conveyor Texture
                BeltMoving(true);
                m_IsConveying = true;
            }
        }
    }
    
    public virtual object[] Pause(object layer) {
        m_IsPaused = true;
        BeltMoving(false);
        // Resume reads this array as its param and restarts the belt scroll only if the saved flag
        // was true.
        return new object[] { m_IsConveying };
    }
    
    public virtual void Resume(object[] param, object layer) {
        BeltMoving((bool)param[0]);
        m_IsPaused = false;
    }

    public virtual void Register(object layer) {
        Singleton<PauseManager>.Instance.RegisterObject(this, layer);
    }

    public virtual void Unregister() {
        Singleton<PauseManager>.Instance.UnregisterObject(this);
    }
    #endregion

    //--METHODS (PRIVATE)--
    #region Methods (Private)    
    private void CreateTerminator(int termiIdx) {
        // Places each pooled terminator at its side's spawn point, strips its textures on the
        // Blank side, then hides it in m_InactiveList.
        GameObject terminator = null;
        terminator = Instantiate(m_TerminatorModel) as GameObject;
        if (terminator != null) {
            terminator.transform.parent = m_TerminatorsRoot;
            terminator.name = "Terminator_" + termiIdx;
            if (! m_Left) {
                terminator.transform.localPosition = new Vector3(m_InExtremity, m_ConveyorHeight, m_ConveyorAxis);
            }
            else {
                terminator.transform.localPosition = new Vector3(m_InPipe, m_ConveyorHeight, 10);
            }
        }

        // On Blank terminators, every material of Man_Head and Man_Body loses its texture and is
        // tinted white. Renderer.materials returns per-renderer instances, so the prefab's shared
        // materials are untouched.
        if (m_WhichTexture == ETexture.Blank) {
            GameObject bodyPiece = Finder.FindGameObject(terminator.transform, "Man_Head");
            Material[] materials = bodyPiece.renderer.materials;
            for (int i = 0; i < materials.Length; ++i) {
                materials[i].SetTexture("_MainTex", null);
                materials[i].color = Color.white;
            }

            bodyPiece = Finder.FindGameObject(terminator.transform, "Man_Body");
            materials = bodyPiece.renderer.materials;
            for (int i = 0; i < materials.Length; ++i) {
                materials[i].SetTexture("_MainTex", null);
                materials[i].color = Color.white;
            }
        }

        terminator.SetActive(false);
        m_InactiveList.Add(terminator);
    }


	private void ComingIn() {
        // This restarts the launch timer and takes pool index 0, so the pool must hold at least
        // one terminator. The right side spawns at the belt's far end; the left side spawns at the
        // pipe and starts vibrating immediately.
        m_LaunchNextTime = m_TimeBetween;
        // TERMINATOR'S BIRTH
        GameObject terminator = m_InactiveList[0];
        terminator.SetActive(true);
        m_InactiveList.Remove(terminator);

        // Personnalize terminator
        if (! m_Left) {
            terminator.transform.localPosition = new Vector3(m_InExtremity, m_ConveyorHeight, m_ConveyorAxis);
            m_TerminatorsOnBelt.Add(terminator);
        }
        else {
            terminator.transform.localPosition = new Vector3(m_InPipe, m_ConveyorHeight, 10);
            m_TerminatorsUnderPipe.Add(terminator);
            m_IsVibrating = true;
            m_VibrationEndTime = m_VibrationDuration;
        }
	}


    private void BeltMoving(bool isMoving) {
        // Writes 0 or the speed read in Start to the x offset speed of every belt modifier. The
        // null check covers calls made before the modifiers were fetched.
        float beltTextureMoveSpeed = 0;
        if (isMoving) {
            beltTextureMoveSpeed = m_InitialBeltSpeed;
        }
        if (m_SpeedBeltModifier != null) {
            for (int i = 0; i < m_SpeedBeltModifier.Length; i++) {
                m_SpeedBeltModifier[i].m_OffsetModifier.x = beltTextureMoveSpeed;
            }
        }
    }


    private void MoveOnConveyor(GameObject body) {
        if (!body.activeInHierarchy) {
            return;
        }
        // Moves m_ConveyorSpeed * deltaTime (1.8 units/s) along the body's own x axis. The end
        // checks below read local x under the root.
        Vector3 translation = Vector3.zero;
        translation.x = m_ConveyorSpeed * Time.deltaTime;
        body.transform.Translate(translation);

        if (! m_Left) {
            // PIPE IN
            if (body.transform.localPosition.x <= m_InPipe) {
                // The body is snapped exactly onto the pipe point and queued for ChangeToUnderPipe
                // once the ForEach ends.
                body.transform.localPosition = new Vector3(m_InPipe, m_ConveyorHeight, m_ConveyorAxis);
                m_ChangeList.Add(body);
            }
        }

        if(m_Left)
        {
            // On the left, past -8 on local x the body is hidden and returned to the pool, and
            // Update then drops it from the belt list.
            if (body.transform.localPosition.x <= -m_InExtremity)
            {
                body.SetActive(false);
                m_InactiveList.Add(body);
            }
        }
    }


    private void MoveInPipe(GameObject body) {
        if ( ! body.activeInHierarchy)
            return;
        Vector3 translation = Vector3.zero;
        // Moves at m_SuckingSpeed (30 units/s) along the body's own y axis, positive on the right
        // and negative on the left. The exit checks read local z.
        translation.y = m_SuckingSpeed * Time.deltaTime;
        if (m_Left) {
            translation.y *= -1;
        }
        body.transform.Translate(translation);

        // EXIT FROM PIPE
        if (! m_Left) {
            // On the right, beyond local z 10 the body is hidden and pooled, and ChangeToInactive
            // in Update removes it from the pipe list.
            if (body.transform.localPosition.z > 10) {
                body.SetActive(false);
                m_InactiveList.Add(body);
            }
        }
        if (m_Left) {
            // On the left, reaching conveyor height snaps the body onto the belt start and queues
            // it for ChangeToConveyor.
            if (body.transform.localPosition.z <= m_ConveyorHeight) {
                body.transform.localPosition = new Vector3(m_InPipe, m_ConveyorHeight, m_ConveyorAxis);
                m_ChangeList.Add(body);
            }
        }
    }

    private void Vibrate() {
        // Both pipe parts are offset by the same random vector of up to ±0.05 per axis from their
        // initial positions, so they shake together without accumulating drift.
        Vector3 randomMovement = Vector3.zero;
        randomMovement.x += UnityEngine.Random.Range(- m_PipeVibration, m_PipeVibration);
        randomMovement.y += UnityEngine.Random.Range(-m_PipeVibration, m_PipeVibration);
        randomMovement.z += UnityEngine.Random.Range(-m_PipeVibration, m_PipeVibration);

        m_Pipe1.position = m_InitialPipe1Pos + randomMovement;
        m_Pipe2.position = m_InitialPipe2Pos + randomMovement;
    }
	#endregion

	#region Helpers

    private void ChangeToConveyor() {
        // Each queued terminator goes onto the belt list and out of both other stage lists.
        // List.Remove ignores absent items, so the source stage need not be known.
        foreach(GameObject terminator in m_ChangeList) {
            m_TerminatorsOnBelt.Add(terminator);
            m_TerminatorsInPipe.Remove(terminator);
            m_TerminatorsUnderPipe.Remove(terminator);
        }
        m_ChangeList.Clear();
    }

    private void ChangeToInPipe() {
        // This is the same pattern as ChangeToConveyor, with the pipe list as the target. Clearing
        // afterwards lets the queue be reused by the next stage change.
        foreach(GameObject terminator in m_ChangeList) {
            m_TerminatorsInPipe.Add(terminator);
            m_TerminatorsOnBelt.Remove(terminator);
            m_TerminatorsUnderPipe.Remove(terminator);
        }
        m_ChangeList.Clear();
    }

    private void ChangeToUnderPipe() {
        // This is the same pattern, with the under-pipe list as the target. It is used when
        // right-side terminators reach the pipe on the belt.
        foreach(GameObject terminator in m_ChangeList) {
            m_TerminatorsUnderPipe.Add(terminator);
            m_TerminatorsOnBelt.Remove(terminator);               
            m_TerminatorsInPipe.Remove((terminator));
        }
        m_ChangeList.Clear();
    }

    private void ChangeToInactive() {
        // Removes every pooled terminator from all stage lists without clearing the pool, since
        // m_InactiveList is the pool ComingIn draws from.
        foreach (GameObject terminator in m_InactiveList) {
            m_TerminatorsUnderPipe.Remove(terminator);
            m_TerminatorsOnBelt.Remove(terminator);
            m_TerminatorsInPipe.Remove((terminator));
        }
    }
	#endregion
}
