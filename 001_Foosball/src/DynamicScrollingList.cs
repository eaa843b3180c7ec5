using JalbeVio;

/// <summary>
/// Scrolling list is created dynamically.
/// A dummy object must still exist in the scene.
/// </summary>
public class DynamicScrollingList : ScrollingListScript
{
    bool m_IsReady = false;

    /// <summary>
    /// Item Initialization handled by something else.
    /// </summary>
    protected override void Start()
    {
        // This must be set before base.Start runs, so the base class skips its own item setup.
        m_DontInitOnStart = true;
        base.Start();
    }


    /// <summary>
    /// See Start
    /// </summary>
    protected override void Initialize()
    {
        // Until SetReady is called, Initialize, InitItems, Update and PreInitialize all do
        // nothing.
        if (m_IsReady)
        {
            base.Initialize();
        }
    }


    /// <summary>
    /// See Start
    /// </summary>
    protected override void InitItems()
    {
        if (m_IsReady)
        {
            base.InitItems();
        }
    }


    /// <summary>
    /// See Start
    /// </summary>
    protected override void Update()
    {
        if (m_IsReady)
        {
            base.Update();
        }
    }


    public void SetReady()
    {
        // This only flips the flag; no initialization runs here.
        m_IsReady = true;
    }


    public override void PreInitialize()
    {
        if (m_IsReady)
        {
            base.PreInitialize();
        }
    }

}
