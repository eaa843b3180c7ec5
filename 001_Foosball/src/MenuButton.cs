/*
 * A menu button that adds events, a locked look and unscaled-time scale animations to tk2dButton.
 * coHandleButtonPress follows the mouse while the left button is held and fires down, up,
 * auto-fire and pressed events; coScaleAndSend and coScaleUpDown play a press animation without
 * mouse tracking, the first one sending messageName to targetObject when it ends. All timing uses
 * Time.realtimeSinceStartup, so the animations still run when the game is paused through
 * Time.timeScale. The waitForScaleEnd flag and the static isAnyButtonPressed flag are set while an
 * animation or press is running and are cleared when it finishes.
 */
using Gui;
using System.Collections;
using UnityEngine;

public class MenuButton : tk2dButton
{
    /// <summary>
    /// Every event passes the button that raised it, so one handler can serve several buttons.
    /// </summary>
    public delegate void ButtonHandlerDelegate(MenuButton source);
    public event ButtonHandlerDelegate ButtonPressedEvent;
    public event ButtonHandlerDelegate ButtonAutoFireEvent;
    public event ButtonHandlerDelegate ButtonDownEvent;
    public event ButtonHandlerDelegate ButtonUpEvent;
    /// <summary>
    /// True while a scale or wait coroutine runs; coScaleAndSend and coScaleUpDown start nothing
    /// while it is set.
    /// </summary>
    public bool waitForScaleEnd = false;
    /// <summary>
    /// Shared by every MenuButton, so at any moment it reflects the latest press on any button, not
    /// on this one.
    /// </summary>
    public static bool isAnyButtonPressed = false;
    private bool m_locked = false;

    public bool locked
    {
        get { return m_locked; }
        // Setting the value tints the sprite and any text grey when locked and white when
        // unlocked, so the look always matches the flag.
        set
        {
            tk2dBaseSprite spriteToBlend = null;
            if (sprite != null)
            {
                spriteToBlend = sprite;
            }
            else
            {
                // When no sprite is assigned, the tint goes to this object's own tk2dSprite
                // component.
                spriteToBlend = this.gameObject.GetComponent<tk2dSprite>();
            }
            Color color = value ? Color.grey : Color.white;
            spriteToBlend.color = color;
            if (m_TextMesh != null)
            {
                m_TextMesh.color = color;
            }
            m_locked = value;
        }
    }

    private void OnDestroy()
    {
        // Clears the shared flag so that destroying a button in the middle of a press does not
        // leave every menu thinking a press is still going on.
        isAnyButtonPressed = false;
    }

    /// <summary>
    /// Animates the scale from defaultScale*startScale to defaultScale*endScale over scaleTime real
    /// seconds. For example, with scaleTime 0.1, start 1 and end 1.2, at 0.05 s t is 0.5 and the
    /// scale factor is 1.1.
    /// </summary>
    public override IEnumerator coScale(Vector3 defaultScale, float startScale, float endScale)
    {
        waitForScaleEnd = true;
        float t0 = Time.realtimeSinceStartup;
        Vector3 scale = defaultScale;
        float s = 0f;
        while (s < scaleTime)
        {
            float t = Mathf.Clamp01(s / scaleTime);
            float scl = Mathf.Lerp(startScale, endScale, t);
            scale = defaultScale * scl;
            transform.localScale = scale;
            // Elapsed time is read after each frame, so the loop may stop a little past scaleTime;
            // the line after the loop snaps the scale to the exact end value.
            yield return 0;
            s = Time.realtimeSinceStartup - t0;
        }
        transform.localScale = defaultScale * endScale;
        waitForScaleEnd = false;
    }

    /// <summary>
    /// Waits in real time, so a zero timeScale does not stall it, and it keeps waitForScaleEnd set
    /// for the whole wait.
    /// </summary>
    protected override IEnumerator LocalWaitForSeconds(float seconds)
    {
        waitForScaleEnd = true;
        float t0 = Time.realtimeSinceStartup;
        float s = 0f;
        while (s < seconds)
        {
            yield return 0;
            s = Time.realtimeSinceStartup - t0;
        }
        waitForScaleEnd = false;
    }

    /// <summary>
    /// Runs a full press driven by the mouse: the controller is paused during the press-down
    /// animation, then each frame the left mouse button and a raycast against this collider decide
    /// whether the button shows as down or up, and releasing while down counts as the press.
    /// </summary>
    protected override IEnumerator coHandleButtonPress(int fingerId)
    {
        GuiManager guiManager = null;
        JalbeVio.Singleton<GuiManager>.GetInstance(ref guiManager);
        // The controller is paused only for the press-down scale, sound and sprite change; it is
        // resumed before ButtonDownEvent and before the tracking loop.
        guiManager.PauseController(this);
        this.buttonDown = true;
        // Tracks whether the button is currently shown as down; it becomes false when the pointer
        // leaves the collider and true again when the pointer returns.
        bool doButtonUpAtEnd = true;
        isAnyButtonPressed = true;
        Vector3 originalScale = transform.localScale;

        if (this.targetScale != 1f)
        {
            yield return StartCoroutine(coScale(originalScale, 1f, targetScale));
        }

        this.PlaySound(this.buttonDownSound);

        if (this.buttonDownSpriteId != -1)
        {
            this.sprite.spriteId = this.buttonDownSpriteId;
        }
        SetTextFont("Down");

        guiManager.ResumeController(this);

        if (ButtonDownEvent != null)
        {
            ButtonDownEvent(this);
        }

        while (true)
        {
            Vector3 v3ScreenPos = Vector3.zero;
            bool leftButtonIsDown = true;
            if (!Input.GetMouseButton(0))
            {
                leftButtonIsDown = false;
            }
            v3ScreenPos = Input.mousePosition;
            if (leftButtonIsDown)
            {
                // Check if mouse is over
                Ray ray = this.viewCamera.ScreenPointToRay(v3ScreenPos);
                RaycastHit hit;
                bool rayIsHit = this.collider.Raycast(ray, out hit, 100000000f);
                // Dragging off the collider while still holding plays the up look and fires
                // ButtonUpEvent once; returning plays the down look and fires ButtonDownEvent
                // again.
                if (doButtonUpAtEnd && !rayIsHit)
                {
                    if (this.targetScale != 1f)
                    {
                        yield return StartCoroutine(coScale(originalScale, targetScale, 1f));
                    }
                    this.PlaySound(this.buttonUpSound);
                    if (this.buttonUpSpriteId != -1)
                    {
                        this.sprite.spriteId = this.buttonUpSpriteId;
                    }
                    this.SetTextFont("Up");
                    if (ButtonUpEvent != null)
                    {
                        ButtonUpEvent(this);
                    }
                    doButtonUpAtEnd = false;
                }
                else if (!doButtonUpAtEnd && rayIsHit)
                {
                    if (this.targetScale != 1f)
                    {
                        yield return StartCoroutine(coScale(originalScale, 1f, targetScale));
                    }
                    this.PlaySound(this.buttonDownSound);
                    if (this.buttonDownSpriteId != -1)
                    {
                        this.sprite.spriteId = this.buttonDownSpriteId;
                    }
                    this.SetTextFont("Down");
                    if (ButtonDownEvent != null)
                    {
                        ButtonDownEvent(this);
                    }
                    doButtonUpAtEnd = true;
                }
                // Auto-fire is raised on every frame that the button is held with the pointer over
                // it, so handlers must expect many calls.
                if (doButtonUpAtEnd && ButtonAutoFireEvent != null)
                {
                    ButtonAutoFireEvent(this);
                }
            }
            else
            {
                // On release, nothing fires unless the pointer was over the button at that moment;
                // in either case the flags are cleared and the coroutine ends.
                if (doButtonUpAtEnd)
                {
                    if (this.targetScale != 1f)
                    {
                        yield return StartCoroutine(coScale(originalScale, targetScale, 1f));
                    }
                    this.PlaySound(this.buttonPressedSound);
                    if (this.buttonPressedSpriteId != -1)
                    {
                        this.sprite.spriteId = this.buttonPressedSpriteId;
                    }
                    this.SetTextFont("Down");
                    if (this.buttonUpSpriteId != -1)
                    {
                        // The pressed sprite and the "Down" font are replaced by the up versions
                        // within the same frame, so the pressed look is never shown for a full
                        // frame.
                        this.sprite.spriteId = this.buttonUpSpriteId;
                    }
                    this.SetTextFont("Up");
                    if (ButtonUpEvent != null)
                    {
                        ButtonUpEvent(this);
                    }
                    // The legacy SendMessage to targetObject happens before ButtonPressedEvent, so
                    // message receivers act before event subscribers.
                    if (this.targetObject)
                    {
                        this.targetObject.SendMessage(this.messageName);
                    }
                    if (ButtonPressedEvent != null)
                    {
                        ButtonPressedEvent(this);
                    }
                    // The post-press wait runs only while the object is active in the hierarchy,
                    // where a coroutine can still be started on it.
                    if (this.gameObject.activeInHierarchy)
                    {
                        yield return StartCoroutine(LocalWaitForSeconds(pressedWaitTime));
                    }
                }
                this.buttonDown = false;
                isAnyButtonPressed = false;
                yield break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Plays a press animation, out to endScale and back, then sends messageName to targetObject.
    /// Nothing happens when the component is disabled, the button is locked or another scale is
    /// running. The controller is paused for the whole run.
    /// </summary>
    public IEnumerator coScaleAndSend(Vector3 defaultScale, float startScale, float endScale)
    {
        if (this.enabled && !locked && !waitForScaleEnd)
        {
            isAnyButtonPressed = true;
            waitForScaleEnd = true;

            GuiManager guiManager = null;
            JalbeVio.Singleton<GuiManager>.GetInstance(ref guiManager);
            guiManager.PauseController(this);

            // CheatSelectTeam is read before the animation and cleared only after the message is
            // sent, so the message receiver still sees it set.
            LaunchSetGameParameters setGameParams = targetObject.GetComponent<LaunchSetGameParameters>();
            bool isCheatSelectTeam = false;
            if (setGameParams != null)
            {
                isCheatSelectTeam = setGameParams.CheatSelectTeam;
            }

            float t0 = Time.realtimeSinceStartup;
            Vector3 scale = defaultScale;
            float s = 0f;
            while (s < scaleTime)
            {
                float t = Mathf.Clamp01(s / scaleTime);
                float scl = Mathf.Lerp(startScale, endScale, t);
                scale = defaultScale * scl;
                transform.localScale = scale;
                yield return null;
                s = Time.realtimeSinceStartup - t0;
            }
            // Snapping to the exact end scale keeps the second half starting from a known value
            // even when the loop overshoots in time.
            transform.localScale = defaultScale * endScale;
            s = 0f;
            t0 = Time.realtimeSinceStartup;
            while (s < scaleTime)
            {
                float t = Mathf.Clamp01(s / scaleTime);
                float scl = Mathf.Lerp(endScale, startScale, t);
                scale = defaultScale * scl;
                transform.localScale = scale;
                yield return null;
                s = Time.realtimeSinceStartup - t0;
            }
            transform.localScale = defaultScale * startScale;

            // The message is skipped when messageName is null or empty, but the flags are still
            // cleared and the controller is resumed.
            if (!string.IsNullOrEmpty(messageName))
            {
                targetObject.SendMessage(messageName);
            }

            if (isCheatSelectTeam && setGameParams != null)
            {
                setGameParams.CheatSelectTeam = false;
            }

            guiManager.ResumeController(this);

            waitForScaleEnd = false;
            isAnyButtonPressed = false;
        }
        
        
        yield break;
    }

    /// <summary>
    /// Plays the same out-and-back animation as coScaleAndSend, but it sends no message, leaves the
    /// controller alone and is also skipped while buttonDown is set by a mouse press.
    /// </summary>
    public IEnumerator coScaleUpDown(Vector3 defaultScale, float startScale, float endScale)
    {
        if (locked == false && 
            buttonDown == false && 
            waitForScaleEnd == false)
        {
            isAnyButtonPressed = true;
            waitForScaleEnd = true;
            float t0 = Time.realtimeSinceStartup;
            Vector3 scale = defaultScale;
            float s = 0f;
            while (s < scaleTime)
            {
                float t = Mathf.Clamp01(s / scaleTime);
                float scl = Mathf.Lerp(startScale, endScale, t);
                scale = defaultScale * scl;
                transform.localScale = scale;
                yield return null;
                s = Time.realtimeSinceStartup - t0;
            }
            transform.localScale = defaultScale * endScale;

            s = 0f;
            t0 = Time.realtimeSinceStartup;
            while (s < scaleTime)
            {
                float t = Mathf.Clamp01(s / scaleTime);
                float scl = Mathf.Lerp(endScale, startScale, t);
                scale = defaultScale * scl;
                transform.localScale = scale;
                yield return null;
                s = Time.realtimeSinceStartup - t0;
            }
            transform.localScale = defaultScale * startScale;

            waitForScaleEnd = false;
            isAnyButtonPressed = false;
        }
    }
}
