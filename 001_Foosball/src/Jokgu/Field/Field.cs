/*
 * Reads a court's layout from named child transforms and exposes it to the rest of the game.
 * Initialize finds the corner markers and stores their x and z as the inherited bounds, fills the
 * free zone, start positions and service limits, records the position above the net and sets a
 * render queue on the net's parent. It then derives m_FieldSize from the bounds. GetSideOfPosition
 * splits positions into left, right and a middle band by z, and RemoveCumbersomeObjects
 * deactivates certain scene objects for some field types.
 */
using UnityEngine;

using JalbeVio;

using Sports.Field;

using MelvoNia.Constants;






using Futvolley;



namespace Jokgu.Field {

  public class Field : AField<Field, IField, IFieldComponent>, IField {

    private Transform m_BottomLeftCorner;

    private Transform m_TopRightCorner;



    private Vector2 m_BottomLeftFreeZone = Vector3.zero;

    private Vector2 m_TopRightFreeZone = Vector3.zero;



    private Vector3 m_OverNetPos = Vector3.zero;



    private Vector3[] m_StartPosLeft = new Vector3[3];

    private Vector3[] m_StartPosRight = new Vector3[3];

    private Vector3[] m_ServiceLimits = new Vector3[2];



    private float m_NetXPos;



    public Field() : base() { }



    public override void Initialize() {

      base.Initialize();

      m_BottomLeftCorner = Finder.FindTransform( transform, "BottomLeftJG" );

      m_TopRightCorner = Finder.FindTransform( transform, "TopRightJG" );



      // Bounds are Vector2 values holding world x and z, and height is dropped. A corner that is
      // not found leaves its bound unchanged.
      if ( UnityEngineExtensions.IsValid( m_BottomLeftCorner, "BoundsJG/BottomLeftJG" ) ) {

        m_BottomLeftBound.x = m_BottomLeftCorner.position.x;

        m_BottomLeftBound.y = m_BottomLeftCorner.position.z;

      }

      if ( UnityEngineExtensions.IsValid( m_TopRightCorner, "BoundsJG/TopRightJG" ) ) {

        m_TopRightBound.x = m_TopRightCorner.position.x;

        m_TopRightBound.y = m_TopRightCorner.position.z;

      }



      // Serching the FreeZones

      Transform trans = null;

      FindFreeZone( trans );

      FindLeftStartPos( trans );

      FindRightStartPos( trans );

      FindServiceLimits( trans );



      // Calc the net x modifier used to apply rotations

      trans = Finder.FindTransform( transform, "JokguOverNet" );

      if ( UnityEngineExtensions.IsValid( trans, "JokguOverNet" ) ) {

        m_OverNetPos = trans.position;

        trans = trans.parent;

        // The component is added only when the net's parent is found and the field is not
        // RollingPlayers. Running Initialize again would add another component.
        if ( UnityEngineExtensions.IsValid( trans, "JokguNet" ) && this.FieldEnum != MelvoNia.Constants.Game.ETeam.RollingPlayers ) {

          JalbeVio.Graphics.ShaderRenderQueueScript renderQueue = trans.gameObject.AddComponent<JalbeVio.Graphics.ShaderRenderQueueScript>();

          renderQueue.SetRenderQueue( 3002 );

        }

      }



      // m_FieldSize is computed last so it uses the bounds just read.
      m_FieldSize = m_TopRightBound - m_BottomLeftBound;

    }



    /// <summary>
    /// The middle band spans one tenth of the court depth on each side of z = 0. With corners at z
    /// = -10 and 10, the modifier is 2, so z = 3 is Left, z = -3 is Right, and z = 2 or 1.5 is
    /// Middle because the tests are strict. Both corner transforms must have been found by
    /// Initialize.
    /// </summary>
    public MelvoNia.Constants.Game.ESide GetSideOfPosition( Vector3 position ) {

      float moditier = ( this.TopRightCorner.position.z - this.BottomLeftCorner.position.z ) / 10.0f;



      const float offset = 0;



      if ( position.z > ( offset + moditier ) ) {

        return MelvoNia.Constants.Game.ESide.Left;

      } else if ( position.z < ( offset - moditier ) ) {

        return MelvoNia.Constants.Game.ESide.Right;

      }

      return MelvoNia.Constants.Game.ESide.Middle;

    }



    /// <summary>
    /// Granates and Ultimate share one branch that hides two named objects when they exist,
    /// IntentionalFoolers hides every TerminatorConveyor on an active child, and any other value
    /// changes nothing. The local named transform hides the component property, so lookups use
    /// this.transform.
    /// </summary>
    public void RemoveCumbersomeObjects( MelvoNia.Constants.Game.ETeam field ) {

      Transform transform = null;



      switch ( field ) {

        case MelvoNia.Constants.Game.ETeam.Granates:

        case MelvoNia.Constants.Game.ETeam.Ultimate:

          transform = Finder.FindTransform( this.transform, "FX_Water_Hose" );

          if ( transform ) {

            transform.gameObject.SetActive( false );

          }



          transform = Finder.FindTransform( this.transform, "GarageHose__ST_MTGarageHose" );

          if ( transform ) {

            transform.gameObject.SetActive( false );

          }

          break;

        case MelvoNia.Constants.Game.ETeam.IntentionalFoolers:

          TerminatorConveyor[] conveyors = this.GetComponentsInChildren<TerminatorConveyor>();

          foreach ( var conveyor in conveyors ) {

            conveyor.gameObject.SetActive( false );

          }

          break;

      }

    }



    /// <summary>
    /// The argument is overwritten before it is read, so the value the caller passes does not
    /// matter; the other Find helpers do the same.
    /// </summary>
    private void FindFreeZone( Transform trans ) {

      trans = Finder.FindTransform( this.transform, "BottomLeftFreeZoneJG" );

      if ( UnityEngineExtensions.IsValid( trans, "BoundsJG/BottomLeftFreeZoneJG" ) ) {

        m_BottomLeftFreeZone.x = trans.position.x;

        m_BottomLeftFreeZone.y = trans.position.z;

      }

      trans = Finder.FindTransform( this.transform, "TopRightFreeZoneJG" );

      if ( UnityEngineExtensions.IsValid( trans, "BoundsJG/TopRightFreeZoneJG" ) ) {

        m_TopRightFreeZone.x = trans.position.x;

        m_TopRightFreeZone.y = trans.position.z;

      }

    }



    private void FindServiceLimits( Transform trans ) {

      trans = Finder.FindTransform( this.transform, "ServiceLeftJG" );

      if ( UnityEngineExtensions.IsValid( trans, "BoundsFV/ServiceLeftJG" ) ) {

        m_ServiceLimits[0] = trans.position;

      }



      trans = Finder.FindTransform( this.transform, "ServiceRightJG" );

      if ( UnityEngineExtensions.IsValid( trans, "BoundsFV/ServiceRightJG" ) ) {

        m_ServiceLimits[1] = trans.position;

      }

    }



    /// <summary>
    /// Index 0 comes from the Middle marker, 1 from Bot and 2 from Top, and FindLeftStartPos uses
    /// the same order. Any marker that is not found keeps its slot at Vector3.zero.
    /// </summary>
    private void FindRightStartPos( Transform trans ) {

      trans = Finder.FindTransform( this.transform, "RightMiddleStartPosJG" );

      if ( UnityEngineExtensions.IsValid( trans, "StartPositionsJG/RightMiddleStartPosJG" ) ) {

        m_StartPosRight[0] = trans.position;

      }

      trans = Finder.FindTransform( this.transform, "RightBotStartPosJG" );

      if ( UnityEngineExtensions.IsValid( trans, "StartPositionsJG/RightBotStartPosJG" ) ) {

        m_StartPosRight[1] = trans.position;

      }

      trans = Finder.FindTransform( this.transform, "RightTopStartPosJG" );

      if ( UnityEngineExtensions.IsValid( trans, "StartPositionsJG/RightTopStartPosJG" ) ) {

        m_StartPosRight[2] = trans.position;

      }

    }



    private void FindLeftStartPos( Transform trans ) {

      trans = Finder.FindTransform( this.transform, "LeftMiddleStartPosJG" );

      if ( UnityEngineExtensions.IsValid( trans, "StartPositionsJG/LeftMiddleStartPosJG" ) ) {

        m_StartPosLeft[0] = trans.position;

      }

      trans = Finder.FindTransform( this.transform, "LeftBotStartPosJG" );

      if ( UnityEngineExtensions.IsValid( trans, "StartPositionsJG/LeftBotStartPosJG" ) ) {

        m_StartPosLeft[1] = trans.position;

      }

      trans = Finder.FindTransform( this.transform, "LeftTopStartPosJG" );

      if ( UnityEngineExtensions.IsValid( trans, "StartPositionsJG/LeftTopStartPosJG" ) ) {

        m_StartPosLeft[2] = trans.position;

      }

    }



    // Getters and Setters

    public Transform BottomLeftCorner {

      get {

        return m_BottomLeftCorner;

      }

    }



    public Transform TopRightCorner {

      get {

        return m_TopRightCorner;

      }

    }



    public Vector3 OverNetPos {

      get {

        return m_OverNetPos;

      }

    }



    public Vector3[] StartPosLeft {

      get {

        return m_StartPosLeft;

      }

    }



    public Vector3[] StartPosRight {

      get {

        return m_StartPosRight;

      }

    }



    public Vector3[] ServiceLimits {

      get {

        return m_ServiceLimits;

      }

    }



    public float NetXPos {

      get {

        return m_NetXPos;

      }

    }



    public Vector2 BottomLeftFreeZone {

      get {

        return m_BottomLeftFreeZone;

      }

    }



    public Vector2 TopRightFreeZone {

      get {

        return m_TopRightFreeZone;

      }

    }

  }

}
