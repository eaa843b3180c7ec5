/*
 * Runs a repeating machine animation. Awake precomputes each piston's stroke and impact timings,
 * in that order, and stops the animation. Start loops forever: each round picks a random 20 to 40
 * second duration, plays the animation and starts the smoke pipe, four valves and three pistons.
 * It then waits the fixed 38.5 second animation length, and again the random duration, before the
 * next round.
 */
using System.Collections;
using UnityEngine;
using JalbeVio;

public class StarterScript : IxteFen
{

    #region Constants
    const float c_DurationAnimation = 38.5f;
    #endregion

    #region Public

    public SmokePipeScript p;
    public VanneRegulationScript vanne1;
    public VanneRegulationScript vanne2;
    public VanneRegulationScript vanne3;
    public VanneRegulationScript vanne4;
    public PistonScript piston1;
    public PistonScript2 piston2;
    public PistonScript3 piston3;
    private float m_Duration;
    #endregion

    protected override void Awake()
    {
        base.Awake();
        piston1.CalculationDuration();
        piston1.CalculationImpactTime();

        piston2.CalculationDuration();
        piston2.CalculationImpactTime();

        piston3.CalculationDuration();
        piston3.CalculationImpactTime();

        // Holds the animation until StartAnim plays it.
        animation.Stop();
    }

    protected override void Start()
    {
        StartCoroutine(StarterAnimation());
    }

    private IEnumerator StarterAnimation()
    {
        while (true)
        {
            // The same value sets the smoke length and the pause after the cycle: 25 gives 25 s of
            // smoke starting 35 s in, and 38.5 + 25 s between starts.
            m_Duration = Random.Range(20f, 40f);

            yield return StartCoroutine(StartAnim());

            yield return new WaitForSeconds(m_Duration);
        }
    }

    private IEnumerator StartAnim()
    {
        animation.Play();

        p.Starting(m_Duration);
        vanne1.Starting();
        vanne2.Starting();
        vanne3.Starting();
        vanne4.Starting();

        piston1.Starting();
        piston2.Starting();
        piston3.Starting();
     
        yield return new WaitForSeconds(c_DurationAnimation);
    }
}
