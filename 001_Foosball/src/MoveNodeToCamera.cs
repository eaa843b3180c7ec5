using System.Collections.Generic;

using UnityEngine;
using JalbeVio;
using Sports.Camera;

/// <summary>
/// Move the game object hierarchy to the configured camera
/// Make desired object the top root of a transform hierarchy
/// </summary>
public class MoveNodeToCamera : IxteFen
{
    public enum ECamera
    {
        Camera2D,
        Camera3D
    }

    /// <summary>
    /// The move happens only once, in Start, so RootCamera must be set before Start runs to have
    /// any effect.
    /// </summary>
    private ECamera m_RootCamera = ECamera.Camera3D;
    public ECamera RootCamera
    {
        get
        {
            return m_RootCamera;
        }
        set
        {
            m_RootCamera = value;
        }
    }

    //Transform desired to move to be camera-active children
    private List<Transform> m_Objects = new List<Transform>();

    #region IxteFenMethods

    protected override void Start()
    {
        base.Start();

        // Children are listed before any is moved, because reparenting them changes this
        // transform's child list while it is being walked.
        GetObjectsList();
        MoveObjectToCamera();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // The moved objects are no longer children, so they would not be destroyed with this
        // object. They are removed explicitly here instead.
        DestroyObjects();
    }

    #endregion //IxteFenMethods

    #region LoadingAndKeepingInitialDataMethods

    //Get game objects hierarchy
    void GetObjectsList()
    {
        foreach (Transform t in transform)
        {
            m_Objects.Add(t);
        }
    }

    #endregion //LoadingAndKeepingInitialDataMethods

    #region ImplementationMethods

    //Move screen information of provided camera
    void MoveObjectToCamera()
    {
        Sports.Camera.CameraManager camManager = Singleton<Sports.Camera.CameraManager>.Instance;
        Transform parentCam = null;

        //First find camera desired
        switch (m_RootCamera)
        {
            case ECamera.Camera3D:
                {
                    parentCam = camManager.cameraManager.Camera3D.transform;
                    break;
                }

            case ECamera.Camera2D:
                {
                    parentCam = camManager.cameraManager.Camera2D.transform;
                    break;
                }
        }

        //Move loaded objects
        foreach (Transform t in m_Objects)
        {
            Scene.SetParent(t, parentCam, true);
        }
    }

    #endregion //ImplementationMethods

    #region DestructionMethods

    void DestroyObjects()
    {
        foreach (Transform t in m_Objects)
        {
            DestroyImmediate(t.gameObject);
        }

        m_Objects.Clear();
    }

    #endregion //DestructionMethods
}
