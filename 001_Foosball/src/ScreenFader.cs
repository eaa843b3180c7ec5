/*
 * Fades the screen to and from a solid colour by changing the alpha of a tk2d sprite that Awake
 * instantiates under this persistent singleton. Every StartFade overload fills in default
 * duration, callback or position and ends in the six-argument coFade, started through the
 * CoroutineManager. The coFader variants start the same coroutine from inside an IEnumerator, so
 * they can be run as part of another coroutine. coFade steps the alpha each frame and stalls while
 * the Game pause layer is paused unless forced. When the alpha reaches its end it runs the
 * optional callback, then either chains a fade-out (FadeBoth) or hides and moves the fader away
 * (FadeOut). m_IsFading is shared by all of these and read through the static IsFading.
 */
using UnityEngine;
using System.Collections;
using JalbeVio.Pause;
using JalbeVio.Asset;
using JalbeVio;

// The class that fades the screen in and out
public class ScreenFader : MonoBehaviourPersistantSingleton<ScreenFader>
{
    /// <summary>
    /// FadeIn and FadeBoth raise alpha from 0 to 1 and FadeOut lowers it from 1 to 0; any other
    /// value, Count included, takes the fade-in path with no follow-up step.
    /// </summary>
    public enum EFade
    {
        FadeIn,
        FadeOut,
        FadeBoth,
        Count
    }

    public delegate void Callback();
    
    /// <summary>
    /// Default duration in seconds for overloads that take no fadeTime.
    /// </summary>
    private const float c_FadeDuration = 0.6f;
    
    private CoroutineManager m_CortoutineManager;
    private PauseManager m_PauseManager;
    
    /// <summary>
    /// Local position the fader is placed at unless a caller passes another; after a fade-out it is
    /// moved 1000 units along x from here.
    /// </summary>
    private Vector3 	m_Origin = new Vector3(0, 0, 101);

    // Sprite & Related Variables
    private tk2dSprite m_ColouredSprite = null;
    /// <summary>
    /// Only the alpha changes during a fade; the RGB of this colour is reused for every step.
    /// </summary>
    private Color m_FadeColor = Color.black;

    /// <summary>
    /// Set by every fade entry point and cleared only at the end of a FadeOut, including the one
    /// FadeBoth chains, so after a plain FadeIn it stays true.
    /// </summary>
    private bool m_IsFading = false;
	
	// ----------------------------------------------
	
    // All major initialisation happens here
    protected override void Awake()
    {
        base.Awake();
        
        // If no CoroutineManager is found, the StartFade overloads start nothing.
        Singleton<CoroutineManager>.GetInstance(ref m_CortoutineManager);
        
        // Fader Sprite
        // We Retrieve and show our Fader before gameobjects are activated
        AssetManager asset = Singleton<AssetManager>.Instance;
        GameObject fader = asset.InstantiateResource<GameObject>("Screen", "Others/ScreenFader");
        
        // The instance is parented before the lookup reassigns fader to its ColouredSprite child.
        fader.transform.parent = gameObject.transform;
        fader = Finder.FindGameObject(fader, "ColouredSprite");
        if (fader.IsValid("ScreenFader.Awake - ColouredSprite"))
        {
            m_ColouredSprite = fader.GetComponent<tk2dSprite>();
            // Starts fully transparent so nothing is covered until the first fade.
            m_ColouredSprite.color = new Color(m_FadeColor.r, m_FadeColor.g, m_FadeColor.b, 0.0f);
        }
        
        // coFade reads this every frame, so it must be resolved before any fade runs.
        Singleton<PauseManager>.GetInstance(ref m_PauseManager);
    }
	
	// ----------------------------------------------
	
    // These are simply convenience overloads that start a fade
    // with default duration, callback or position
    public void StartFade(EFade fade, float fadeTime, Callback function, Vector3 pos)
    {
        // Set even when no coroutine manager is available and no fade starts.
        m_IsFading = true;
        
        if (m_CortoutineManager != null)
        {
            m_CortoutineManager.StartCoroutine(coFade(fade, fadeTime, function, pos), this, true);
        }
    }
    
    public void StartFade(EFade fade, float fadeTime, Callback function, Vector3 pos, bool forceFade)
    {
        m_IsFading = true;
        
        if (m_CortoutineManager != null)
        {
            m_CortoutineManager.StartCoroutine(coFade(fade, fadeTime, function, pos, forceFade), this, true);
        }
    }
    
    public void StartFade(EFade fade, float fadeTime, Callback function, bool forceFade)
    {
        StartFade(fade, fadeTime, function, m_Origin, forceFade);
    }
    
    public void StartFade(EFade fade, float fadeTime, Callback function)
    {
        StartFade(fade, fadeTime, function, m_Origin);
    }
    
    public void StartFade(EFade fade, Callback function, bool forceFade)
    {
        StartFade(fade, c_FadeDuration, function, m_Origin, forceFade);
    }
    
    public void StartFade(EFade fade, Callback function)
    {
        StartFade(fade, c_FadeDuration, function, m_Origin);
    }

    public void StartFade(EFade fade, bool forceFade)
    {
        StartFade(fade, c_FadeDuration, null, m_Origin, forceFade);
    }
    
    public void StartFade(EFade fade)
    {
        StartFade(fade, c_FadeDuration, null, m_Origin);
    }

    public void StartFade(EFade fade, float fadeTime, bool forceFade)
    {
        StartFade(fade, fadeTime, null, m_Origin, forceFade);
    }

    public void StartFade(EFade fade, float fadeTime)
    {
        StartFade(fade, fadeTime, null, m_Origin);
    }
    // ----------------------------------------------
	
    public static bool IsFading
    {
        get
        {
            // Returns false when no instance exists.
            if (MonoBehaviourPersistantSingleton<ScreenFader>.Instance != null)
            {
                return MonoBehaviourPersistantSingleton<ScreenFader>.Instance.m_IsFading;
            }
            
            return false;
        }
    }
	
	// ----------------------------------------------
	
    // This performs the actual fade with the fader colour and the given
    // duration. The callback is invoked once the fade has completed;
    // with FadeBoth the fader fades out again after the callback,
    // which can be used as a blink effect
    public IEnumerator coFader(EFade fade, float fadeDuration, Callback function, bool forceFade)
    {
        m_IsFading = true;
        // lockInput is always passed as true here, with the caller's forceFade.
        yield return m_CortoutineManager.StartCoroutine(coFade(fade, fadeDuration, function, m_Origin, true, forceFade), this, true);
    }
    
    public IEnumerator coFader(EFade fade, Callback function, bool forceFade)
    {
        m_IsFading = true;
        yield return m_CortoutineManager.StartCoroutine(coFade(fade, c_FadeDuration, function, m_Origin, true, forceFade), this, true);
    }
    
    public IEnumerator coFader(EFade fade, float fadeDuration, Callback function = null)
    {
        m_IsFading = true;
        yield return m_CortoutineManager.StartCoroutine(coFade(fade, fadeDuration, function, m_Origin, true, false), this, true);
    }
    
    private IEnumerator coFade(EFade fade, float fadeDuration, Callback function, Vector3 pos, bool forceFade)
    {
        yield return m_CortoutineManager.StartCoroutine(coFade(fade, fadeDuration, function, pos, true, forceFade));
    }
    
    private IEnumerator coFade(EFade fade, float fadeDuration, Callback function, Vector3 pos)
    {
        yield return m_CortoutineManager.StartCoroutine(coFade(fade, fadeDuration, function, pos, true, false));
    }
    
    private IEnumerator coFade(EFade fade, float fadeDuration, Callback function, Vector3 pos, bool lockInput, bool forceFade)
    {
        m_IsFading = true;
        
        // The step is the fixed timestep per rendered frame, not the real frame time; with 0.6 s
        // and a 0.02 step a full fade takes about 30 frames.
        float dt = Time.fixedDeltaTime;

        float elapsedTime = 0.0f;
        if (fade == EFade.FadeOut)
        {
            dt *= -1.0f;
            // A fade-out counts down from the full duration, so alpha starts at 1.
            elapsedTime = fadeDuration;
        }

        // Make sure the object is in the correct position, then show it
        gameObject.transform.localPosition = pos;
        gameObject.SetActive(true);

        while(true)
        {
            // Elapsed time does not advance while paused, so the fade resumes where it stopped;
            // forceFade skips this wait.
            while (m_PauseManager.IsLayerPaused(PauseManager.ELayer.Game) && !forceFade)
            {
                // Don't fade while the game is paused
                yield return new WaitForEndOfFrame();
            }

            elapsedTime += dt;

            // With duration 0.6 and step 0.02, after 15 frames alpha is 0.5.
            float alpha = elapsedTime / fadeDuration;
            // Clamping hides the overshoot of the last step past 1 or below 0 while the raw alpha
            // still ends the loop.
            m_ColouredSprite.color = new Color(m_FadeColor.r, m_FadeColor.g, m_FadeColor.b, Mathf.Clamp01(alpha));

            if (fade == EFade.FadeOut)
            {
                if (alpha <= 0.0f)
                    break;
            }
            else
            {
                if (alpha >= 1.0f)
                    break;
            }

            yield return new WaitForEndOfFrame();
        }
        
        // Do the callback, this is usually when we want to 
        // change scene or state
        if (function != null)
        {
            // One frame passes after the final alpha is set before the callback, and another after
            // it before the fade continues.
            yield return new WaitForEndOfFrame();
            function();
            yield return new WaitForEndOfFrame();
        }

        // Fade out again when fading both ways
        if (fade == EFade.FadeBoth)
        {
            // The chained fade-out gets no callback; its end hides the fader and clears
            // m_IsFading.
            yield return m_CortoutineManager.StartCoroutine(coFade(EFade.FadeOut, fadeDuration, null, pos), this, false);
        }
        else if (fade == EFade.FadeOut)
        {
            gameObject.SetActive(false);
            // Moves the inactive fader away from the origin.
            gameObject.transform.localPosition = m_Origin + new Vector3(1000, 0, 0);
            m_IsFading = false;
        }
    }
	
	// ----------------------------------------------
}
