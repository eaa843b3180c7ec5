/*
 * Drives two looping strips of arrow lights built from this object's children, split into a left
 * and a right strip by the sixth character of each child's name. Start builds the strips, leaves
 * only the first arrow of each strip lit, sets out the evenly spaced lit positions on the left
 * strip and registers with the pause manager on the game layer. Each Update adds frame time to two
 * separate timers. When a timer reaches its duration, that strip's lit arrows move one step
 * forward and wrap around at the end. While paused, the timers do not advance.
 */
using System.Collections.Generic;
using JalbeVio.Pause;
using JalbeVio;

using UnityEngine;

public class ArrowConveyor : IxteFen, IPausable
{
    public float m_LeftDuration = 0.5f;
    public float m_RightDuration = 0.6f;
    /// <summary>
    /// Number of arrows lit at once on the left strip. It must be at least 1, because Start divides
    /// by it.
    /// </summary>
    public int m_LeftArrowsCount = 3;
	

    private float m_NextTimeLeft;
    private float m_NextTimeRight;

    private List<int> m_CurPosLeft = new List<int>();
    private GameObject[] m_LeftArrows;
    private GameObject[] m_RightArrows;
    private int m_CurPosRight;

    private PauseManager m_PauseManager;
    private bool m_IsPaused;

	protected override void Start ()
    {
        // Copied before the loop counts it down. Position 0 is added outside the loop, so the loop
        // adds only the remaining arrows - 1 positions.
        int arrows = m_LeftArrowsCount;
        base.Start();
        InitArrows();
        TurnOffLights();

        m_CurPosLeft.Add(0);
        int chunk;
        int arrowPos = 0;
        // Spacing of the lit left arrows. For example, 10 arrows with 3 lit gives chunk = (10 + 2)
        // / 3 = 4, so positions 0, 4 and 8.
        chunk = (m_LeftArrows.Length + m_LeftArrowsCount - 1) / m_LeftArrowsCount;
        while (arrows > 1)
        {
            arrowPos += chunk;
            m_CurPosLeft.Add(arrowPos);
            --arrows;
        }

        Register(PauseManager.ELayer.Game);
	}
	
	protected override void Update ()
    {
        base.Update();
        if (m_IsPaused)
        {
            return;
        }

        // The timers count up and reset to zero when they fire, so any time past the duration is
        // dropped rather than carried into the next step.
        m_NextTimeLeft += Time.deltaTime;
        m_NextTimeRight += Time.deltaTime;

        if (m_NextTimeLeft >= m_LeftDuration)
        {
            List<int> newCurPos = new List<int>();
            foreach (int arrowPos in m_CurPosLeft)
            {
                m_LeftArrows[arrowPos].SetActive(false);
                // The modulo wraps the last arrow back to the first; with 10 arrows, position 9
                // moves to 0.
                newCurPos.Add((arrowPos + 1) % m_LeftArrows.Length);
                m_LeftArrows[(arrowPos + 1) % m_LeftArrows.Length].SetActive(true);
            }

            m_CurPosLeft.Clear();
            m_CurPosLeft = newCurPos;
            m_NextTimeLeft = 0;
        }

        if (m_NextTimeRight >= m_RightDuration)
        {
            m_RightArrows[m_CurPosRight].SetActive(false);
            m_CurPosRight = (m_CurPosRight + 1) % m_RightArrows.Length;
            m_RightArrows[m_CurPosRight].SetActive(true);
            m_NextTimeRight = 0;
        }
	}

    #region IPausable

    public object[] Pause(object layer)
    {
        m_IsPaused = true;
        return null;
    }

    public void Resume(object[] param, object layer)
    {
        m_IsPaused = false;
    }

    public void Register(object layer)
    {
        // Fills the cached m_PauseManager field that Unregister uses, so Register has to run
        // before Unregister.
        Singleton<PauseManager>.GetInstance(ref m_PauseManager);
        m_PauseManager.RegisterObject(this, layer);
    }

    public void Unregister()
    {
        m_PauseManager.UnregisterObject(this);
    }

    #endregion //IPausable

    #region private

    private void InitArrows()
    {
        int i;
        List<GameObject> lArrows = new List<GameObject>();
        List<GameObject> rArrows = new List<GameObject>();
        for (i = 0; i < this.transform.childCount; ++i)
        {
            Transform arrow = this.transform.GetChild(i);
            // The character at index 5 picks the strip. Children with any other character there
            // join neither strip, and a name shorter than six characters throws.
            if (arrow.name[5] == 'L')
            {
                lArrows.Add(arrow.gameObject);
            }
            else if (arrow.name[5] == 'R')
            {
                rArrows.Add(arrow.gameObject);
            }
        }

        m_LeftArrows = lArrows.ToArray();
        m_RightArrows = rArrows.ToArray();
    }

    private void TurnOffLights()
    {
        int i;

        // Starts at 1, so arrow 0 of each strip is left as it is, which matches the lit position 0
        // that Start and Update assume.
        for (i = 1; i < m_LeftArrows.Length; ++i)
        {
            m_LeftArrows[i].SetActive(false);
        }

        for (i = 1; i < m_RightArrows.Length; ++i)
        {
            m_RightArrows[i].SetActive(false);
        }
    }
    #endregion //private
}
