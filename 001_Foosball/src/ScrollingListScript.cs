/*
 * Drives a horizontal carousel of GameObjects that are children of an "ItemsToScroll" child, whose
 * names start with an index and an underscore. Initialize fills the item arrays from those names,
 * localizes their text meshes and jumps to the main item without animation. The ChangeMainItem
 * overloads set where each item should end up, then Update eases position, scale and tint toward
 * those targets every frame. Arrow objects are placed beside the main item and moved onto an
 * inactive layer at the list ends. Select and UnSelect handle highlighting and registration with
 * the GUI state machine.
 */
using UnityEngine;
using System;
using System.Collections;
using JalbeVio;
using Gui;
using MelvoNia;
using Constants = MelvoNia.Constants;

public class ScrollingListScript : IxteFen 
{
	#region private
	/// <summary>
	/// Copy of m_ItemsToShow taken in Initialize, so ForceUnLockArrows can restore it after
	/// ForceLockArrows forces it to 1.
	/// </summary>
	int m_SavedItemToShow       = 3;

	/// <summary>
	/// Unless a subclass sets m_DontInitOnStart, the list initializes here. Otherwise it
	/// initializes later through PreInitialize or any ChangeMainItem call.
	/// </summary>
	protected override void Start()
	{
        base.Start();
        if(!m_DontInitOnStart)
            Initialize();
	}

	protected override void Update()
	{
        // While locked, the scroll animation is frozen and the arrows are hidden again every
        // frame.
        if (!m_Lock)
        {
            // Arrow layers are refreshed only while the GUI state that was current at
            // initialization is still the active one.
            if (m_ThisState == m_GuiFSM.GetCurrentState())
                UpdateArrowsLayers();

            if (m_IsAnimated)
            {
                // Scales the per-frame lerp factor to frame time. At 60 fps deltaTime is about
                // 0.0167, so the factor is 1 × m_ScrollSpeed = 0.1 and each item covers 10% of its
                // remaining distance. At 30 fps the factor doubles to 0.2.
                float timeMultiplier = 60 * Time.deltaTime;
                // m_LerpValue holds the displacement the items still have to travel. Its squared
                // length, taken once at the start of the frame, decides whether any animation runs
                // and when everything snaps into place.
                float deltaLerpValue = m_LerpValue.sqrMagnitude;

                if (deltaLerpValue > float.Epsilon)
                {
                    Vector3 newPos = Vector3.zero;
                    Vector3 usedLerpValue = Vector3.zero;
                    for (int i = 0; i < m_Items.Length; i++)
                    {
                        // Each item eases toward the target position that ChangeMainItem stored in
                        // m_FinalPos. usedLerpValue is the old position minus the new one, which
                        // is the negative of this frame's movement.
                        newPos = Vector3.Lerp(m_Items[i].transform.localPosition, m_FinalPos[i], m_ScrollSpeed * timeMultiplier);
                        usedLerpValue = m_Items[i].transform.localPosition - newPos;

                        m_Items[i].transform.localPosition = newPos;
                        // Once the squared remaining distance is below 0.0001 (a length under
                        // 0.01), the item snaps exactly to its target so the easing ends.
                        if (deltaLerpValue < 0.0001f)
                            m_Items[i].transform.localPosition = m_FinalPos[i];

                        // Items shrink with their distance from the main item. With m_ItemsToShow
                        // = 3, distances 0, 1, 2 and 3 give multipliers 1, 0.667, 0.333 and 0, so
                        // anything three or more slots away is scaled to nothing.
                        float m_InvItems = 1.0f / (float)m_ItemsToShow;
                        int itemDist = Math.Abs(m_MainItemIndex - i);
                        float scaleMult = Mathf.Clamp01(1.0f - itemDist * m_InvItems);
                        m_Items[i].transform.localScale = Vector3.Lerp(m_Items[i].transform.localScale, m_ItemsScale[i] * scaleMult, m_ScrollSpeed * timeMultiplier);
                        if (deltaLerpValue < 0.0001f)
                            m_Items[i].transform.localScale = m_ItemsScale[i] * scaleMult;


                        Color newScale;
                        // Sprites ease to full white on the main item and to the grey tint on
                        // every other item.
                        Color finalScale = (i == m_MainItemIndex) ? Color.white : m_GreyScale;

                        if (m_Items[i].GetComponent<tk2dSprite>() != null)
                        {

                            newScale = Color.Lerp(m_Items[i].GetComponent<tk2dSprite>().color, finalScale, m_ScrollSpeed * timeMultiplier);
                            m_Items[i].GetComponent<tk2dSprite>().color = newScale;
                            if (deltaLerpValue < 0.0001f)
                                m_Items[i].GetComponent<tk2dSprite>().color = finalScale;

                            // An item whose horizontal extent crosses the left or right bound
                            // object gets alpha 0. Otherwise its current alpha is kept.
                            bool outcameraSight = false;
                            if (m_LeftBound != null)
                                if (m_Items[i].transform.localPosition.x - m_Items[i].renderer.bounds.extents.x < m_LeftBound.transform.localPosition.x)
                                    outcameraSight = true;
                            if (m_RightBound != null)
                                if (m_Items[i].transform.localPosition.x + m_Items[i].renderer.bounds.extents.x > m_RightBound.transform.localPosition.x)
                                    outcameraSight = true;

                            Color c = m_Items[i].GetComponent<tk2dSprite>().color;
                            if (outcameraSight)
                                m_Items[i].GetComponent<tk2dSprite>().color = new Color(c.r, c.g, c.b, 0.0f);
                            else
                                m_Items[i].GetComponent<tk2dSprite>().color = new Color(c.r, c.g, c.b, c.a);
                        }
                        // Text meshes use the green highlight on the main item, but only while
                        // this list is the FSM's current button, compared by name. Otherwise the
                        // main item's text eases to white.
                        finalScale = (i == m_MainItemIndex) ? m_GreenSelected : m_GreyScale;

                        if (m_Items[i].GetComponent<tk2dTextMesh>() != null)
                        {
                            if (finalScale == m_GreenSelected && m_GuiFSM.CurrentButton != null && name != m_GuiFSM.CurrentButton.name)
                                finalScale = Color.white;

                            newScale = Color.Lerp(m_Items[i].GetComponent<tk2dTextMesh>().color, finalScale, m_ScrollSpeed * timeMultiplier);
                            m_Items[i].GetComponent<tk2dTextMesh>().color = newScale;
                            if (deltaLerpValue < 0.0001f)
                                m_Items[i].GetComponent<tk2dTextMesh>().color = finalScale;

                            bool outcameraSight = false;
                            if (m_LeftBound != null)
                                if (m_Items[i].transform.localPosition.x - m_Items[i].renderer.bounds.extents.x < m_LeftBound.transform.localPosition.x)
                                    outcameraSight = true;
                            if (m_RightBound != null)
                                if (m_Items[i].transform.localPosition.x + m_Items[i].renderer.bounds.extents.x > m_RightBound.transform.localPosition.x)
                                    outcameraSight = true;

                            Color c = m_Items[i].GetComponent<tk2dTextMesh>().color;
                            if(outcameraSight)
                                m_Items[i].GetComponent<tk2dTextMesh>().color = new Color(c.r, c.g, c.b, 0.0f);
                            else
                                 m_Items[i].GetComponent<tk2dTextMesh>().color = new Color(c.r, c.g, c.b, c.a);
                                 
                            // The colour changes on the text mesh are applied by this Commit call.
                            m_Items[i].GetComponent<tk2dTextMesh>().Commit();

                        }
                    }
                    // usedLerpValue comes from the last item in the loop. Adding it moves
                    // m_LerpValue toward zero. For example, -4 on x plus a frame's +0.4 leaves
                    // -3.6.
                    m_LerpValue += usedLerpValue;
                    if (deltaLerpValue < 0.0001f)
                        m_LerpValue = Vector3.zero;
                }
            }
        }
        else
        {
            // While locked, both arrows are kept on the GUIInactive layer.
            this.HideArrows();
        }
        
	}
    #endregion

    #region public
    /// <summary>
    /// Controls how fast scale falls off with distance from the main item (see Update), and the
    /// same falloff is used for instant changes.
    /// </summary>
    public int m_ItemsToShow = 3;
    public bool m_IsAnimated = true;
    public float m_ScrollSpeed = 0.1f;

    /// <summary>
    /// Must equal the number of children under ItemsToScroll. InitItems sizes its arrays with it,
    /// and each child's numeric name prefix indexes into those arrays.
    /// </summary>
    public int m_ItemsCount;
    public GameObject m_LeftArrow;
    public GameObject m_RightArrow;
    /// <summary>
    /// Extra horizontal gap between the main item's edge and each arrow when arrows are
    /// repositioned.
    /// </summary>
    public float m_ArrowsOffset;
    public GameObject m_LeftBound;
    public GameObject m_RightBound;
    public bool m_Lock;
    /// <summary>
    /// When true, ChangeMainItem leaves the arrows where they are instead of placing them beside
    /// the main item.
    /// </summary>
    public bool m_FixedArrows;

    /// <summary>
    /// Set by LoadMainItemAs and ChangeMainItem. Select, UnSelect, ReorganizeLockedItems and the
    /// arrow placement read it.
    /// </summary>
    private GameObject m_MainItem;
    private GameObject[] m_Items;
    /// <summary>
    /// Each item's scale at initialization, used as the full-size reference that distance
    /// multipliers are applied to.
    /// </summary>
    private Vector3[] m_ItemsScale;
    /// <summary>
    /// Target local positions for the animated scroll. InitItems seeds them with world positions,
    /// and an animated ChangeMainItem overwrites them.
    /// </summary>
    private Vector3[] m_FinalPos;
    private int m_MainItemIndex;
    private bool m_IsInit;

    private Color m_GreyScale = new Color(0.35f, 0.35f, 0.35f, 1);
    private Color m_GreenSelected = new Color(0.498f, 0.875f, 0.094f, 1f);

    private Vector3 m_LerpValue = Vector3.zero;

    /// <summary>
    /// The GUI state that was current when the list initialized. Update compares against it to
    /// decide whether to refresh arrow layers.
    /// </summary>
    private GuiState m_ThisState;
    private GuiFSM m_GuiFSM;
    protected bool m_DontInitOnStart;

    public GameObject MainItem
    {
        get
        {
            // Returns null before InitItems has run. Afterwards it returns the item at the current
            // index.
            return (null == m_Items) ? null : m_Items[m_MainItemIndex];
        }
    }
    public GameObject[] Items
    {
        get
        {
            return m_Items;
        }
    
    }

    private LockTableManager m_LockTableManager;

    protected virtual void Initialize()
    {
        // The m_IsInit guard makes repeated calls no-ops. It is set first so that the nested
        // Initialize call reached through LoadMainItemAs and ChangeMainItem returns at once.
        if (!m_IsInit)
        {
            m_IsInit = true;

            m_GuiFSM = GuiManager.Instance.GetGuiFSM;
            Singleton<LockTableManager>.GetInstance(ref m_LockTableManager);

            if (m_ItemsCount == 0)
            {
                Logger.Log("Warning", "Initiating ScrollList without any element!");
            }
            // Items must be collected before the main item can be loaded, which indexes m_Items.
            InitItems();
            InitCam();

            // m_MainItemIndex is still 0 here, so the list starts on item 0 and is placed there
            // without animation.
            if (m_ItemsCount > 0)
                LoadMainItemAs(m_Items[m_MainItemIndex]);

            HideArrows();
            m_ThisState = m_GuiFSM.GetCurrentState();
            m_SavedItemToShow    = m_ItemsToShow;
        }
    }

    /// <summary>
    /// Gives both arrow MenuButtons the 2D camera from CameraManager. Both arrow references must be
    /// assigned, or this throws.
    /// </summary>
    private void InitCam()
    {
        CameraManager camMgr = null;
        Singleton<CameraManager>.GetInstance(ref camMgr);
        Camera cam = camMgr.Camera2D;
        MenuButton button = m_LeftArrow.GetComponent<MenuButton>();
        if (button != null)
        {
            button.viewCamera = cam;
        }
        button = m_RightArrow.GetComponent<MenuButton>();
        if (button != null)
        {
            button.viewCamera = cam;
        }
    }

    protected virtual void InitItems()
    {
        m_Items = new GameObject[m_ItemsCount];
        m_ItemsScale = new Vector3[m_ItemsCount];
        m_FinalPos = new Vector3[m_ItemsCount];

        //Get Items to scroll and Label
        foreach (Transform item in transform)
        {
            // Only the child named exactly "ItemsToScroll" is scanned. Its children are the
            // scrollable items.
            if (item.gameObject != null && item.name == "ItemsToScroll")
            {
                foreach (Transform subItem in item)
                {
                    if (subItem.gameObject != null)
                    {
                        string[] t = subItem.name.Split('_');
                        // The part before the first underscore must be an integer smaller than
                        // m_ItemsCount. For example, "2_Field_X" goes into slot 2. A non-numeric
                        // prefix throws a FormatException, and a prefix of m_ItemsCount or more
                        // goes past the arrays.
                        int x = int.Parse(t[0]);

                        m_Items[x] = subItem.gameObject;
                        m_ItemsScale[x] = subItem.localScale;
                        m_FinalPos[x] = m_Items[x].transform.position;

                        tk2dTextMesh[] tmArr = m_Items[x].GetComponentsInChildren<tk2dTextMesh>();
                        if (tmArr != null)
                        {
                            foreach (tk2dTextMesh tm in tmArr)
                            {
                                // The text shown is taken from the last underscore-separated part
                                // of the text mesh object's name and used as a localization key.
                                string[] nameParts = tm.gameObject.name.Split('_');
                                string itemName = nameParts[nameParts.Length - 1];
                                // A mesh whose text is "8" and whose z rotation is not 90 degrees
                                // keeps "8" literally instead of being localized.
                                if (tm.text == "8" && tm.transform.localRotation.eulerAngles.z != 90.0f)
                                {
                                    itemName = "8";
                                }
                                else
                                {
                                    itemName = Localization.GetLocalizedText(itemName);
                                }

                                SetText(tm, itemName);

                                // If localization produced empty text, the raw name part is shown
                                // instead.
                                if(string.IsNullOrEmpty(tm.text))
                                {
                                    nameParts = tm.gameObject.name.Split('_');
                                    itemName = nameParts[nameParts.Length - 1];
                                    SetText(tm, itemName);
                                }
                            }
                        }
                        else
                        {
                            Logger.Log("Gui","textMesh is null");
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// The main item is shown only if it and both arrows pass IsValid. It is then placed without
    /// animation by matching its name.
    /// </summary>
    private void LoadMainItemAs(GameObject mainItem)
    {
        Initialize();
        m_MainItem = mainItem;

        if (m_MainItem.IsValid("m_MainItem") &&
            m_LeftArrow.IsValid("m_LeftArrow") &&
            m_RightArrow.IsValid("m_RightArrow"))
        {
            InstantChangeMainItem(mainItem.name);
        }
    }

    public void UpdateArrowsLayers()
    {
        if (!m_Lock)
        {
            // The left arrow is inactive on the first item and the right arrow on the last, so
            // neither can step past the ends.
            int ArrowLeftlayer = (m_MainItemIndex == 0) ? LayerMask.NameToLayer("GUIInactive") : LayerMask.NameToLayer("GUI");
            int ArrowRightLayer = (m_MainItemIndex == m_Items.Length - 1) ? LayerMask.NameToLayer("GUIInactive") : LayerMask.NameToLayer("GUI");
            // Layers are reset only when they differ, which avoids a recursive hierarchy walk
            // every frame.
            if (m_LeftArrow.layer != ArrowLeftlayer)
            {
                Scene.SetLayerRecursively(m_LeftArrow.transform, ArrowLeftlayer);
            }
            if (m_RightArrow.layer != ArrowRightLayer)
            {
                Scene.SetLayerRecursively(m_RightArrow.transform, ArrowRightLayer);
            }
        }
    }

    public void HideArrows()
    {
        int ArrowLayer = LayerMask.NameToLayer("GUIInactive");
        if (m_LeftArrow.layer != ArrowLayer)
        {
            Scene.SetLayerRecursively(m_LeftArrow.transform, ArrowLayer);
        }
        if (m_RightArrow.layer != ArrowLayer)
        {
            Scene.SetLayerRecursively(m_RightArrow.transform, ArrowLayer);
        }
    }

    /// <summary>
    /// Locks the list and sets m_ItemsToShow to 1, so every non-main item now gets a scale
    /// multiplier of 0 and only the main item stays visible.
    /// </summary>
    public void ForceLockArrows()
    {
        m_Lock          = true;
        m_ItemsToShow   = 1;
        
        int invisibleLayer = LayerMask.NameToLayer("GUIInactive");
        
        Scene.SetLayerRecursively(m_LeftArrow.transform, invisibleLayer);
        Scene.SetLayerRecursively(m_RightArrow.transform, invisibleLayer);
    }

    /// <summary>
    /// Restores the m_ItemsToShow value saved at initialization. The arrows reappear on the next
    /// UpdateArrowsLayers call.
    /// </summary>
    public void ForceUnLockArrows()
    {
        m_Lock          = false;
        m_ItemsToShow   = m_SavedItemToShow;
    }

    private void SetText(tk2dTextMesh mesh, string text)
    {
        if (mesh != null)
        {
            mesh.text = text;
            // maxChars is set to the text's exact length so the mesh can hold the whole string,
            // and Commit applies it.
            mesh.maxChars = text.Length;
            mesh.Commit();
        }
    }

    private void ChangeMainItem(int index)
    {
        Initialize();
        // An out-of-range index only logs a message. The current index and items are left
        // unchanged.
        if (index >= 0 && index < m_Items.Length)
        {
            m_MainItemIndex = index;
            m_MainItem = m_Items[m_MainItemIndex];
            // Shifting every item by minus the main item's local position puts the main item at
            // the origin. For example, items at x = 0, 4 and 8 with the main item at 4 end up at
            // -4, 0 and 4.
            Vector3 usedLerpValue = -m_MainItem.transform.localPosition;
                
            float m_InvItems = 1.0f / (float)m_ItemsToShow;
            for (int i = 0; i < m_Items.Length; i++)
            {
                int itemDist = Math.Abs(m_MainItemIndex - i);

                float scaleMult = Mathf.Clamp01(1.0f - itemDist * m_InvItems);
                // In animated mode only the targets and the remaining distance are stored, and
                // Update does the movement. Otherwise positions, scales and colours are written
                // immediately.
                if (m_IsAnimated)
                {
                    m_LerpValue = usedLerpValue;
                    m_FinalPos[i] = m_Items[i].transform.localPosition + usedLerpValue;
                }
                else
                {
                    m_Items[i].transform.localPosition += usedLerpValue;
                    m_Items[i].transform.localScale = m_ItemsScale[i] * scaleMult;

                    if (i != m_MainItemIndex)
                    {
                        if (m_Items[i].GetComponent<tk2dSprite>() != null)
                        {
                            m_Items[i].GetComponent<tk2dSprite>().color = m_GreyScale;
                        }
                        if (m_Items[i].GetComponent<tk2dTextMesh>() != null)
                        {
                            m_Items[i].GetComponent<tk2dTextMesh>().color = m_GreyScale;
                            m_Items[i].GetComponent<tk2dTextMesh>().Commit();
                        }
                    }
                    else
                    {
                        if (m_Items[i].GetComponent<tk2dSprite>() != null)
                        {
                            m_Items[i].GetComponent<tk2dSprite>().color = Color.white;
                        }
                        if (m_Items[i].GetComponent<tk2dTextMesh>() != null)
                        {
                            Color finalColor = Color.white;
                            // Matches Update's rule: the main text is green only when this list is
                            // the FSM's current button.
                            if (m_GuiFSM.CurrentButton != null)
                            {
                                if (name == m_GuiFSM.CurrentButton.name)
                                    finalColor = m_GreenSelected;
                            }
                            m_Items[i].GetComponent<tk2dTextMesh>().color = finalColor;
                            m_Items[i].GetComponent<tk2dTextMesh>().Commit();
                        }
                    }
                }
            }
        }
        else
        {
            Logger.Log("Gui", "Invalid Index: " + index + " isn't between 0 and " + (m_Items.Length));
        }

        if (!m_FixedArrows)
        {
            // The main item's base scale is applied for a moment so its renderer bounds reflect
            // full size. Each arrow is then placed at plus or minus (main half-width + arrow
            // half-width + offset). The animated scale is restored afterwards.
            Vector3 auxScale = m_MainItem.transform.localScale;
            m_MainItem.transform.localScale = m_ItemsScale[m_MainItemIndex];
            m_LeftArrow.transform.localPosition = -1.0f * new Vector3(m_MainItem.renderer.bounds.extents.x + m_LeftArrow.renderer.bounds.extents.x + m_ArrowsOffset, 0, 0f);
            m_RightArrow.transform.localPosition = new Vector3(m_MainItem.renderer.bounds.extents.x + m_RightArrow.renderer.bounds.extents.x + m_ArrowsOffset, 0, 0);
            m_MainItem.transform.localScale = auxScale;
        }

        UpdateArrowsLayers();
    }

    public void Reset()
    {
        // Clearing the remaining displacement stops any scroll in progress before jumping to item
        // 0.
        m_LerpValue = Vector3.zero;
        InstantChangeMainItem(0);
    }

    public void InstantChangeMainItem(string itemName)
    {
        // Turns animation off for the duration of the call so ChangeMainItem writes final
        // positions directly, then restores the previous setting.
        bool usedIsAnimated = m_IsAnimated;
        m_IsAnimated = false;
        ChangeMainItem(itemName);
        m_IsAnimated = usedIsAnimated;
    }
    public void ChangeMainItem(string itemName)
    {
        Initialize();
        for (int i = 0; i < m_ItemsCount; i++)
        {
            // Looks for an item named exactly "index_itemName". If nothing matches, nothing
            // changes.
            if (m_Items[i].name == (i + "_" + itemName))
            {
                ChangeMainItem(i);
                break;
            }
        }
    }
    
    public void InstantChangeMainItem(int index)
    {
        bool usedIsAnimated = m_IsAnimated;
        m_IsAnimated = false;
        ChangeMainItem(index);
        m_IsAnimated = usedIsAnimated;
    }

    /// <summary>
    /// Starts the arrow button's coScaleAndSend coroutine through CoroutineManager, passing the
    /// arrow's current scale and the factors 1.0 and 1.1.
    /// </summary>
    public void RightArrowFunction()
    {
        if (m_RightArrow.IsValid("m_RightArrow"))
        {
            MenuButton button = m_RightArrow.GetComponent<MenuButton>();
            if (button != null)
                CoroutineManager.Instance.StartCoroutine(button.coScaleAndSend(m_RightArrow.transform.localScale, 1.0f, 1.1f));
        }
    }
    public void ChangeToNextItem()
    {
        if (!m_Lock)
        {
            // At the last item, index + 1 is out of range, so ChangeMainItem only logs. Select
            // still runs.
            ChangeMainItem(m_MainItemIndex + 1);
            Select();
        }
    }

    /// <summary>
    /// Moves to the nearest following item whose field is not locked in LockTableManager. The field
    /// comes from the third underscore-separated name part, which must be an ETeam name. If every
    /// later field is locked, the current item is selected again. Unlike ChangeToNextItem, this
    /// does not check m_Lock.
    /// </summary>
    public void ChangeToNextItemAsFieldUnlock()
    {
        MelvoNia.Constants.Game.ETeam team = Constants.Game.ETeam.Stripped;
        int selectedItemIdx = m_MainItemIndex;
        bool isLocked = false;
        for(int i = m_MainItemIndex + 1; i < m_Items.Length; ++i)
        {
            // Item names need at least three underscore-separated parts here. A shorter name
            // throws IndexOutOfRangeException.
            string serializedField = m_Items[i].name.Split('_')[2];
            if(System.Enum.IsDefined(typeof(Constants.Game.ETeam),serializedField))
            {
                team = (Constants.Game.ETeam)System.Enum.Parse(typeof(Constants.Game.ETeam),serializedField);
                bool isFake;
                isLocked = m_LockTableManager.IsFieldLocked(team,out isFake);
                if(!isLocked)
                {
                    selectedItemIdx = i;
                    break;
                }
            }
            else
            {
                Logger.Log("Error","main item can't set field, default value used - Wrong Function Used");
            }
        }

        ChangeMainItem(selectedItemIdx);
        Select();
    }

    public void LeftArrowFunction()
    {
        if (m_LeftArrow.IsValid("m_LeftArrow"))
        {
            MenuButton button = m_LeftArrow.GetComponent<MenuButton>();
            if (button != null)
                CoroutineManager.Instance.StartCoroutine(button.coScaleAndSend(m_LeftArrow.transform.localScale, 1.0f, 1.1f));
        }
   }
    public void ChangeToPreviousItem()
    {
        if (!m_Lock)
        {
            ChangeMainItem(m_MainItemIndex - 1);
            Select();
        }
    }

    /// <summary>
    /// Mirror of ChangeToNextItemAsFieldUnlock that scans backward toward index 0.
    /// </summary>
    public void ChangeToPreviousItemAsFieldUnlock()
    {
        MelvoNia.Constants.Game.ETeam team = Constants.Game.ETeam.Stripped;
        int selectedItemIdx = m_MainItemIndex;
        bool isLocked = false;
        for (int i = m_MainItemIndex - 1; i >= 0; --i)
        {
            string serializedField = m_Items[i].name.Split('_')[2];
            if (System.Enum.IsDefined(typeof(Constants.Game.ETeam), serializedField))
            {
                team = (Constants.Game.ETeam)System.Enum.Parse(typeof(Constants.Game.ETeam), serializedField);
                bool isFake;
                isLocked = m_LockTableManager.IsFieldLocked(team, out isFake);
                if (!isLocked)
                {
                    selectedItemIdx = i;
                    break;
                }
            }
            else
            {
                Logger.Log("Error", "main item can't set field, default value used - Wrong Function Used");
            }
        }

        ChangeMainItem(selectedItemIdx);
        Select();
    }

    /// <summary>
    /// Switches both arrows to their button-down sprites. It tints the main item's text green, or
    /// grey if a visible LockSprite child marks it locked. If the current GUI state lists this
    /// object as navigable, it then makes this object that state's selected item.
    /// </summary>
    public void Select()
    {
        if (m_RightArrow != null)
        {
            tk2dSprite sprite1 = m_RightArrow.GetComponent<tk2dSprite>();
            if (sprite1 != null)
            {
                MenuButton button = m_RightArrow.GetComponent<MenuButton>();
                if (button != null)
                {
                    sprite1.spriteId = sprite1.GetSpriteIdByName(button.buttonDownSprite);
                }
            }
        }

        if (m_LeftArrow != null)
        {
            tk2dSprite sprite2 = m_LeftArrow.GetComponent<tk2dSprite>();
            if (sprite2 != null)
            {
                MenuButton button = m_LeftArrow.GetComponent<MenuButton>();
                if (button != null)
                {
                    sprite2.spriteId = sprite2.GetSpriteIdByName(button.buttonDownSprite);
                }
            }
        }

        if(m_MainItem != null)
        {
            tk2dTextMesh textMesh = m_MainItem.GetComponent<tk2dTextMesh>();
            if (textMesh != null)
            {
                Color finalColor = m_GreenSelected;
                Transform lockSprite = textMesh.transform.FindChild("LockSprite");
                if(lockSprite && lockSprite.renderer.enabled)
                {
                    finalColor = Color.grey;
                }

                textMesh.color = finalColor;
                textMesh.Commit();
            }

            if (this.gameObject != m_GuiFSM.CurrentButton)
            {
                GuiState state = m_GuiFSM.GetCurrentState();

                if (state != null)
                {
                    if (state.GetNavigableItems().Contains(this.gameObject.transform))
                    {
                        state.SetCurrentNavigableItemSelectedAs(this.gameObject);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reverses Select's visuals: up sprites and white text, or grey for a locked item. It leaves
    /// the GUI state's selection alone.
    /// </summary>
    public void UnSelect()
    {
        if (m_RightArrow != null)
        {
            tk2dSprite sprite1 = m_RightArrow.GetComponent<tk2dSprite>();
            if (sprite1 != null)
            {
                MenuButton button = m_RightArrow.GetComponent<MenuButton>();
                if (button != null)
                {
                    sprite1.spriteId = sprite1.GetSpriteIdByName(button.buttonUpSprite);
                }
            }
        }

        if (m_LeftArrow != null)
        {
            tk2dSprite sprite2 = m_LeftArrow.GetComponent<tk2dSprite>();
            if (sprite2 != null)
            {
                MenuButton button = m_LeftArrow.GetComponent<MenuButton>();
                if (button != null)
                {
                    sprite2.spriteId = sprite2.GetSpriteIdByName(button.buttonUpSprite);
                }
            }
        }

        if (m_MainItem != null)
        {
            tk2dTextMesh textMesh = m_MainItem.GetComponent<tk2dTextMesh>();
            if (textMesh != null)
            {
                Color finalColor = Color.white;
                Transform lockSprite = textMesh.transform.FindChild("LockSprite");
                if (lockSprite && lockSprite.renderer.enabled)
                {
                    finalColor = Color.grey;
                }

                textMesh.color = finalColor;
                textMesh.Commit();
            }
        }
    }

    /// <summary>
    /// Re-localizes every item's text meshes, using the same last-name-part keys as InitItems but
    /// with no fallback for empty results. It returns only the meshes found under the last item
    /// visited, or null if there is no ItemsToScroll child.
    /// </summary>
    public tk2dTextMesh[] RefreshItemsTexts()
    {
        tk2dTextMesh[] tmArr = null;
        foreach (Transform item in transform)
        {
            if (item.gameObject != null && item.name == "ItemsToScroll")
            {
                foreach (Transform subItem in item)
                {
                    if (subItem.gameObject != null)
                    {
                        tmArr = subItem.GetComponentsInChildren<tk2dTextMesh>();
                        if (tmArr != null)
                        {
                            foreach (tk2dTextMesh tm in tmArr)
                            {
                                string[] nameParts = tm.gameObject.name.Split('_');
                                string itemName = nameParts[nameParts.Length - 1];
                                itemName = Localization.GetLocalizedText(itemName);
                                SetText(tm, itemName);
                            }
                        }
                        else
                        {
                            Logger.Log("Gui", "textMesh is null");
                        }
                    }
                }
            }
        }

        return tmArr;
    }

    public virtual void PreInitialize()
    {
        Initialize();
    }

    /// <summary>
    /// Rebuilds m_Items with unlocked items first, then locked ones, judged by whether each item's
    /// LockSprite renderer is enabled. Each item's index prefix is rewritten to match. For example,
    /// 0_A (locked), 1_B and 2_C (locked) become 1_A, 0_B and 2_C. Items without a LockSprite child
    /// are left out of both passes.
    /// </summary>
    public void ReorganizeLockedItems()
    {
        int itemIndex = 0;
        bool showHiddenItem = false;
        char[] itemNameSeparator = { '_' };
        // Pass 0 takes items with a hidden LockSprite and pass 1 those with a visible one, so the
        // order comes from the two passes.
        for (int i = 0; i < 2; ++i)
        {
            foreach (Transform item in transform)
            {
                if (item.gameObject != null && item.name == "ItemsToScroll")
                {
                    foreach (Transform subItem in item)
                    {
                        if (subItem.gameObject != null)
                        {
                            Transform labelSprite = subItem.gameObject.transform.FindChild("LockSprite");
                            if (labelSprite != null && labelSprite.renderer.enabled == showHiddenItem)
                            {
                                string[] t = subItem.name.Split(itemNameSeparator);
                                if (t.Length > 1)
                                {
                                    subItem.name = itemIndex.ToString();
                                    for (int j = 1; j < t.Length; ++j)
                                    {
                                        subItem.name += "_" + t[j];
                                    }
                                }
                                m_Items[itemIndex] = subItem.gameObject;
                                ++itemIndex;
                            }
                        }
                    }
                }
            }

            showHiddenItem = true;
        }

        // The main item was renamed above, so its new prefix gives its new index, and it is
        // selected again there.
        string[] splitItemName = m_MainItem.name.Split(itemNameSeparator);
        ChangeMainItem(int.Parse(splitItemName[0]));
    }

    /// <summary>
    /// Scales this object from startScale to endScale over 0.05 s and back over another 0.05 s. It
    /// uses realtimeSinceStartup, so Time.timeScale has no effect on it. With 1.0 to 1.1, the scale
    /// reaches about 1.05 times defaultScale after 0.025 s.
    /// </summary>
    public IEnumerator coScaleUpDown(Vector3 defaultScale, float startScale, float endScale)
    {
        float scaleTime             = 0.05f;
        float t0                    = Time.realtimeSinceStartup;
        Vector3 scale               = defaultScale;
        float s                     = 0.0f;
        
        while (s < scaleTime)
        {
            float t = Mathf.Clamp01(s / scaleTime);
            
            float scl = Mathf.Lerp(startScale, endScale, t);
            scale = defaultScale * scl;
            transform.localScale = scale;

            yield return null;

            s = Time.realtimeSinceStartup - t0;
        }

        // The loop can end before t reaches 1, so the end scale is set exactly before the return
        // phase starts.
        transform.localScale = defaultScale * endScale;
        s                   = 0.0f;
        t0                  = Time.realtimeSinceStartup;

        while (s < scaleTime)
        {
            float t = Mathf.Clamp01(s / scaleTime);

            float scl   = Mathf.Lerp(endScale, startScale, t);
            scale       = defaultScale * scl;
            transform.localScale = scale;

            yield return null;

            s = Time.realtimeSinceStartup - t0;
        }

        transform.localScale = defaultScale * startScale;
    }

    #endregion
}
