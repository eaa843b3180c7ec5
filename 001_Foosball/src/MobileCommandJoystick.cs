/*
 * Turns one touch into a 2D axis in [-1, 1] plus a tap count, in one of two modes. In touch-pad
 * mode the GUITexture's rectangle is the touch zone, and the axis is the drag distance from where
 * the finger first landed. Otherwise the texture is a knob that follows the finger within m_Offset
 * of its rest position, and the axis comes from where the touch falls in that square. Update
 * latches the first finger that lands in range while the joystick is free and tells
 * MobileControl.LatchedFinger so that other controllers drop it. ResetJoystick releases the finger
 * when it ends, vanishes or is taken elsewhere.
 */
using UnityEngine;
using JalbeVio;

public class MobileCommandJoystick : JalbeVio.IxteFen
{
    public struct SBoundary
    {
        public Vector2 min;
        public Vector2 max;
    }

    public bool m_IsTouchPad;

    public float m_Offset = 50f;                            // Boundary offset.
    public Rect m_TouchZone;                                // Same as delimitor.
    public bool m_Normalize;
    public Vector2 m_DeadZone = Vector2.zero;
    public int m_TapCount;
    /// <summary>
    /// Seconds left in which a new press counts as a further tap. Update counts it down and clears
    /// m_TapCount when it runs out.
    /// </summary>
    private float m_TapTimeWindow;                          // Accept a second tap
    private static float m_TapTimeDelta = 0.3f; 

    /// <summary>
    /// Read through Position; ResetJoystick sets it back to zero.
    /// </summary>
    public Vector2 m_Position = Vector2.zero;               // [-1, 1] in x,y

    private int m_LastFingerID = -1;                        // Finger last used for this joystick. Reset to -1 when finger is released.
    private Vector2 m_FingerPosDown = Vector2.zero;         // Used only when IsTouchPad is enabled to check how much position has been changed.

    private MobileControl m_TabletCommand;

    private GUITexture m_GuiTexture;
    private Rect m_GuiDefaultRect = new Rect();
    private SBoundary m_GuiBoundary = new SBoundary();
    private Vector2 m_GuiCenter = Vector2.zero;

    private bool m_IsValid = false;

    //-----------------------------------------------------
    protected override void Start()
    {
        base.Start();

        m_GuiTexture = GetComponent<GUITexture>();
        if(!m_GuiTexture.IsValid("CommandJoystick.GuiTexture"))
            return;

        m_GuiDefaultRect = m_GuiTexture.pixelInset;

        if(m_IsTouchPad)
        {
            // Touch-pad mode takes the texture's rectangle as its zone and replaces any value set
            // on m_TouchZone.
            m_TouchZone = m_GuiDefaultRect;
        }
        else
        {
            // Stick mode: the centre is the inset's x, y origin, and the boundary is a square of
            // half-size m_Offset around it. MobileControl sets m_Offset to half the texture width
            // while the object is still inactive, so Start sees that value.
            m_GuiCenter.x = m_GuiDefaultRect.x;
            m_GuiCenter.y = m_GuiDefaultRect.y;

            m_GuiBoundary.min.x = m_GuiDefaultRect.x - m_Offset;
            m_GuiBoundary.max.x = m_GuiDefaultRect.x + m_Offset;

            m_GuiBoundary.min.y = m_GuiDefaultRect.y - m_Offset;
            m_GuiBoundary.max.y = m_GuiDefaultRect.y + m_Offset;
        }

        m_IsValid = true;
    }

    //-----------------------------------------------------
    protected override void Update()
    {
        if(!m_IsValid)
            return;

        base.Update();

        //~ /* Used for tap accuracy check. */
        if(m_TapTimeWindow > 0)
            m_TapTimeWindow -= Time.deltaTime;
        else
            m_TapCount = 0;


        int touchCount = 0;
        touchCount = Input.touchCount;
        if(touchCount == 0)
        {
            ResetJoystick();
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
                if(!m_IsTouchPad)
                {
                    // Subtracting half the texture size lets a finger on the knob's middle be
                    // compared with the inset origin. For example, with a 100 x 100 texture a
                    // touch at (150, 80) is tested as (100, 30).
                    touchPos.x -= m_GuiTexture.pixelInset.width / 2;
                    touchPos.y -= m_GuiTexture.pixelInset.height / 2;
                }


                bool isInsideButton = false;

                if(m_IsTouchPad && m_TouchZone.Contains(touchPos))
                {
                    isInsideButton = true;
                }
                else if(touchPos.x <= m_GuiBoundary.max.x &&
                        touchPos.x >= m_GuiBoundary.min.x &&
                        touchPos.y <= m_GuiBoundary.max.y &&
                        touchPos.y >= m_GuiBoundary.min.y)
                {
                    isInsideButton = true;
                }

                if(isInsideButton)
                {
                    if(m_LastFingerID == -1)
                    {
                        if(m_IsTouchPad)
                        {
                            m_GuiTexture.color = new Color(m_GuiTexture.color.r, m_GuiTexture.color.g, m_GuiTexture.color.b, 0.15f );
                            // The landing point becomes the origin that UpdateGuiPosition measures
                            // the drag from.
                            m_FingerPosDown = touchPos;
                        }

                        m_LastFingerID = fingerId;

                        /* Handles the tap */
                        if(m_TapTimeWindow > 0)
                            m_TapCount++;
                        else
                        {
                            // A press after the window has closed starts the count at 1 and
                            // reopens the 0.3 s window. A press inside the window adds one without
                            // extending it. Presses at 0 s and 0.2 s give 2, and a third at 0.35 s
                            // starts again at 1.
                            m_TapCount = 1;
                            m_TapTimeWindow = m_TapTimeDelta;
                        }

                        // Anti-stealing ( will reset it if taken from another finger )
                        MobileControl.LatchedFinger(fingerId, m_TabletCommand);
                    }
                }

                // This would be set during one of the two if's above.
                // The purpose ot this construct is to deal with finger changed during the same frame.
                if(m_LastFingerID == fingerId)
                {
                    // The platform's own tapCount can only raise the count.
                    if(touch.tapCount > m_TapCount)
                        m_TapCount = touch.tapCount;

                    UpdateGuiPosition(touchPos);
                    isAnyFingerDown = true;

                    // An ending touch releases at once. isAnyFingerDown is already true, so the
                    // reset below is not repeated.
                    if( touch.phase == TouchPhase.Canceled ||
                        touch.phase == TouchPhase.Ended )
                    {
                        ResetJoystick();
                    }
                }
            }

            if(!isAnyFingerDown)
            {
                ResetJoystick();
            }
        }
    }

    //-----------------------------------------------------
    public void Disable()
    {
        // Deactivating the GameObject stops Update for this widget.
        gameObject.SetActive(false);
    }

    //-----------------------------------------------------
    public void LatchedFinger(int fingerID)
    {
        if(m_LastFingerID == fingerID)
        {
            ResetJoystick();
        }
    }

    //-----------------------------------------------------
    private void UpdateGuiPosition(Vector2 touchPos)
    {
        if(m_IsTouchPad)
        {
            // Touch-pad axis: the drag from the landing point divided by half the zone size, then
            // clamped. In a 200-wide zone, 50 px to the right gives 0.5, and 150 px gives 1.5,
            // which is clamped to 1.
            float nx = Mathf.Clamp((touchPos.x - m_FingerPosDown.x) / (m_TouchZone.width / 2f), -1f, 1f);
            float ny = Mathf.Clamp((touchPos.y - m_FingerPosDown.y) / (m_TouchZone.height / 2f), -1f, 1f);

            m_Position = new Vector2(nx, ny);
        }
        else
        {
            float tmpX = touchPos.x;
            float tmpY = touchPos.y;
            // Stick axis: the touch is first clamped into the square boundary, so the axis
            // saturates at its edges.
            if(tmpX > m_GuiBoundary.max.x) 
                tmpX = m_GuiBoundary.max.x;
            else if(tmpX < m_GuiBoundary.min.x) 
                tmpX = m_GuiBoundary.min.x;

            if(tmpY > m_GuiBoundary.max.y) 
                tmpY = m_GuiBoundary.max.y;
            else if(tmpY < m_GuiBoundary.min.y) 
                tmpY = m_GuiBoundary.min.y;

            // Rescale to [-1, 1]
            tmpX = JalbeVio.Matht.GetMu(m_GuiBoundary.min.x, m_GuiBoundary.max.x, tmpX) * 2f - 1f;
            tmpY = JalbeVio.Matht.GetMu(m_GuiBoundary.min.y, m_GuiBoundary.max.y, tmpY) * 2f - 1f;

            m_Position = new Vector2(tmpX, tmpY);

            Vector2 newGUIPos = touchPos;
            // The knob is kept inside a circle of radius m_Offset, while the axis uses the square.
            // With centre (100, 100) and offset 50, a touch at (200, 100) is 100 away, so the
            // ratio is 0.5 and the knob is drawn at (150, 100).
            Vector2 toCenter = newGUIPos - m_GuiCenter;
            if(toCenter.magnitude >= m_Offset)
            {
                float ratio = (m_Offset / toCenter.magnitude);
                newGUIPos = new Vector2( m_GuiCenter.x + (newGUIPos.x - m_GuiCenter.x) * ratio,
                                         m_GuiCenter.y + (newGUIPos.y - m_GuiCenter.y) * ratio);
            }

            m_GuiTexture.pixelInset = new Rect( newGUIPos.x,
                                                newGUIPos.y,
                                                m_GuiTexture.pixelInset.width,
                                                m_GuiTexture.pixelInset.height);
        }
    }

    //-----------------------------------------------------
    private void ResetJoystick()
    {
        m_LastFingerID = -1;
        m_FingerPosDown = Vector2.zero;
        // Snaps the knob back to its default rect and zeroes the axis. m_TapCount is left for the
        // tap window to clear.
        m_GuiTexture.pixelInset = m_GuiDefaultRect;
        m_Position = Vector2.zero;

        if(m_IsTouchPad)
        {
            // The touch pad goes back to alpha 0.5, not to whatever alpha it started with.
            m_GuiTexture.color = new Color(m_GuiTexture.color.r, m_GuiTexture.color.g, m_GuiTexture.color.b, 0.5f );
        }
    }

    //-----------------------------------------------------
    public Vector2 Position
    {
        get
        {
            return m_Position;
        }
    }

    //-----------------------------------------------------
    public int TapCount
    {
        get
        {
            return m_TapCount;
        }
    }

    //-----------------------------------------------------
    public bool IsFingerDown()
    {
        // True from the frame a finger latches until ResetJoystick clears the latch.
        return (m_LastFingerID != -1);
    }

    //-----------------------------------------------------
    public MobileControl TabletCommand
    {
        set
        {
            // The owning controller; its own widgets are skipped when MobileControl.LatchedFinger
            // asks widgets to drop a finger.
            m_TabletCommand = value;
        }
    }
}
