/*
 * Runs the credits screen. The constructor loads a text asset and splits it into lines. OnEnter
 * builds one text mesh per line under a scroller object, placing and scaling each by a category
 * that comes from the blank lines before it. Update moves the scroller at the speed set by
 * ChangeScrollPosition and fades lines between the FadeIn and FadeOut markers. Once the last line
 * reaches FadeOut, the final sprites fade in once through coroutines. OnExit stops those
 * coroutines and destroys the lines, and ResetCredits runs OnExit then OnEnter to rebuild.
 */
using System.Collections.Generic;

using UnityEngine;

using JalbeVio;

namespace Gui
{
	//////////////////////////////////////////////////////////////////////////
	/// \class		GuiCredits
	/// \ingroup	GuiMgt
	/// \brief		Gui For The Credits
	/// \date 		04/07/2011
	//////////////////////////////////////////////////////////////////////////
	public class GuiCredits : GuiState
	{
		#region Enums
		public enum ECreditsType
		{
			Person,
			Job,
			Company,
			Title,
			Count,
		}
		#endregion

		#region Const
		/// <summary>
		/// Multiplies the controller's z input in ChangeScrollPosition, so it flips the input's
		/// sign and scales it.
		/// </summary>
		private const float c_ScrollingAcceleration = -8f;
		#endregion

		#region Members
		private string 				m_CreditsText = string.Empty;
		private List<string> 		m_CreditsLines = new List<string>();

		private GameObject 			m_Scroller;
		private GameObject 			m_FinalSprite;
		private List<tk2dTextMesh> 	m_TextMeshLines = new List<tk2dTextMesh>();
		private List<bool> 			m_TextMeshShown = new List<bool>();
		private float 				m_ScrollSpeed = 1.7f;
		/// <summary>
		/// Stays 0 until ChangeScrollPosition sets it, so the scroller does not move before the
		/// first call.
		/// </summary>
		private float 				m_ControllerSpeed;

		private GameObject 			m_FadeInGO;
		private GameObject 			m_FadeOutGO;
		private float 				m_fadingArea = 2f;
		private tk2dSprite[]		m_CreditSprites;
		private bool				m_OnScrollEnd = true;

		private float				m_LineSpacing = 0.75f;

		private FooterLegendCredits	m_Footer = null;
		#endregion

		#region Constructor
		public GuiCredits()
			: base("GuiCredits")
		{
			TextAsset asset = m_AssetManager.LoadResource<TextAsset>("Localization/CreditsFenmetra");
			if(asset != null)
			{
				m_CreditsText = asset.text;
				// Splitting on '\n' only leaves any '\r' on each line, so a blank line may have
				// length 1, which OnEnter's category rule allows for.
				m_CreditsLines = new List<string>(m_CreditsText.Split('\n'));
			}
		}
		#endregion

		#region Overridden GuiState Functions
		public override void Enter()
		{
			base.Enter();
			OnEnter();
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
		}

		public override void Exit()
		{
			OnExit();
		

			// The footer is removed and dropped here so OnFirstUpdate creates a new one the next
			// time the screen opens.
			m_GuiFSM.RemoveState(m_Footer);
			m_Footer = null;

			base.Exit();
		}

		protected override void OnFirstUpdate()
		{
			base.OnFirstUpdate();

			if(m_Footer == null)
			{
				m_Footer = new FooterLegendCredits();
			}
			m_GuiFSM.ActivateState(m_Footer);
		}

		public override void Update()
		{
			base.Update();

			// Scrolling continues only while the last line is below FadeOut plus the fading area
			// plus one unit; after that, the else branch runs once.
			if(m_TextMeshLines[m_TextMeshLines.Count - 1].transform.position.y < m_FadeOutGO.transform.position.y + m_fadingArea + 1f)
			{
				m_Scroller.transform.position += new Vector3(0f, m_ControllerSpeed * Time.smoothDeltaTime, 0f);

				// Stops the scroller from going below its start when a negative speed scrolls it
				// back.
				if(m_Scroller.transform.localPosition.y < 0f)
				{
					m_Scroller.transform.localPosition = Vector3.zero;
				}

				for (int i = 0; i < m_TextMeshLines.Count; i++)
				{
					float alpha = 0f;

					if(m_TextMeshLines[i].transform.position.y > m_FadeOutGO.transform.position.y)
					{
						alpha = (m_fadingArea - (m_TextMeshLines[i].transform.position.y - m_FadeOutGO.transform.position.y)) / m_fadingArea;
					}
					else if(m_TextMeshLines[i].transform.position.y > m_FadeInGO.transform.position.y)
					{
						alpha = (m_TextMeshLines[i].transform.position.y - m_FadeInGO.transform.position.y) / m_fadingArea;
					}

					SetTextAlpha(m_TextMeshLines[i], alpha);
				}
			}
			else if(m_OnScrollEnd)
			{
				for (int i = 0; i < m_CreditSprites.Length; i++)
				{
					// Each coroutine is keyed by the final sprite's name plus its index, which is
					// the key OnExit uses to stop it.
					Singleton<CoroutineManager>.Instance.StartCoroutine(coGlow(m_CreditSprites[i], 0f, 1f, 1f), m_FinalSprite.name + i);
				}
				m_OnScrollEnd = false;
			}
		}
		#endregion

		#region Methods
		public void ResetCredits()
		{
			OnExit();
			m_Scroller.transform.localPosition = Vector3.zero;
			OnEnter();
		}

		/// <summary>
		/// When z is 0, the default speed is used. Otherwise z is multiplied by -8: z = 0.5 gives
		/// -4, scrolling back, and z = -1 gives 8, a fast forward scroll.
		/// </summary>
		public void ChangeScrollPosition(Vector3 dir)
		{
			if(dir.z == 0f)
			{
				m_ControllerSpeed = m_ScrollSpeed;
			}
			else
			{
				dir.z *= c_ScrollingAcceleration;
				m_ControllerSpeed = dir.z;
			}
		}

		private void OnEnter()
		{
			if(m_ScreenPrefab.IsValid("credits prefab"))
			{
				m_OnScrollEnd = true;

				m_Scroller = m_ScreenPrefab.FindGameObject("Scroller");
				m_FinalSprite = m_ScreenPrefab.FindGameObject("Stripped");
				m_FadeInGO = m_ScreenPrefab.FindGameObject("FadeIn");
				m_FadeOutGO = m_ScreenPrefab.FindGameObject("FadeOut");

				if(m_FadeInGO.IsValid("FadeIn") && m_FadeOutGO.IsValid("FadeOut") && m_FinalSprite.IsValid("Stripped gO") && m_Scroller.IsValid("Scroller gO"))
				{
					// Slot 0 holds the parent sprite and slots 1 onward hold its children; all
					// start fully transparent.
					m_CreditSprites = new tk2dSprite[m_FinalSprite.transform.childCount + 1];
					m_CreditSprites[0] = m_FinalSprite.GetComponent<tk2dSprite>();
					m_CreditSprites[0].color = new Color(1f, 1f, 1f, 0f);
					int nbChilds = m_FinalSprite.transform.childCount;
					for (int i = 0; i < nbChilds; i++)
					{
						Transform child = m_FinalSprite.transform.GetChild(i);
						if(child != null)
						{
							m_CreditSprites[i + 1] = child.GetComponent<tk2dSprite>();
							m_CreditSprites[i + 1].color = new Color(1f, 1f, 1f, 0f);
						}
					}
	
					ECreditsType curCreditsType = ECreditsType.Person;
					int decalType = 0;
					for (int i = 0; i < m_CreditsLines.Count; i++)
					{
						GameObject creditLine = m_AssetManager.InstantiatePrefab("Screen", "Others/CreditsLine", m_Scroller.transform);
						creditLine.transform.localPosition = Vector3.zero;
						creditLine.name = "CreditsLine" + i;
	
						m_TextMeshLines.Add(creditLine.GetComponent<tk2dTextMesh>());
						m_TextMeshShown.Add(false);
	
						SetText(m_TextMeshLines[i], m_CreditsLines[i], new Color(m_TextMeshLines[i].color.r, m_TextMeshLines[i].color.g, m_TextMeshLines[i].color.b, 0f));
						ApplyCreditType(m_TextMeshLines[i], curCreditsType, i, ref decalType);
						
						// A line of length 0 or 1 raises the category for the next line, and any
						// longer line resets it to Person. For lines "A", "", "B": A and the blank
						// line are Person, and B is Job.
						curCreditsType = m_CreditsLines[i].Length <= 1 ? curCreditsType + 1 : ECreditsType.Person;
					}
				}

				GameObject versionText = m_ScreenPrefab.FindGameObject("VersionText");
				if(versionText != null)
				{
					tk2dTextMesh textMesh = versionText.GetComponent<tk2dTextMesh>();
					if(textMesh != null)
					{
						SetText(textMesh, "2014.01.20.6157");
					}
				}
			}
		}

		private void OnExit()
		{
			// Only sprites whose alpha rose above 0, meaning their glow had started, get their
			// coroutine stopped.
			for (int i = 0; i < m_CreditSprites.Length; i++)
			{
				if(m_CreditSprites[i].color.a > 0f)
				{
					Singleton<CoroutineManager>.Instance.StopCoroutine(m_FinalSprite.name + i);
				}
			}

			for (int i = 0; i < m_TextMeshLines.Count; i++)
			{
				Object.Destroy(m_TextMeshLines[i].gameObject);
			}
			m_TextMeshLines.Clear();
			m_TextMeshShown.Clear();
		}

		/// <summary>
		/// Moves each line down by 5 plus its row times the line spacing, where the row is index
		/// minus decal.
		/// </summary>
		private void ApplyCreditType(tk2dTextMesh mesh, ECreditsType categoryType, int index, ref int decal)
		{
			if(mesh != null)
			{
				if(categoryType == ECreditsType.Person)
				{
					m_TextMeshLines[index].anchor = TextAnchor.LowerLeft;
					m_TextMeshLines[index].transform.localPosition -= new Vector3(-0.4f, 5.0f + (index - decal) * m_LineSpacing, 0.1f);
					// Only the local copy changes, so a Person line is scaled like a Job line: (1
					// * 0.3 + 1) = 1.3.
					categoryType++;
				}
				else if(categoryType == ECreditsType.Job)
				{
					m_TextMeshLines[index].anchor = TextAnchor.LowerRight;
					m_TextMeshLines[index].transform.localPosition -= new Vector3(0.4f, 5.0f + (index - decal) * m_LineSpacing, 0.1f);
					// After a Job line, decal grows by one, so the next line lands on the same row
					// as the Job line.
					decal++;
				}
				else //other
				{
					// Decal shrinks before the row is computed, which leaves one extra empty row
					// above Company and Title lines.
					decal--;
					m_TextMeshLines[index].anchor = TextAnchor.LowerCenter;
					m_TextMeshLines[index].transform.localPosition -= new Vector3(0f, 5.0f + (index - decal) * m_LineSpacing, 0.1f);
				}
			}

			// The scale grows with the category: Job 1.3, Company 1.6, Title 1.9.
			mesh.transform.localScale = ((int)categoryType * 0.3f + 1f) * Vector3.one;
		}
		#endregion
	}
}
