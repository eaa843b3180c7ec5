/*
 * Keeps this marker object floating above one avatar chosen from a match data table.
 * ConfigureTracer sets which of four avatars to follow and which table to read; until then the
 * type is Count and Update does nothing. On each update the avatar's scene node is looked up under
 * "Team 0" for the left side or "Team 1" otherwise, by the avatar's name, and this object is
 * reparented there at a fixed height.
 */
using UnityEngine;
using JalbeVio;
using Foosball;
using Foosball.Avatar;
using Foosball.Ai;

/// <summary>
/// Set a specific tracer on the configured position. Tracers can be used to debug ball throw track
/// </summary>
public class Debug_BallCatchingTracers : IxteFen
{
    public enum ETracerType
    {
        BallHolder,
        AiBallHolder,
        LatestHolder,
        LatestToucher,
        Count
    };

    private DataTable m_DataTable;
    /// <summary>
    /// Count means no tracer. Update does no work while this, or the table, is unset.
    /// </summary>
    private ETracerType m_TracerType = ETracerType.Count;

    #region IxteFen_Methods

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Overrides MonoBehaviour::Update, added position update
    /// </summary>
    protected override void Update()
    {
        base.Update();

        // A tracer can be reconfigured at any time, because this test and the switch read the
        // fields fresh every frame.
        if (m_TracerType != ETracerType.Count && m_DataTable != null)
        {
            switch (m_TracerType)
            {
                case ETracerType.AiBallHolder: UpdateAiBallHolder();    break;
                case ETracerType.BallHolder: UpdateBallHolder();        break;
                case ETracerType.LatestHolder: UpdateLatestHolder();    break;
                case ETracerType.LatestToucher: UpdateLatestToucher(); break;
            }
        }

    }

    #endregion //IxteFen_Methods

    #region ConfigurationAndUpdating

    public void ConfigureTracer(ETracerType tracer, DataTable datatable)
    {
        m_TracerType = tracer;
        m_DataTable = datatable;
    }

    /// <summary>
    /// Follows the avatar that the AI ball holder controls, not the AI object itself.
    /// </summary>
    private void UpdateAiBallHolder()
    {
        AiAvatar aiAvatar = m_DataTable.AiBallHolder;
        if (aiAvatar == null)
        {
            return;
        }

        IAvatar avatar = aiAvatar.AvatarControlled;

        if (avatar == null)
        {
            return;
        }

        Transform transFromTeam = JalbeVio.Finder.FindTransform(null, "Team " + (avatar.Team.IsLeftSide ? 0 : 1));
        if (avatar == null)
        {
            return;
        }

        transFromTeam = JalbeVio.Finder.FindTransform(transFromTeam, avatar.Name);
        if (avatar == null)
        {
            return;
        }

        // Reparenting runs every frame the avatar is found, so the tracer jumps to a new avatar as
        // soon as the table changes.
        this.transform.parent = transFromTeam;
        this.transform.localPosition = new Vector3(0.0f, 2.0f, 0.0f);
    }

    private void UpdateBallHolder()
    {
        IAvatar avatar = m_DataTable.BallHolder;
        if (avatar == null)
        {
            return;
        }

        Transform transFromTeam = JalbeVio.Finder.FindTransform(null, "Team " + (avatar.Team.IsLeftSide ? 0 : 1));
        if (avatar == null)
        {
            return;
        }

        transFromTeam = JalbeVio.Finder.FindTransform(transFromTeam, avatar.Name);
        if (avatar == null)
        {
            return;
        }

        this.transform.parent = transFromTeam;
        // Each tracer type has its own height (2.0, 2.3, 2.6 and 2.9), so all four can sit over
        // the same avatar without overlapping.
        this.transform.localPosition = new Vector3(0.0f, 2.3f, 0.0f);
    }

    private void UpdateLatestHolder()
    {
        IAvatar avatar = m_DataTable.LatestBallHolder;
        if (avatar == null)
        {
            return;
        }

        Transform transFromTeam = JalbeVio.Finder.FindTransform(null, "Team " + (avatar.Team.IsLeftSide ? 0 : 1));
        if (avatar == null)
        {
            return;
        }

        transFromTeam = JalbeVio.Finder.FindTransform(transFromTeam, avatar.Name);
        if (avatar == null)
        {
            return;
        }

        this.transform.parent = transFromTeam;
        this.transform.localPosition = new Vector3(0.0f, 2.6f, 0.0f);
    }

    private void UpdateLatestToucher()
    {
        IAvatar avatar = m_DataTable.LatestBallToucher;
        if (avatar == null)
        {
            return;
        }

        Transform transFromTeam = JalbeVio.Finder.FindTransform(null, "Team " + (avatar.Team.IsLeftSide ? 0 : 1));
        if (avatar == null)
        {
            return;
        }

        transFromTeam = JalbeVio.Finder.FindTransform(transFromTeam, avatar.Name);
        if (avatar == null)
        {
            return;
        }

        this.transform.parent = transFromTeam;
        this.transform.localPosition = new Vector3(0.0f, 2.9f, 0.0f);
    }

    #endregion //ConfigurationAndUpdating
}
