// Stand-in for 2D Toolkit's button (in the form the menus extend): holds its sprites, sounds, target
// and scale settings; a press runs when the host or a test calls SimulatePress (no mouse picking).
using System.Collections;
using UnityEngine;

public class tk2dButton : MonoBehaviour
{
	public Camera viewCamera;
	public tk2dBaseSprite sprite;

	public string buttonDownSprite = "button_down";
	public string buttonUpSprite = "button_up";
	public string buttonPressedSprite = "button_up";
	protected int buttonDownSpriteId = -1, buttonUpSpriteId = -1, buttonPressedSpriteId = -1;

	public AudioClip buttonDownSound;
	public AudioClip buttonUpSound;
	public AudioClip buttonPressedSound;

	public GameObject targetObject;
	public string messageName = "";

	public float targetScale = 1.1f;
	public float scaleTime = 0.05f;
	public float pressedWaitTime = 0.3f;

	protected bool buttonDown = false;
	protected tk2dTextMesh m_TextMesh;

	void OnEnable()
	{
		buttonDown = false;
	}

	void Start()
	{
		if (sprite == null)
			sprite = GetComponent<tk2dBaseSprite>();
		if (sprite != null)
			UpdateSpriteIds();
		m_TextMesh = GetComponentInChildren<tk2dTextMesh>();
	}

	public void SimulatePress()
	{
		if (!buttonDown)
			StartCoroutine(coHandleButtonPress(-1));
	}

	public void UpdateSpriteIds()
	{
		buttonDownSpriteId = (buttonDownSprite.Length > 0) ? sprite.GetSpriteIdByName(buttonDownSprite) : -1;
		buttonUpSpriteId = (buttonUpSprite.Length > 0) ? sprite.GetSpriteIdByName(buttonUpSprite) : -1;
		buttonPressedSpriteId = (buttonPressedSprite.Length > 0) ? sprite.GetSpriteIdByName(buttonPressedSprite) : -1;
	}

	// Plays the clip on the button's own audio source, if it has one.
	protected void PlaySound(AudioClip clip)
	{
		if (clip != null && audio != null)
		{
			audio.clip = clip;
			audio.Play();
		}
	}

	// The text font follows the button state ("Up" or "Down"); no font art is held, so nothing changes.
	protected void SetTextFont(string state)
	{
	}

	public virtual IEnumerator coScale(Vector3 defaultScale, float startScale, float endScale)
	{
		for (float s = 0f; s < scaleTime; s += Time.deltaTime)
		{
			transform.localScale = defaultScale * Mathf.Lerp(startScale, endScale, Mathf.Clamp01(s / scaleTime));
			yield return null;
		}
		transform.localScale = defaultScale * endScale;
	}

	protected virtual IEnumerator LocalWaitForSeconds(float seconds)
	{
		yield return new WaitForSeconds(seconds);
	}

	// Down, held while the left mouse button is, then pressed: the target gets the message.
	protected virtual IEnumerator coHandleButtonPress(int fingerId)
	{
		buttonDown = true;
		Vector3 originalScale = transform.localScale;
		if (targetScale != 1f)
			yield return StartCoroutine(coScale(originalScale, 1f, targetScale));
		PlaySound(buttonDownSound);
		if (buttonDownSpriteId != -1)
			sprite.spriteId = buttonDownSpriteId;
		while (Input.GetMouseButton(0))
			yield return null;
		if (targetScale != 1f)
			yield return StartCoroutine(coScale(originalScale, targetScale, 1f));
		PlaySound(buttonPressedSound);
		if (buttonUpSpriteId != -1)
			sprite.spriteId = buttonUpSpriteId;
		if (targetObject)
			targetObject.SendMessage(messageName);
		yield return StartCoroutine(LocalWaitForSeconds(pressedWaitTime));
		buttonDown = false;
	}
}
