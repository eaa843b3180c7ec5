/*
 * Watches a float parameter on an Animator and sends launch, enter and leave events to particle
 * and sound actors as the parameter moves away from m_CurveValue and comes back to it. Start finds
 * the animator and the affected node, hashes the parameter name, builds the actor array and
 * registers on the GUI pause layer. Update runs a three-state cycle using m_IsLaunched and
 * m_IsOut. ParticlesAnimator moves a particle object under the affected node and tracks which
 * systems are playing, so that pausing can freeze them and resuming can restart them. SoundEffect
 * plays through the ISounds that the detector's SoundsInterface setter gives it.
 */
using System.Collections.Generic;
using UnityEngine;
using JalbeVio;
using JalbeVio.Pause;

// Gameplay : Detects events, plays sounds and fire particles
// Security : Check for not null values
// Support  : Description of values

//-------------------------------------------------------------------------
// Actors
//-------------------------------------------------------------------------
[System.Serializable]
public class CurveEventActorBase
{
    /// <summary>
    /// Only ParticlesAnimator reads this. While it is false, a leave event leaves running particles
    /// alone.
    /// </summary>
    public bool m_StopAtLeave = false;

    /// <summary>
    /// The base methods do nothing, so a subclass overrides only the events it reacts to.
    /// </summary>
    public virtual   void   Init           (Transform transform, Transform affectedNode) {}
    public virtual   void   OnLaunchEvent  (){}    
    public virtual   void   OnEnterEvent   (){}
    public virtual   void   OnLeaveEvent   (){}
    public virtual   void   Pause     (object layer){}
    public virtual   void   Resume     (object layer){}
}

[System.Serializable]
public class ParticlesAnimator : CurveEventActorBase
{
    /// <summary>
    /// When true, Init swaps the referenced object for a new instance with the same name, and only
    /// that instance is moved under the affected node.
    /// </summary>
    public bool         m_InstantiateParticles   = true;
    public bool         m_ResetPosition          = true;
    public GameObject m_ObjectWithParticles;
    public bool       m_IsListProhibit           = false;


    /// <summary>
    /// Compared with a Random.Range(0,1) roll on each enter. At 1.0 the particles play every time,
    /// and at 0.25 about one entry in four.
    /// </summary>
    public           float  m_PlayProbability = 1.0f;

    private ParticleSystem[] m_Particles;
    private bool             m_IsPlaying = false;
    /// <summary>
    /// Holds the systems started by OnEnterEvent and not yet stopped by OnLeaveEvent. Pause and
    /// Resume act only on this list.
    /// </summary>
    private List<ParticleSystem> m_ParticlesPlaying = new List<ParticleSystem>();

    #region Actor Implementation
    public override void Init(Transform transform, Transform affectedNode)
    {
        if(m_ObjectWithParticles.IsValid("ParticlesAnimator.ObjectWithParticles"))
        {
            if(m_InstantiateParticles)
            {
                string name = m_ObjectWithParticles.name;
                m_ObjectWithParticles = MonoBehaviour.Instantiate(m_ObjectWithParticles) as GameObject;
                m_ObjectWithParticles.name = name;
            }

            // Collected before reparenting, and it includes systems on child objects.
            m_Particles = m_ObjectWithParticles.GetComponentsInChildren<ParticleSystem>();

            m_ObjectWithParticles.transform.parent        = affectedNode;
            if(m_ResetPosition)
            { m_ObjectWithParticles.transform.localPosition = Vector3.zero; }
            m_ObjectWithParticles.transform.localRotation = Quaternion.identity;

            // Stopped here so nothing plays before the first enter event.
            foreach(ParticleSystem ps in m_Particles)
            { ps.Stop(); }
        }
        else
        {
            Logger.LogWithContext("Error", "ObjectWithParticles is null", transform);
        }
    }

    public override void OnLaunchEvent()
    { 
        // m_Particles stays null when Init had no object, so every event returns early.
        if(m_Particles == null){ return; }
        // A launch turns the particle objects off, and the following enter turns them back on
        // before calling Play.
        foreach(ParticleSystem ps in m_Particles)
        { ps.gameObject.SetActive(false); }
    }

    public override void OnEnterEvent()
    { 
        if(m_Particles == null){ return; }
        
        if(Random.Range(0.0f, 1.0f) <= m_PlayProbability)
        {
            foreach(ParticleSystem ps in m_Particles)
            { ps.gameObject.SetActive(true); ps.Play(); if(!m_ParticlesPlaying.Contains(ps)){ m_ParticlesPlaying.Add(ps); } }
            m_IsPlaying = true;
        }
    }

    public override void OnLeaveEvent()
    { 
        if(!m_StopAtLeave)
        { return; }
        if(m_Particles == null){ return; }
        // If the probability roll skipped playback, there is nothing to stop.
        if(!m_IsPlaying)
        { return; }

        foreach(ParticleSystem ps in m_Particles)
        { ps.Stop();  m_ParticlesPlaying.Remove(ps); }
        m_IsPlaying = false;
    }

    public override void Pause(object layer)
    {
        base.Pause(layer);

        // Finished or destroyed systems are dropped first, so Resume does not replay effects that
        // had already ended.
        m_ParticlesPlaying.RemoveAll(p => p == null || !p.IsAlive());
        for(int i = 0; i < m_ParticlesPlaying.Count; ++i)
        {
            m_ParticlesPlaying[i].Pause();
        }
    }
    public override void Resume(object layer)
    {
        base.Resume(layer);

        for(int i = 0; i < m_ParticlesPlaying.Count; ++i)
        {
            m_ParticlesPlaying[i].Play();
        }
    }
    #endregion
}


[System.Serializable]
public class SoundEffect : CurveEventActorBase
{
    private ISounds      m_SoundsInterface;
    private Transform    m_AffectedNode;

    public string        m_SoundId   = string.Empty;
    public float         m_Pitch     = 1.0f;
    public bool          m_RandomSound = false;

    #region Actor Implementation
    public override void Init(Transform transform, Transform affectedNode)
    {
        m_AffectedNode = affectedNode;
    }

    public override void OnEnterEvent()
    { 
        // Stays silent until the detector's SoundsInterface setter has supplied an interface.
        if(m_SoundsInterface != null)
        { m_SoundsInterface.PlaySound(m_SoundId, m_RandomSound, m_Pitch, m_AffectedNode); }
    }

    public override void OnLeaveEvent()
    {
    }
    #endregion
    
    #region Accessors
    public ISounds SoundsInterface { get { return m_SoundsInterface; } set { m_SoundsInterface = value; } }
    #endregion
}


//-------------------------------------------------------------------------
// The detector
//-------------------------------------------------------------------------
public class CurveEventDetector : IxteFen, IPausable
{
    /// <summary>
    /// Tolerance used when comparing the parameter with m_CurveValue. With m_CurveValue 1, a
    /// reading of 0.98 counts as at the value and 0.95 counts as away. A difference of exactly 0.03
    /// triggers neither branch.
    /// </summary>
    private const float c_Threshold = 0.03f;

    public                Transform   m_AffectedNode;
    public                Animator    m_CurveAnimator      = null;
    /// <summary>
    /// Start rejects "###" and the empty string, so a real parameter name must be set.
    /// </summary>
    public                string      m_CurveName          = "###";
    public                string      m_AffectedNodeName   = string.Empty;
    public                float       m_CurveValue         = 0.0f;
    public                ParticlesAnimator[] m_ParticlesAnimators = null;
    public                SoundEffect[]   m_SoundEffects       = null;

    // Cached values
    private bool                  m_IsValid  = false; 
    private int                   m_Hash     = -1; 
    /// <summary>
    /// Particle actors come first and sound actors after them. InitEventArray builds the array
    /// once.
    /// </summary>
    private CurveEventActorBase[] m_EventActors = null; 
    private bool                  m_IsOut      = false;
    private bool                  m_IsLaunched = false;

    /// <summary>
    /// Write-only. It pushes the interface into every SoundEffect, which otherwise stays silent.
    /// </summary>
    public ISounds SoundsInterface 
    {
        set
        {
            if(m_SoundEffects != null && m_SoundEffects.Length > 0)
            {
                for(int i = 0; i < m_SoundEffects.Length; ++i)
                {
                    m_SoundEffects[i].SoundsInterface = value;
                }
            }
        }
    }

    protected override void Start()
    {
        base.Start();

        // Falls back to the Animator on this object.
        if(m_CurveAnimator == null)
        { m_CurveAnimator = animator;  }

        if(!m_CurveAnimator.IsValid("CurveEventDetector.CurveAnimator")){ return; }

        // When no node is assigned, it is searched for by name under the animator's transform.
        if(m_AffectedNode == null && m_AffectedNodeName != string.Empty)
        { m_AffectedNode = Finder.FindTransform(m_CurveAnimator.transform, m_AffectedNodeName, true); }
        if(!m_AffectedNode.IsValid("CurveEventDetector.AffectedNode")){ return; }

        if(!Scene.CheckAssertion(m_CurveName != "###" && m_CurveName != string.Empty,"CurveEventDetector.CurveName")){ return; }
        m_Hash = Animator.StringToHash(m_CurveName);

        // Update runs from here on even if no actors get built, because the event methods return
        // early while m_EventActors is null.
        m_IsValid = true;

        // If either array is unassigned, no actors are initialized and the detector is not
        // registered for pausing.
        if(m_SoundEffects == null || m_ParticlesAnimators == null)
        { return; }

        InitEventArray();

        Register(PauseManager.ELayer.GUI);
    }

    protected override void Update()
    {
        base.Update();

        if(m_IsValid)
        {
            float diff = Mathf.Abs(m_CurveValue - m_CurveAnimator.GetFloat(m_Hash));
   
            // Cycle: while idle, moving away (diff > 0.03) fires Leave and sets launched. While
            // launched, coming back (diff < 0.03) fires Launch and sets out. The next frame fires
            // Enter and returns to idle. For example, with m_CurveValue 1, a drop to 0.5 fires
            // Leave, and a rise to 0.99 fires Launch, with Enter one frame later. Nothing fires
            // until the parameter first moves away.
            if(m_IsLaunched)
            {
                if(diff < c_Threshold)
                {
                    OnLaunchEvent();
                    m_IsLaunched = false;
                    m_IsOut      = true;
                }
            }
            else if(m_IsOut)
            {
                OnEnterEvent();
                m_IsOut = false;
            }
            else if(diff > c_Threshold)
            {
                OnLeaveEvent();
                m_IsLaunched = true;
            }
            
        }
    }

    private void InitEventArray()
    {
        if(m_EventActors == null)
        {
            int i;
            // One slot for each particle actor and each sound actor.
            int iArraySize = m_ParticlesAnimators.Length + m_SoundEffects.Length;
            m_EventActors = new CurveEventActorBase[iArraySize];
            for(i = 0; i < m_ParticlesAnimators.Length; ++i)
            {
                m_ParticlesAnimators[i].Init(transform, m_AffectedNode);
                m_EventActors[i] = m_ParticlesAnimators[i];
            }

            for(i = 0; i < m_SoundEffects.Length; ++i)
            {
                m_SoundEffects[i].Init(transform, m_AffectedNode);
                // Sound actors are offset past the particle actors.
                m_EventActors[i + m_ParticlesAnimators.Length] = m_SoundEffects[i];
            }
        }
    }

    private void OnLaunchEvent()
    {
        if(m_EventActors == null){ return; }

        for(int i = 0; i < m_EventActors.Length; ++i)
        { m_EventActors[i].OnLaunchEvent(); }
    }

    private void OnEnterEvent()
    {
        if(m_EventActors == null){ return; }

        for(int i = 0; i < m_EventActors.Length; ++i)
        { m_EventActors[i].OnEnterEvent(); }
    }

    private void OnLeaveEvent()
    {
        if(m_EventActors == null){ return; }

        for(int i = 0; i < m_EventActors.Length; ++i)
        { m_EventActors[i].OnLeaveEvent(); }
    }

    #region IPausable
    private PauseManager      m_PauseManager;
    
    /// <summary>
    /// Always returns null, so Resume gets no saved state and uses only the layer.
    /// </summary>
    public virtual
    object[]  Pause(object layer)
    {
        // Hack
        if(m_EventActors == null)
        { return null; }

        for(int i = 0; i < m_EventActors.Length; ++i)
        { m_EventActors[i].Pause(layer); }
        return null;
    }

    public virtual
    void      Resume(object[] param, object layer)
    {
        // Hack
        if(m_EventActors == null)
        { return; }

        for(int i = 0; i < m_EventActors.Length; ++i)
        { m_EventActors[i].Resume(layer); }
    }

    public virtual
    void      Register(object layer)
    {
        // Fills m_PauseManager, which Unregister later depends on.
        Singleton<PauseManager>.GetInstance(ref m_PauseManager);
        m_PauseManager.RegisterObject(this,layer);
    }

    public virtual
    void      Unregister()
    {
        m_PauseManager.UnregisterObject(this);
    }
    #endregion
}
