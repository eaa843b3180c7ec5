/*
 * Turns touches into a pressed or released state for one on-screen GUITexture button. Start widens
 * the texture's pixel rectangle by m_Offset on every side to make a hit box. Each Update scans all
 * touches and latches the first finger that lands inside while the button is free. It then dims
 * the texture and keeps the button Pressed for as long as that finger ID stays in the touch list.
 * When that finger is gone, or MobileControl.LatchedFinger reports that a widget of another
 * controller took it, ResetButton releases the button and restores the original alpha.
 */
using UnityEngine;

public class MobileCommandButton : JalbeVio.IxteFen
{
    public struct SBoundary
    {
        public Vector2 min;
        public Vector2 max;
    }

    private GUITexture m_GuiTexture;
    private bool m_IsValid = false;

    public float m_Offset = 50f;                            // Boundary offset.
    private Rect m_GuiDefaultRect = new Rect();
    private SBoundary m_GuiBoundary = new SBoundary();

    private int m_LastFingerID = -1;                        // Finger last used for this button. Reset to -1 when finger is released.

    public enum ETouchState {Pressed, Released};
    /// <summary>
    /// m_LastTouchState takes the old current state every time the state is written, which is what
    /// HasChangedState compares against.
    /// </summary>
    private ETouchState m_LastTouchState = ETouchState.Released;
    private ETouchState m_CurrTouchState = ETouchState.Released;

    private float m_DefaultAlpha = 1f;

    private MobileControl m_TabletCommand;

    //-----------------------------------------------------
    protected override void Start()
    {
        base.Start();

        m_GuiTexture = GetComponent<GUITexture>();
        if(!m_GuiTexture.IsValid("CommandButton.GuiTexture"))
            return;

        m_GuiDefaultRect = m_GuiTexture.pixelInset;
        m_DefaultAlpha = m_GuiTexture.color.a;

        // Example: an inset at x 100, y 20, 80 wide and 60 high with m_Offset 50 gives a hit box
        // from x 50 to 230 and from y -30 to 130.
        m_GuiBoundary.min.x = m_GuiDefaultRect.x - m_Offset;
        m_GuiBoundary.max.x = m_GuiDefaultRect.x + m_Offset + m_GuiDefaultRect.width;

        m_GuiBoundary.min.y = m_GuiDefaultRect.y - m_Offset;
        m_GuiBoundary.max.y = m_GuiDefaultRect.y + m_Offset + m_GuiDefaultRect.height;

        // Set only once the texture is cached; Update returns early while it is false, so an
        // object without a GUITexture ignores touches.
        m_IsValid = true;
    }

    //-----------------------------------------------------
    protected override void Update()
    {
        base.Update();

        if (!m_IsValid)
            return;

        int touchCount = 0;
        touchCount = Input.touchCount;
        // With no touches the button is reset every frame, which also restores the default alpha.
        if(touchCount == 0)
        {
            ResetButton();
        }
        else
        {
            bool isAnyFingerDown = false;

            for(int i=0 ;i < touchCount; ++i)
            {
                Vector2 touchPos;
                int fingerId;
                Touch touch = Input.GetTouch(i);

                touchPos = touch.position;
                fingerId = touch.fingerId;
                bool isInsideButton = false;

                if(touchPos.x <= m_GuiBoundary.max.x &&
                   touchPos.x >= m_GuiBoundary.min.x &&
                   touchPos.y <= m_GuiBoundary.max.y &&
                   touchPos.y >= m_GuiBoundary.min.y)
                {
                    isInsideButton = true;
                }


                if(isInsideButton)
                {
                    // Only a free button latches a finger; the latch holds until that finger
                    // leaves it.
                    if(m_LastFingerID == -1)
                    {
                        // Feedback that the button was pressed by reducing its alpha.
                        Color color = m_GuiTexture.color;
                        m_GuiTexture.color = new Color(color.r, color.g, color.b, 0.2f);

                        // Dealing with changed during the same frame.
                        m_LastFingerID = fingerId;

                        // Anti-stealing ( will reset it if taken from another finger )
                        MobileControl.LatchedFinger(fingerId, m_TabletCommand);
                    }
                }

                // This would be set during one of the two if's above.
                // The purpose ot this construct is to deal with finger changed during the same frame.
                if(m_LastFingerID == fingerId)
                {
                    // Once latched, the finger keeps the button Pressed wherever it moves.
                    // Shifting the state first makes HasChangedState true only on the first
                    // pressed frame.
                    m_LastTouchState = m_CurrTouchState;
                    m_CurrTouchState = ETouchState.Pressed;                  // Yes, our finger is inside the button.

                    isAnyFingerDown = true;
                }
            }

            // Reached when touches exist but none is the latched finger, for example when it
            // lifted while another finger stays down elsewhere.
            if(!isAnyFingerDown)
            {
                ResetButton();
            }
        }
    }

    //-----------------------------------------------------
    private void ResetButton()
    {
        m_LastFingerID = -1;
        // Because of the same shift, HasChangedState is true for one frame after a release and
        // then false while the button stays released.
        m_LastTouchState = m_CurrTouchState;
        m_CurrTouchState = ETouchState.Released;

        Color color = m_GuiTexture.color;
        m_GuiTexture.color = new Color(color.r, color.g, color.b, m_DefaultAlpha);

    }

    //-----------------------------------------------------
    public bool IsPressed
    {
        get
        {
            return (m_CurrTouchState == ETouchState.Pressed);
        }
    }

    //-----------------------------------------------------
    public bool HasChangedState
    {
        get
        {
            return (m_CurrTouchState != m_LastTouchState);
        }
    }


    //-----------------------------------------------------
    public MobileControl TabletCommand
    {
        set
        {
            // The owning controller, passed to MobileControl.LatchedFinger so that the owner's own
            // widgets are not told to drop the finger this button just took.
            m_TabletCommand = value;
        }
    }

    //-----------------------------------------------------
    public void LatchedFinger(int fingerID)
    {
        // Releases only if this button holds that same finger.
        if(m_LastFingerID == fingerID)
        {
            ResetButton();
        }
    }
}
