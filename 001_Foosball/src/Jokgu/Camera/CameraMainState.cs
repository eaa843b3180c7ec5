/*
 * Places the 3D camera at a fixed pose with a field of view adapted to the screen shape, then has
 * it follow the ball on the horizontal plane. Enter fetches the camera, sets position, rotation
 * and FOV, and stores the camera in m_Camera. FixedUpdate then clamps the ball's Target into a
 * ball range, maps that onto a narrower camera range and eases the camera toward it, keeping
 * height and rotation unchanged. Enter must run before FixedUpdate, which does nothing while
 * m_Camera is null.
 */
using UnityEngine;

using JalbeVio;

using Sports.Camera;

using Jokgu.Ball;



namespace Jokgu.Camera {

  public class CameraMainState : CameraState {



    /// <summary>
    /// The base state gets the ball's transform, while the ball itself is kept so FixedUpdate can
    /// read its Target.
    /// </summary>
    public CameraMainState( Jokgu.Ball.Ball ball ) : base( ball.transform ) {

      m_Ball = ball;

    }



    // Static Data

    #region --Static Data--

    private const float c_ScreenRatio = 1.7777778f;

    private const float c_FOV = 15f;

    private static Vector3 c_CamPos = new Vector3( -32.2f, 13.6f, 0 );

    private static Vector3 c_CamRot = new Vector3( 23.6f, 90f, 0 );

    private const float c_ballMoveMinZ = -9;

    private const float c_ballMoveMaxZ = 9;

    private const float c_ballMoveMinX = -8;

    private const float c_ballMoveMaxX = 8f;

    private const float c_camMoveMinZ = -3;

    private const float c_camMoveMaxZ = 3f;

    private const float c_camMoveMinX = -34.3f;

    private const float c_camMoveMaxX = -29.34f;

    private const float c_camAngleMin = 355f;

    private const float c_camAngleMax = 5f;

    #endregion



    // Methods

    #region --Methods--

    public override void Enter() {

      base.Enter();

      // Calcular zoom

      float aspectRatio = ( Screen.width / (float)Screen.height );

      // FOV widens on screens narrower than c_ScreenRatio: at aspect 1.7777778 the factor is 1 and
      // FOV stays 15, while at 1.3333 the factor is about 1.333 and FOV becomes about 20.
      float zoomFactor = c_ScreenRatio / aspectRatio;

      float fOV = c_FOV * zoomFactor;

      // set pos, rot and zoom

      m_Camera = m_CameraManager.cameraManager.Camera3D;

      m_Camera.transform.position = c_CamPos;

      m_Camera.transform.rotation = Quaternion.Euler( c_CamRot );

      m_Camera.fieldOfView = fOV;

    }



    public override void Update() {

      base.Update();

    }



    public override void FixedUpdate() {

      base.FixedUpdate();

      if ( m_Camera != null && m_Ball != null ) {

        //-- Initial --

        float x, mu;

        float z;

        // seguimiento a la pelota en el eje x y z

        x = Mathf.Clamp( m_Ball.Target.x, c_ballMoveMinX, c_ballMoveMaxX );

        z = Mathf.Clamp( m_Ball.Target.z, c_ballMoveMinZ, c_ballMoveMaxZ );

        mu = Matht.GetMu( c_ballMoveMinZ, c_ballMoveMaxZ, z );

        z = Mathf.Lerp( c_camMoveMinZ, c_camMoveMaxZ, mu );

        mu = Matht.GetMu( c_ballMoveMinX, c_ballMoveMaxX, x );

        x = Mathf.Lerp( c_camMoveMinX, c_camMoveMaxX, mu );

        // seguimiento a la camara en el eje x y z

        Vector3 camPosition = m_Camera.transform.position;

        // t is deltaTime / m_LerpDuration, so with a 0.02 s step t = 0.04 and the camera covers 4%
        // of the remaining gap each step, easing in rather than snapping.
        z = Mathf.Lerp( camPosition.z, z, Time.deltaTime * ( 1 / m_LerpDuration ) );

        x = Mathf.Lerp( camPosition.x, x, Time.deltaTime * ( 1 / m_LerpDuration ) );

        camPosition.z = z;

        camPosition.x = x;

        m_Camera.transform.position = camPosition;

      }

    }

    #endregion



    // Members

    private Jokgu.Ball.Ball m_Ball;

    // Interpolation vars

    private float m_LerpDuration = .5f;

  }

}
