/*
 * Builds and tracks one on-screen gamepad per player index and exposes its joystick axis and
 * buttons. GetGamePad returns the controller already registered for that index, or else
 * instantiates the control prefab and parks it inactive under a shared ControlPad object. It then
 * sizes the widgets from screen fractions with AdjustGuiPosition and registers the pad with
 * RegisterGamePad. RegisterGamePad attaches MobileCommandJoystick and MobileCommandButton
 * components to the named children and records the pair in the static m_TabletCommands list.
 * ActiveControlPad later shows the pad for an index, and LatchedFinger uses the same list to make
 * other controllers' widgets let go of a finger.
 */
using System.Collections.Generic;
using UnityEngine;

using JalbeVio;
using JalbeVio.Asset;

/// <summary>
/// Mobile Generic controller.
/// </summary>
public class MobileControl : JalbeVio.IxteFen
{
    public struct SMobileControl
    {
        public int playerIdx;
        public MobileControl tabletCmd;
    }
    /// <summary>
    /// Static, so all controllers share it. Lookups scan it in order, and GetGamePad returns the
    /// first entry that matches.
    /// </summary>
    public static List<SMobileControl> m_TabletCommands = new List<SMobileControl>();

    //---------------------------------------------
    public static MobileControl GetGamePad(int playerIdx)
    {
        foreach(SMobileControl tabletCmd in m_TabletCommands)
        {
            if(tabletCmd.playerIdx == playerIdx)
                return tabletCmd.tabletCmd;
        }

        AssetManager assetMgr = Singleton<AssetManager>.Instance;
        // A new pad is built only when no entry matches playerIdx.
        GameObject mobileControlGO = assetMgr.InstantiatePrefab("Screen", "Mobile/MobileControlGui_GuiTexture");
        mobileControlGO.name = "TabletControl_"+ playerIdx;
        mobileControlGO.SetActive(false); // MUST BE HERE (since AwakeGameComponent is in OnEnable) => don't get NULL for m_TabletCommands

        // All pads share one ControlPad parent, which is created on first use if the scene has
        // none.
        GameObject parentGO = Finder.FindGameObject((Transform)null, "ControlPad");
        if(parentGO == null)
        {
            parentGO = new GameObject();
            parentGO.name = "ControlPad";
        }
        
        mobileControlGO.transform.parent = parentGO.transform;
        MobileControl cmdGo = mobileControlGO.GetOrAddComponent<MobileControl>();
        // Order matters: AdjustGuiPosition caches m_MoveJoystickGT, which RegisterGamePad reads to
        // set the joystick's m_Offset.
        cmdGo.AdjustGuiPosition();
        cmdGo.RegisterGamePad(playerIdx);

        // Returned still inactive. ActiveControlPad must be called to show the pad and let its
        // widgets update.
        return cmdGo;
    }

    /// <summary>
    /// Player/Controller is not known during instance creation.
    /// This call will register member using its playerIndex.
    /// (Not known during instanciation).
    /// </summary>
    public void RegisterGamePad(int playerIdx)
    {
        SMobileControl smc = new SMobileControl();
        smc.playerIdx = playerIdx;
        smc.tabletCmd = this;

        GameObject go = null;
        go =  Finder.FindGameObject(gameObject, "MoveJoystick");
        if(go.IsValid("TabletControlGui.MoveJoystick"))
        {
            m_MoveJoystick = go.GetOrAddComponent<MobileCommandJoystick>();
            // Half the joystick texture width, so the knob travels at most its own half-width from
            // its rest position and the stick's square boundary is that wide.
            m_MoveJoystick.m_Offset = m_MoveJoystickGT.pixelInset.width / 2;
            m_MoveJoystick.TabletCommand = this;
        }

        go =  Finder.FindGameObject(gameObject, "Button_Start");
        if(go.IsValid("TabletControlGui.Button_Start"))
        {
            m_ButtonStart = go.GetOrAddComponent<MobileCommandButton>();
            m_ButtonStart.TabletCommand = this;
        }


        go =  Finder.FindGameObject(gameObject, "Button_A");
        if(go.IsValid("TabletControlGui.Button_A"))
        {
            m_ButtonA = go.GetOrAddComponent<MobileCommandButton>();
            m_ButtonA.TabletCommand = this;
        }

        go =  Finder.FindGameObject(gameObject, "Button_B");
        if(go.IsValid("TabletControlGui.Button_B"))
        {
            m_ButtonB = go.GetOrAddComponent<MobileCommandButton>();
            m_ButtonB.TabletCommand = this;
        }

        go =  Finder.FindGameObject(gameObject, "Button_X");
        if(go.IsValid("TabletControlGui.Button_X"))
        {
            m_ButtonX = go.GetOrAddComponent<MobileCommandButton>();
            m_ButtonX.TabletCommand = this;
        }

        go =  Finder.FindGameObject(gameObject, "Button_Y");
        if(go.IsValid("TabletControlGui.Button_Y"))
        {
            m_ButtonY = go.GetOrAddComponent<MobileCommandButton>();
            m_ButtonY.TabletCommand = this;
        }


        go =  Finder.FindGameObject(gameObject, "Button_LB");
        if(go.IsValid("TabletControlGui.Button_LB"))
        {
            m_ButtonLB = go.GetOrAddComponent<MobileCommandButton>();
            m_ButtonLB.TabletCommand = this;
        }

        go =  Finder.FindGameObject(gameObject, "Button_RB");
        if(go.IsValid("TabletControlGui.Button_RB"))
        {
            m_ButtonRB = go.GetOrAddComponent<MobileCommandButton>();
            m_ButtonRB.TabletCommand = this;
        }

        // Added last, after every widget is wired. Calling this twice on the same object adds a
        // second entry.
        m_TabletCommands.Add(smc);
    }

    //---------------------------------------------
    public static void ActiveControlPad(int playerIdx)
    {
        // Activates every pad registered under playerIdx; an index with no entry does nothing.
        foreach(SMobileControl tabletCmd in m_TabletCommands)
        {
            if(tabletCmd.playerIdx == playerIdx)
                tabletCmd.tabletCmd.gameObject.SetActive(true);
        }
    }

    /** GUI GameElements */
    private MobileCommandJoystick m_MoveJoystick;
    private MobileCommandButton m_ButtonStart;
    private MobileCommandButton m_ButtonA;
    private MobileCommandButton m_ButtonB;
    private MobileCommandButton m_ButtonX;
    private MobileCommandButton m_ButtonY;
    private MobileCommandButton m_ButtonLB;
    private MobileCommandButton m_ButtonRB;

    /// <summary>
    /// Filled by AdjustGuiPosition. Of these, only m_MoveJoystickGT is read afterwards, by
    /// RegisterGamePad.
    /// </summary>
    private GUITexture m_MoveJoystickGT;
    private GUITexture m_ButtonStartGT;
    private GUITexture m_ButtonAGT;
    private GUITexture m_ButtonBGT;
    private GUITexture m_ButtonXGT;
    private GUITexture m_ButtonYGT;
    private GUITexture m_ButtonLBGT;
    private GUITexture m_ButtonRBGT;

    /// <summary>
    /// Maps the joystick's 2D axis onto the ground plane: x stays x, y becomes z and the vertical
    /// part is 0. For example, (0.5, -1) gives (0.5, 0, -1).
    /// </summary>
    public Vector3 MoveAxis{get{return (new Vector3((m_MoveJoystick.Position.x), 0, (m_MoveJoystick.Position.y)));}}
    public MobileCommandButton ButtonStart{get{return m_ButtonStart;}}
    public MobileCommandButton ButtonA{get{return m_ButtonA;}}
    public MobileCommandButton ButtonB{get{return m_ButtonB;}}
    public MobileCommandButton ButtonX{get{return m_ButtonX;}}
    public MobileCommandButton ButtonY{get{return m_ButtonY;}}
    public MobileCommandButton ButtonLB{get{return m_ButtonLB;}}
    public MobileCommandButton ButtonRB{get{return m_ButtonRB;}}


    /* Anti-stealing mecanism */
    //---------------------------------------------
    public static void LatchedFinger(int fingerIdx, MobileControl latcher)
    {
        // For each registered controller other than latcher, each of its eight widgets releases
        // fingerIdx if it holds it. The widgets of latcher itself are left alone.
        foreach(SMobileControl tabletCmd in m_TabletCommands)
        {
            if(tabletCmd.tabletCmd != latcher)
            {
                tabletCmd.tabletCmd.m_MoveJoystick.LatchedFinger(fingerIdx);
                tabletCmd.tabletCmd.m_ButtonStart.LatchedFinger(fingerIdx);
                tabletCmd.tabletCmd.m_ButtonA.LatchedFinger(fingerIdx);
                tabletCmd.tabletCmd.m_ButtonB.LatchedFinger(fingerIdx);
                tabletCmd.tabletCmd.m_ButtonY.LatchedFinger(fingerIdx);
                tabletCmd.tabletCmd.m_ButtonX.LatchedFinger(fingerIdx);
                tabletCmd.tabletCmd.m_ButtonLB.LatchedFinger(fingerIdx);
                tabletCmd.tabletCmd.m_ButtonRB.LatchedFinger(fingerIdx);
            }
        }
    }

    //-----------------------------------------------------
    private void AdjustGuiPosition()
    {
        GameObject go;

        // The screen size is read once here, so the layout reflects the resolution at the moment
        // GetGamePad built the pad.
        float screenWidth = Screen.width;
        float screenHeight = Screen.height;

        Vector2 tmpMin = Vector2.zero;
        Vector2 tmpMax = Vector2.zero;
        Vector2 localSize = Vector2.zero;
        Vector2 localPos = Vector2.zero;
        float size = 0f;

        go = Finder.FindGameObject(gameObject, "MoveJoystick");
        if(go.IsValid("TabletControlGui.MoveJoystick"))
        {
            m_MoveJoystickGT = go.GetComponent<GUITexture>();
            if(m_MoveJoystickGT.IsValid("TabletControlGui.MoveJoystick.GUITexture"))
            {
                // Adjust coords
                tmpMin = new Vector2(0, screenHeight * 0.05f);
                // Each widget follows the same recipe. A region is given as screen fractions and
                // shrunk to a box centred on the region. A square side is then taken from the
                // smaller box dimension and stretched per widget.
                tmpMax = new Vector2(screenWidth * 0.35f, screenHeight* 0.33f);

                // Adjust size
                localSize = new Vector2((tmpMax.x - tmpMin.x) * 0.5f, (tmpMax.y - tmpMin.y) * 0.5f);
                localPos = new Vector2( ((tmpMin.x + tmpMax.x) * 0.5f) - (localSize.x * 0.5f),
                                            ((tmpMin.y + tmpMax.y) * 0.5f) - (localSize.y * 0.5f));

                size = (localSize.x < localSize.y) ?  localSize.x : localSize.y; // X-Y symetrical
                // Worked on a 1000 x 600 screen: the region is (0, 30) to (350, 198), and the 175
                // x 84 box is placed at (87.5, 72). The side is 84, giving an 84 x 84 stick. The
                // position is centred for the unsquared box, so the square sits left of the
                // region's centre.
                m_MoveJoystickGT.pixelInset = new Rect( localPos.x, localPos.y, size, size);
            }
        }

        go = Finder.FindGameObject(gameObject, "Button_Start");
        if(go.IsValid("TabletControlGui.Button_Start"))
        {
            m_ButtonStartGT = go.GetComponent<GUITexture>();
            if(m_ButtonStartGT.IsValid("TabletControlGui.Button_Start.GUITexture"))
            {
                // Adjust coords
                tmpMin = new Vector2(screenWidth * 0.91f, screenHeight * 0.65f);
                tmpMax = new Vector2(screenWidth * 0.99f, screenHeight* 0.75f);

                // Adjust size
                localSize = new Vector2((tmpMax.x - tmpMin.x) * 0.95f, (tmpMax.y - tmpMin.y) * 0.95f);
                localPos = new Vector2( ((tmpMin.x + tmpMax.x) * 0.5f) - (localSize.x * 0.5f),
                                            ((tmpMin.y + tmpMax.y) * 0.5f) - (localSize.y * 0.5f));

                size = (localSize.x < localSize.y) ?  localSize.x : localSize.y; // X-Y symetrical
                // Start is 1.5 sides wide and 0.75 sides high. On 1000 x 600 the box is 76 x 57,
                // so a side of 57 gives 85.5 x 42.75.
                m_ButtonStartGT.pixelInset = new Rect( localPos.x, localPos.y, size*1.5f, size*0.75f);
            }
        }


        go = Finder.FindGameObject(gameObject, "Button_A");
        if(go.IsValid("TabletControlGui.Button_A"))
        {
            m_ButtonAGT = go.GetComponent<GUITexture>();
            if(m_ButtonAGT.IsValid("TabletControlGui.Button_A.GUITexture"))
            {
                // Adjust coords
                tmpMin = new Vector2(screenWidth * 0.80f, screenHeight * 0.05f);
                tmpMax = new Vector2(screenWidth * 0.90f, screenHeight* 0.15f);

                // Adjust size
                localSize = new Vector2((tmpMax.x - tmpMin.x) * 0.90f, (tmpMax.y - tmpMin.y) * 0.90f);
                localPos = new Vector2( ((tmpMin.x + tmpMax.x) * 0.5f) - (localSize.x * 0.5f),
                                            ((tmpMin.y + tmpMax.y) * 0.5f) - (localSize.y * 0.5f));

                size = (localSize.x < localSize.y) ?  localSize.x : localSize.y; // X-Y symetrical
                // On 1000 x 600 the A region is 100 x 60, and the box is 90 x 54 at (805, 33). The
                // side is 54, so A becomes 54 x 43.2.
                m_ButtonAGT.pixelInset = new Rect( localPos.x, localPos.y, size, size*0.80f);
            }
        }


        go = Finder.FindGameObject(gameObject, "Button_B");
        if(go.IsValid("TabletControlGui.Button_B"))
        {
            m_ButtonBGT = go.GetComponent<GUITexture>();
            if(m_ButtonBGT.IsValid("TabletControlGui.Button_B.GUITexture"))
            {
                // Adjust coords
                tmpMin = new Vector2(screenWidth * 0.90f, screenHeight * 0.15f);
                // B, X and Y use the same 0.90 shrink and 1 to 0.8 shape as A; only their regions
                // differ.
                tmpMax = new Vector2(screenWidth * 1.00f, screenHeight* 0.25f);

                // Adjust size
                localSize = new Vector2((tmpMax.x - tmpMin.x) * 0.90f, (tmpMax.y - tmpMin.y) * 0.90f);
                localPos = new Vector2( ((tmpMin.x + tmpMax.x) * 0.5f) - (localSize.x * 0.5f),
                                        ((tmpMin.y + tmpMax.y) * 0.5f) - (localSize.y * 0.5f));

                size = (localSize.x < localSize.y) ?  localSize.x : localSize.y; // X-Y symetrical
                m_ButtonBGT.pixelInset = new Rect( localPos.x, localPos.y, size, size*0.80f);
            }
        }

        go = Finder.FindGameObject(gameObject, "Button_X");
        if(go.IsValid("TabletControlGui.Button_X"))
        {
            m_ButtonXGT = go.GetComponent<GUITexture>();
            if(m_ButtonXGT.IsValid("TabletControlGui.Button_X.GUITexture"))
            {
                // Adjust coords
                tmpMin = new Vector2(screenWidth * 0.70f, screenHeight * 0.15f);
                // X's region is twice as wide. On 1000 x 600 its box is 180 x 54, so the button
                // with side 54 starts at x 710, near the left of its region rather than at its
                // centre.
                tmpMax = new Vector2(screenWidth * 0.90f, screenHeight* 0.25f);

                // Adjust size
                localSize = new Vector2((tmpMax.x - tmpMin.x) * 0.90f, (tmpMax.y - tmpMin.y) * 0.90f);
                localPos = new Vector2( ((tmpMin.x + tmpMax.x) * 0.5f) - (localSize.x * 0.5f),
                                        ((tmpMin.y + tmpMax.y) * 0.5f) - (localSize.y * 0.5f));

                size = (localSize.x < localSize.y) ?  localSize.x : localSize.y; // X-Y symetrical
                m_ButtonXGT.pixelInset = new Rect( localPos.x, localPos.y, size, size*0.80f);
            }
        }


        go = Finder.FindGameObject(gameObject, "Button_Y");
        if(go.IsValid("TabletControlGui.Button_Y"))
        {
            m_ButtonYGT = go.GetComponent<GUITexture>();
            if(m_ButtonYGT.IsValid("TabletControlGui.Button_Y.GUITexture"))
            {
                // Adjust coords
                tmpMin = new Vector2(screenWidth * 0.80f, screenHeight * 0.25f);
                tmpMax = new Vector2(screenWidth * 0.90f, screenHeight* 0.35f);

                // Adjust size
                localSize = new Vector2((tmpMax.x - tmpMin.x) * 0.90f, (tmpMax.y - tmpMin.y) * 0.90f);
                localPos = new Vector2( ((tmpMin.x + tmpMax.x) * 0.5f) - (localSize.x * 0.5f),
                                        ((tmpMin.y + tmpMax.y) * 0.5f) - (localSize.y * 0.5f));

                size = (localSize.x < localSize.y) ?  localSize.x : localSize.y; // X-Y symetrical
                m_ButtonYGT.pixelInset = new Rect( localPos.x, localPos.y, size, size*0.80f);
            }
        }


        go = Finder.FindGameObject(gameObject, "Button_LB");
        if(go.IsValid("TabletControlGui.Button_LB"))
        {
            m_ButtonLBGT = go.GetComponent<GUITexture>();
            if(m_ButtonLBGT.IsValid("TabletControlGui.Button_LB.GUITexture"))
            {
                // Adjust coords
                tmpMin = new Vector2(screenWidth * 0.90f, screenHeight * 0.4f);
                tmpMax = new Vector2(screenWidth * 1.00f, screenHeight* 0.50f);

                // Adjust size
                localSize = new Vector2((tmpMax.x - tmpMin.x) * 0.95f, (tmpMax.y - tmpMin.y) * 0.95f);
                localPos = new Vector2( ((tmpMin.x + tmpMax.x) * 0.5f) - (localSize.x * 0.5f),
                                        ((tmpMin.y + tmpMax.y) * 0.5f) - (localSize.y * 0.5f));

                size = (localSize.x < localSize.y) ?  localSize.x : localSize.y; // X-Y symetrical
                // The shoulder buttons are twice as wide as they are tall. LB and RB sit in
                // stacked regions at 0.4 to 0.5 and 0.5 to 0.6 of the height.
                m_ButtonLBGT.pixelInset = new Rect( localPos.x, localPos.y, size*2f, size);
            }
        }

        go = Finder.FindGameObject(gameObject, "Button_RB");
        if(go.IsValid("TabletControlGui.Button_RB"))
        {
            m_ButtonRBGT = go.GetComponent<GUITexture>();
            if(m_ButtonRBGT.IsValid("TabletControlGui.Button_RB.GUITexture"))
            {
                // Adjust coords
                tmpMin = new Vector2(screenWidth * 0.90f, screenHeight * 0.5f);
                tmpMax = new Vector2(screenWidth * 1.00f, screenHeight* 0.6f);

                // Adjust size
                localSize = new Vector2((tmpMax.x - tmpMin.x) * 0.95f, (tmpMax.y - tmpMin.y) * 0.95f);
                localPos = new Vector2( ((tmpMin.x + tmpMax.x) * 0.5f) - (localSize.x * 0.5f),
                                        ((tmpMin.y + tmpMax.y) * 0.5f) - (localSize.y * 0.5f));

                size = (localSize.x < localSize.y) ?  localSize.x : localSize.y; // X-Y symetrical
                // On 1000 x 600 the RB box is 95 x 57 and the side is 57, so RB is 114 x 57 at
                // (902.5, 301.5).
                m_ButtonRBGT.pixelInset = new Rect( localPos.x, localPos.y, size*2f, size);
            }
        }
    }
}
