/*
 * Eyelid blinking for an avatar's head. Initialize locates the top and bottom blink nodes and
 * records an open and a closed local position for each. On every controller state update, a
 * countdown waits a random interval. Then Blink drives both nodes from open to closed and back
 * over m_BlinkTime seconds and schedules the next wait.
 */
using UnityEngine;
using JalbeVio;


namespace Metegol.Avatar
{
  public class AvatarDecoratorHeadLook : AAvatarDecoratorBase<AvatarDecoratorHeadLook>
  {
    #region Private Variables

    Transform m_BlinkNodeTop;
    Transform m_BlinkNodeBottom;
    /// <summary>
    /// This is the elapsed time within the current blink, in seconds, clamped to m_BlinkTime.
    /// </summary>
    float m_BlinkTimer;
    /// <summary>
    /// This is the time left until the next blink. It starts at 0, so the first update begins a
    /// blink straight away.
    /// </summary>
    float m_NextBlinkTime;
    float m_BlinkTime = 0.15f;
    Vector3   m_BlinkOpenTop = Vector3.zero; 
    Vector3   m_BlinkOpenBottom = Vector3.zero;
    Vector3   m_BlinkCloseTop = Vector3.zero; 
    Vector3   m_BlinkCloseBottom = Vector3.zero;

    #endregion

    #region Constructors

    public AvatarDecoratorHeadLook(JalbeVio.DecoratableBehaviour.IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent)
      : base( internalComponent )
    {
    }
    #endregion
    #region AvatarDecoratorBase Overrides

    public override void Initialize() 
    {
      base.Initialize();

      m_BlinkNodeTop = Finder.FindTransform(Avatar.Transform, "BipedMan Blink Top");
      m_BlinkNodeBottom = Finder.FindTransform(Avatar.Transform, "BipedMan Blink Bottom");

      // A node that fails IsValid keeps zero vectors for both poses, and Blink skips it because
      // the node is null.
      if ( m_BlinkNodeTop.IsValid("BipedMan Blink Top") )
      {
        m_BlinkOpenTop = m_BlinkNodeTop.localPosition;
        m_BlinkCloseTop = m_BlinkNodeTop.localPosition;
        // The closed pose is the open position shifted by fixed offsets: the top node moves +0.02
        // in x and +0.006 in y, and the bottom node moves −0.01 in x.
        m_BlinkCloseTop.x += 0.02f;
        m_BlinkCloseTop.y += 0.006f;
      }
      if ( m_BlinkNodeBottom.IsValid("BipedMan Blink Bottom") )
      {
        m_BlinkOpenBottom = m_BlinkNodeBottom.localPosition;
        m_BlinkCloseBottom = m_BlinkNodeBottom.localPosition;
        m_BlinkCloseBottom.x -= 0.01f;
      }
    }

    public override void OnControllerStateUpdate( int stateIdentifier )
    {
      // Blinking runs on every state update, whatever the controller state is.
      base.OnControllerStateUpdate( stateIdentifier );

      UpdateBlinking();
    }

    public override void OnControllerStateLateUpdate( int stateIdentifier )
    {
      base.OnControllerStateLateUpdate( stateIdentifier );

      switch ( AnimatorState )
      {
        case EAnimatorState.Idle:
        case EAnimatorState.Move:
        case EAnimatorState.Pass:
        {
          break;
        }
      }
    }

    #endregion

    #region Private Methods

    void UpdateBlinking()
    {
      if ( m_NextBlinkTime > 0 )
      {
        m_NextBlinkTime -= Time.deltaTime;
        // The timer resets when the countdown crosses below zero, so the next update starts a
        // fresh blink through Blink.
        if ( m_NextBlinkTime < 0 )
        {
          m_BlinkTimer = 0;
        }
      }
      else
      {
        Blink();
      }
    }

    void Blink()
    {
      m_BlinkTimer += Time.deltaTime;
      if ( m_BlinkTimer >= m_BlinkTime )
      {
        // Clamping holds the timer at the end of the blink, and a new wait of 0.7 to 4 seconds
        // starts.
        m_BlinkTimer = m_BlinkTime;
        m_NextBlinkTime = UnityEngine.Random.Range(0.7f, 4);
      }

      // With m_BlinkTime 0.15, PingPong over 0.075 rises and falls once. A timer of 0.05 gives
      // 0.05/0.075 ≈ 0.67, a timer of 0.1 also gives 0.67, and 0.15 gives 0, so the eyes end fully
      // open.
      float t = Mathf.PingPong(m_BlinkTimer, m_BlinkTime * 0.5f);
      // A timer of zero already gives t = 0, so the division is skipped only there.
      if ( m_BlinkTimer > 1e-05f)
      {
        t /= ( m_BlinkTime * 0.5f );
      }

      if ( m_BlinkNodeTop != null ) m_BlinkNodeTop.localPosition = Vector3.Lerp(m_BlinkOpenTop,m_BlinkCloseTop,t);
      if ( m_BlinkNodeBottom != null ) m_BlinkNodeBottom.localPosition = Vector3.Lerp(m_BlinkOpenBottom,m_BlinkCloseBottom,t);
    }
    #endregion
    public new class Builder : AAvatarDecoratorBase<AvatarDecoratorHeadLook>.Builder<AvatarDecoratorHeadLook.Builder>
    {
      #region Construction

      private Builder() 
      {
      }
      public static new TalreVia CreateInstance()
      {
        if ( SingletonConstructor.ContainsInstance(typeof(AvatarDecoratorHeadLook.Builder)) )
        {
          return SingletonConstructor.GetInstanceTable(typeof(AvatarDecoratorHeadLook.Builder));
        }

        if ( !SingletonConstructor.ContainsConstructor(typeof(AvatarDecoratorHeadLook.Builder)) )
        {
          Logger.Log("Warning","Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
          SingletonConstructor.PushCreatorTable( typeof(AvatarDecoratorHeadLook.Builder), CreateInstance);
        }

        return new AvatarDecoratorHeadLook.Builder();
      }
      #endregion
      public override AAvatarDecoratorBase<AvatarDecoratorHeadLook> Build( IAvatarComponent component )
      {
        return new AvatarDecoratorHeadLook(component as JalbeVio.DecoratableBehaviour.IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> );
      }
    };
  } // class AvatarDecoratorHeadLook
}
