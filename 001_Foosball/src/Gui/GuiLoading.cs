/*
 * Drives the loading screen. LoadPrefab finds the A button, the loading text and their glows,
 * fills the controls-path text, and lays out paired texts by their rendered widths. The A button
 * is hidden on the first update. ShowA(true) marks loading as done, reveals the button, plays a
 * sound and turns the loading text into a Continue prompt with a glow. While loaded, Update keeps
 * restarting a glow pulse and a scale pulse, each guarded by a flag, and Exit hides the button and
 * stops the coroutines started for this state.
 */
using System;
using System.Collections;
using UnityEngine;
using JalbeVio;
using System.Collections.Generic;
using MelvoNia.Constants.Gui;


namespace Gui
{
    public class GuiLoading : GuiState
    {
        /// <summary>
        /// Menu Loading click here
        /// </summary>
        protected GameObject m_ButtonA;

        /// <summary>
        /// Glow around the click here
        /// </summary>
        protected tk2dSprite m_GlowButtonA;

        /// <summary>
        /// Loading text "Loading ... Press any button"
        /// </summary>
        protected GameObject m_LoadingText;

        /// <summary>
        /// Glow around the loading text
        /// </summary>
        protected GameObject m_GlowText;

        /// <summary>
        /// Read and reset through the ButtonAPressed property.
        /// </summary>
        bool m_ButtonAPressed = false;
        /// <summary>
        /// Set only by ShowA(true) and never cleared here, so once loading is done the pulses keep
        /// restarting until Exit stops them.
        /// </summary>
        bool m_IsLoaded = false;

        /// <summary>
        /// Each flag is true while its pulse coroutine runs; Update starts new pulses only when
        /// both flags are false.
        /// </summary>
        bool m_Glowing = false;
        bool m_ScalingY = false;

        public GuiLoading()
            : base("GuiLoading")
        {
        }

        public override void Enter()
        {
            base.Enter();
        }

        protected override void OnFirstUpdate()
        {
            base.OnFirstUpdate();

            ShowA(false);
        }

        public override void Update()
        {
            base.Update();
            bool xPressed = false;
            if (xPressed && Input.GetMouseButton(0))
            {
                m_ButtonAPressed = true;
            }

            // Each pulse is two 0.33-second steps (0.2 up to 1, then back), so a new pair starts
            // roughly every 0.66 seconds.
            if (m_IsLoaded && !m_Glowing && !m_ScalingY)
            {
                CoroutineManager.Instance.StartCoroutine(coGlowOnOff(m_GlowButtonA, 0.2f, 1f, 0.33f), this);
                CoroutineManager.Instance.StartCoroutine(coScaleYUpDown(m_GlowText, 0.2f, 1f, 0.33f), this);
            }
        }

        public override void Exit()
        {
            base.Exit();
            ShowA(false);
            CoroutineManager.Instance.StopCoroutine(this);
        }

        public override void EnableAllowedControllers()
        {
            // Only playing controllers are enabled while this screen is shown.
            m_GuiManager.EnablePlayingControllersOnly();
        }


        /// <summary>
        /// Left empty, so this screen applies no ratio adjustment of its own.
        /// </summary>
        protected override void ReplaceScreenElementsToRatio()
        {
        }

        public override void SetNavigableItemsTextAndCam()
        {
            // Each Attack button's label is merged with the localized text of its Defense
            // counterpart. That key is the item name with Attack swapped for Defense and the
            // button separator prefix removed.
            base.SetNavigableItemsTextAndCam(false);

            Transform t;
            foreach(Transform i in GetNavigableItems())
            {
                t = i;
                if (t.name.Contains(EButtons.Attack.ToString()))
                {
                    tk2dTextMesh textMesh = t.GetComponentInChildren<tk2dTextMesh>();
                    if (textMesh != null)
                    {
                        string otherText = t.name.Replace(EButtons.Attack.ToString(), EButtons.Defense.ToString());
                        otherText = otherText.Remove(0, EScreenSeparator.Button.AsString().Length);
                        otherText = JalbeVio.Localization.GetLocalizedText(otherText);
                        // The Defense text is added only when it is non-empty, not NA and
                        // different from the current label. An empty or NA label is replaced by
                        // it; otherwise label A and Defense text B become "A / B".
                        if (otherText != textMesh.text && otherText != EGUIResources.NA.ToString() && !string.IsNullOrEmpty(otherText))
                        {
                            otherText = (textMesh.text == EGUIResources.NA.ToString() || string.IsNullOrEmpty(textMesh.text)) ? otherText : textMesh.text + " / " + otherText;
                            SetText(textMesh, otherText);
                        }
                    }
                }
            }

            GameObject loading = Finder.FindGameObject(m_ScreenPrefab, EButtons.Button.AsString() + EButtons.Loading.ToString());
            if (loading != null)
            {
                tk2dTextMesh textMesh = loading.GetComponentInChildren<tk2dTextMesh>();
                if (textMesh != null)
		            {
                    string text =  textMesh.text;
                    // Appends an ellipsis to the Loading label; if the Loading button is missing,
                    // a warning is logged instead.
                    text += " ...";
                    SetText(textMesh, text);
                }
            }
            else
            {
                JalbeVio.Logger.Log(EGUIResources.Warning.ToString(), EButtons.Button_Loading.ToString() + EGUIResources.InvalidButton1);
            }
        }


        /// <summary>
        /// Places the Button1_Keyboard text just right of the Button1_OnePlayer text, and the
        /// Button2_TwoPlayers text just left of the Button2_Keyboard text, with a 0.07 gap based on
        /// rendered widths. For example, a one-player text at x 1 with width 2 puts the keyboard
        /// text at x 3.07. All four texts must exist.
        /// </summary>
        void ReplaceOneAndTwoPlayersTexts()
        {
            tk2dTextMesh[] textToMove = new tk2dTextMesh[2];
            tk2dTextMesh[] textFixed = new tk2dTextMesh[2];
            GameObject button2Keyboard = Finder.FindGameObject(m_ScreenPrefab, "Button2_Keyboard");
            if (button2Keyboard != null)
            {
                textToMove[1] = button2Keyboard.GetComponentInChildren<tk2dTextMesh>();
            }
            button2Keyboard = Finder.FindGameObject(m_ScreenPrefab, "Button1_Keyboard");
            if (button2Keyboard != null)
            {
                textToMove[0] = button2Keyboard.GetComponentInChildren<tk2dTextMesh>();
            }
            button2Keyboard = Finder.FindGameObject(m_ScreenPrefab, "Button1_OnePlayer");
            if (button2Keyboard != null)
            {
                textFixed[0] = button2Keyboard.GetComponentInChildren<tk2dTextMesh>();
            }
            button2Keyboard = Finder.FindGameObject(m_ScreenPrefab, "Button2_TwoPlayers");
            if (button2Keyboard != null)
            {
                textFixed[1] = button2Keyboard.GetComponentInChildren<tk2dTextMesh>();
            }

            float fixedText0TextWitdh = textFixed[0].renderer.bounds.size.x;
            Vector3 initialPos = textFixed[0].transform.localPosition;
            Vector3 finalPos = new Vector3(initialPos.x + fixedText0TextWitdh + 0.07f, initialPos.y, initialPos.z);

            textToMove[0].transform.localPosition = finalPos;

            float movedText1TextWitdh = textToMove[1].renderer.bounds.size.x;
            initialPos = textToMove[1].transform.localPosition;
            finalPos = new Vector3(initialPos.x - movedText1TextWitdh - 0.07f, initialPos.y, initialPos.z);

            textFixed[1].transform.localPosition = finalPos;



        }

        /// <summary>
        /// Centers the two control-detail texts as a pair by their widths. For example, widths 2
        /// and 1 with the first text at x 0 give a total of 3, move the first to -(3/2)*(1/2) =
        /// -0.75, and put the second at 0 + 2/2 = 1.
        /// </summary>
        void ReplaceControlDetailsTexts()
        {
            tk2dTextMesh[] textToMove = new tk2dTextMesh[2];
            GameObject buttonControlD = Finder.FindGameObject(m_ScreenPrefab, "Button_ControlsDetailInfo");
            if (buttonControlD != null)
            {
                textToMove[0] = buttonControlD.GetComponentInChildren<tk2dTextMesh>();
            }
            buttonControlD = Finder.FindGameObject(m_ScreenPrefab, "Button_PathToControlsDetailsInfos");
            if (buttonControlD != null)
            {
                textToMove[1] = buttonControlD.GetComponentInChildren<tk2dTextMesh>();
            }
            float totalWidth = textToMove[0].renderer.bounds.size.x + textToMove[1].renderer.bounds.size.x;
            Vector3 initialPos = textToMove[0].transform.localPosition;

            textToMove[0].transform.localPosition = new Vector3(-(totalWidth / 2.0f) * (textToMove[1].renderer.bounds.size.x / textToMove[0].renderer.bounds.size.x),
                                                                initialPos.y
                                                                , initialPos.z);

            // initialPos still holds the first text's position from before its move, so the second
            // text is placed from that original x.
            textToMove[1].transform.localPosition = new Vector3(initialPos.x    + textToMove[0].renderer.bounds.size.x / 2.0f
                                                                , initialPos.y
                                                                , initialPos.z);

        }

        protected override void LoadPrefab()
        {
            base.LoadPrefab();

            if (m_ScreenPrefab != null)
                m_ScreenPrefab.transform.position += new Vector3(-0.02f, 0.02f, 0f);

            tk2dTextMesh mesh = null;
            GameObject detailsPath = Finder.FindGameObject(m_ScreenPrefab, "Button_PathToControlsDetailsInfos");
            if (detailsPath != null)
            {
                mesh = detailsPath.GetComponentInChildren<tk2dTextMesh>();
                if (mesh != null)
                {
                    // The path text is a format string whose {0} and {1} get the localized
                    // ButtonStart and Controls texts. It is filled before the layout below, which
                    // measures its rendered width.
                    SetText(mesh, string.Format(mesh.text, JalbeVio.Localization.GetLocalizedText("ButtonStart"),
                                                           JalbeVio.Localization.GetLocalizedText("Controls")));
                }
            }

            m_ButtonA = Finder.FindGameObject(m_ScreenPrefab, "Button_A");

            // This Glow sprite is the one the glow pulse fades.
            GameObject glow = Finder.FindGameObject(m_ButtonA, "Glow");
            if (glow.IsValid("glowGO"))
            {
                m_GlowButtonA = glow.GetComponent<tk2dSprite>();
            }

            m_LoadingText = Finder.FindGameObject(m_ScreenPrefab, "Button_Loading");
            // The Glow child of the loading text is the object the scale pulse stretches
            // vertically.
            m_GlowText = Finder.FindGameObject(m_LoadingText, "Glow");


            if (m_ButtonA == null)
            {
                m_ButtonA = Finder.FindGameObject(m_ScreenPrefab, "Button_A");
            }

            if (m_LoadingText == null)
            {
                m_LoadingText = Finder.FindGameObject(m_ScreenPrefab, "Button_Loading");
            }

            // These run last, after the texts are set, because both layouts depend on rendered
            // text widths.
            ReplaceOneAndTwoPlayersTexts();

            ReplaceControlDetailsTexts();
        }


        /// <summary>
        /// Directional navigation does nothing on this screen.
        /// </summary>
        public override void GetNextButtonDown()
        {
        }

        public override void GetNextButtonUp()
        {
        }

        public override void GetNextButtonRight()
        {
        }

        public override void GetNextButtonLeft()
        {
        }


        /// <summary>
        /// Toggles the A button's renderers. Only a true argument sets the loaded flag, plays the
        /// action sound and switches the loading text to the localized Continue text plus two
        /// spaces. Its glow is then moved left by half the text's rendered width plus 0.9 and
        /// shown. A false argument leaves m_IsLoaded unchanged.
        /// </summary>
        public void ShowA(bool loaded)
        {
            if (m_ButtonA.IsValid("no A button!"))
            {
                Scene.ActivateRendererRecursively(m_ButtonA.transform, loaded);
	    }

		if (loaded)
		{
			m_IsLoaded = loaded;
			m_GuiManager.PlaySound(GuiAudio.EMenuSounds.Action);

			tk2dTextMesh mesh = m_LoadingText.GetComponentInChildren<tk2dTextMesh>();

			if (mesh != null)
			{
				string text = JalbeVio.Localization.GetLocalizedText("Continue");
				text += "  ";
				SetText(mesh, text);

				GameObject glow = Finder.FindGameObject(m_LoadingText, "Glow");
				if (glow != null)
				{
					glow.transform.localPosition += new Vector3(-mesh.renderer.bounds.extents.x-0.9f, 0f, 0f);
					Scene.ActivateRendererRecursively(glow.transform, loaded);
				}
			}

		}
            
        }

        /// <summary>
        /// Each yield waits for the nested fade, so the fade up ends before the fade down starts,
        /// and the flag clears only after both.
        /// </summary>
        protected IEnumerator coGlowOnOff(tk2dSprite sprite, float startAlpha, float endAlpha, float fadeTime)
        {
            m_Glowing = true;
            yield return Singleton<CoroutineManager>.Instance.StartCoroutine(coGlow(sprite, startAlpha, endAlpha, fadeTime));
            yield return Singleton<CoroutineManager>.Instance.StartCoroutine(coGlow(sprite, endAlpha, startAlpha, fadeTime));
            m_Glowing = false;
        }

        /// <summary>
        /// Same two-step sequence as the glow pulse, applied to the Y scale and guarded by
        /// m_ScalingY.
        /// </summary>
        protected IEnumerator coScaleYUpDown(GameObject gO, float startScale, float endScale, float fadeTime)
        {
            m_ScalingY = true;
            yield return Singleton<CoroutineManager>.Instance.StartCoroutine(coScaleY(gO, Vector3.one, startScale, endScale, fadeTime));
            yield return Singleton<CoroutineManager>.Instance.StartCoroutine(coScaleY(gO, Vector3.one, endScale, startScale, fadeTime));
            m_ScalingY = false;
        }

        public GameObject ButtonAGO
        {
            get { return m_ButtonA; }
        }

        public tk2dSprite GlowA
        {
            get { return m_GlowButtonA ; }
        }

        public GameObject LoadingText
        {
            get { return m_LoadingText; }
        }

        public bool ButtonAPressed
        {
            get { return m_ButtonAPressed; }
            set { m_ButtonAPressed = value; }
        }

        public bool IsLoaded
        {
            get { return m_IsLoaded; }
        }
    }
}
