/*
 * Drives a header overlay: a text that scrolls from right to left, an optional title and a logo
 * chosen by the current language. LoadPrefab loads the header prefab, lowers it, and calls
 * OnFirstUpdate at once so the texts and logo are bound right after loading. Enter subscribes
 * UpdateLogo to language changes, and Exit removes it. SetScrollingText and SetHeaderTitle can be
 * called before or after loading: the values are stored and applied once the meshes exist.
 */
using UnityEngine;
using JalbeVio;

namespace Gui
{
	public class HeaderBase : GuiState
	{
		public HeaderBase(string text) : base("Header")
		{
			m_IsForeGround = true;
			m_Text = text;
		}

		private void LoadTexts(){
			Transform textTransform = Finder.FindTransform(m_ScreenPrefab.transform, "ScrollingText");
			tk2dTextMesh text = null;
			text = textTransform.GetComponent<tk2dTextMesh>();
			if(text != null){
				m_ScrollingText = text;
				m_ScrollingText.text = m_Text;
				// maxChars is sized to the text so the whole string can be displayed.
				m_ScrollingText.maxChars = m_Text.Length;
				m_ScrollingText.Commit();
				// The width is read from the renderer after Commit, so it matches the newly built
				// text. Update uses it to detect when the text has fully left the visible area.
				m_TextLength = m_ScrollingText.renderer.bounds.size.x;
				m_Origin = m_ScrollingText.transform.localPosition;
			}
			
			Transform leftFadeTransform = Finder.FindTransform(m_ScreenPrefab.transform, "LeftFade");
			if(leftFadeTransform)
			{
				tk2dSprite leftFade = leftFadeTransform.GetComponent<tk2dSprite>();
				if( leftFade != null )
				{
					// The reset line sits 7 units right of the left fade sprite.
					m_LeftFadePosition = new Vector3( leftFade.transform.position.x + 7, leftFade.transform.position.y, leftFade.transform.position.z );
				}
			}
			
			GameObject title = Finder.FindGameObject(m_ScreenPrefab, "Title");
			if(title != null){
				m_Title = title.GetComponent<tk2dTextMesh>();
				// The title is filled only if SetHeaderTitle stored a value before loading;
				// otherwise the prefab's text stays.
				if(m_Title != null && m_TitleText != null){
					m_Title.text = m_TitleText;
					m_Title.maxChars = m_TitleText.Length;
					m_Title.Commit();
				}
			}
		}

		private void FindLogo()
		{
			Transform titleTransform = Finder.FindTransform( m_ScreenPrefab.transform, TitleMetegolName );
			if ( titleTransform.IsValid("HeaderBase.LogoMetegol") )
			{
				m_Logo = titleTransform.gameObject.GetComponent<tk2dSprite>();
				if ( m_Logo.IsValid("HeaderBase.LogoMetegol.sprite") )
				{
					UpdateLogo();
				}
			}
		}

		private void UpdateLogo()
		{
			if (m_Logo == null)
				return;

			string lang= Localization.GetLanguage();
			switch( lang )
			{
			case "Argentinian":
			case "NeutroSpanish":
				m_Logo.SetSprite( NeutroLogoName );
				break;
			case "Portuguese":
				m_Logo.SetSprite( BrLogoName );
				break;
			case "Spanish":
				m_Logo.SetSprite( SpanishLogoName );
				break;
			case "Italian":
				m_Logo.SetSprite( ItalyLogoName );
				break;
			// Any language not listed, including an empty one, falls back to the English logo.
			default:
				m_Logo.SetSprite( EnglishLogoName );
				break;
			}
		}
		#region Override of GuiState
		public override void Enter()
		{
			base.Enter();
			// The handler is removed in Exit, so a header left on screen keeps the logo in sync
			// with language changes without leaking after it exits.
			Localization.OnLoadLanguage += UpdateLogo;
			Scene.SetLayerRecursively(m_ScreenPrefab.transform, c_LayerGui);
		}
		
		public override void Exit()
		{
			base.Exit();
			Localization.OnLoadLanguage -= UpdateLogo;
		}

		public override void OnDelete ()
		{
			base.OnDelete ();
		}

		public override void Update()
		{
			// base.Update is not called; the state marks itself active and does the scrolling
			// here.
			m_IsActive = true;
			
			float deltaTime = Time.smoothDeltaTime;
			if( m_ScrollingText != null ){
				m_ScrollingText.transform.localPosition -= new Vector3(c_ScrollSpeed * deltaTime, 0,0);
				// When the text's right edge passes the reset line, it jumps back to its start.
				// With a fade at x 5 the line is at 12, so text 20 units wide resets once its x
				// drops below -8.
				if( m_ScrollingText.transform.position.x + m_TextLength < m_LeftFadePosition.x ){ 
					m_ScrollingText.transform.localPosition = m_Origin;
				}
			}
			
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
		}

		public override void LateUpdate()
		{
			base.LateUpdate();
		}

		protected override void OnFirstUpdate()
		{
			LoadTexts();
			FindLogo();
		}

		protected override void LoadPrefab()
		{
			LoadPrefab("Headers/"+m_Name, "AnchorUpperCenter");
			if( m_ScreenPrefab != null ){
				// Shifted 10 units down after anchoring.
				m_ScreenPrefab.transform.position += new Vector3(0,-10,0);
			}
			// Called directly, so LoadTexts and FindLogo run right after loading rather than
			// waiting for a frame.
			OnFirstUpdate();
		}
		#endregion Override of GuiState

		#region GuiHeader implementation
		public void SetScrollingText( string text )
		{
			m_Text = text;
			if( m_ScrollingText != null ){
				m_ScrollingText.text = m_Text;
				m_ScrollingText.maxChars = m_Text.Length;
				m_ScrollingText.Commit();
				m_TextLength = m_ScrollingText.renderer.bounds.size.x;
				// Moves the text back to the start so the new one scrolls in from the beginning.
				m_ScrollingText.transform.localPosition = m_Origin;
			}
		}
		
		public void SetHeaderTitle( string text )
		{
			// Stored even before the mesh exists, so LoadTexts can apply it later.
			m_TitleText = text;
			if( m_Title != null ){
				m_Title.text = text;
				m_Title.maxChars = text.Length;
				m_Title.Commit();
			}			
		}
		
		public string GetHeaderText()
		{
			return m_Text;
		}
		#endregion GuiHeader implementation

		#region Members and properties
		const string TitleMetegolName = "LogoMetegol";
		const string NeutroLogoName = "Title_Metegol_NeutroSpanish";
		const string BrLogoName = "Title_Metegol_Portuguese";
		const string SpanishLogoName = "Title_Metegol_Spanish";
		const string ItalyLogoName = "Title_Metegol_Italian";
		const string EnglishLogoName = "Title_Metegol_English";

		tk2dTextMesh m_ScrollingText = null;
		
		readonly float c_ScrollSpeed = 3.0f;
		
		string m_Text;
		string m_TitleText;
		
		float m_TextLength = 0;
		Vector3 m_Origin = Vector3.zero;
		Vector3 m_LeftFadePosition = Vector3.zero;

		tk2dTextMesh m_Title = null;
		tk2dSprite m_Logo = null;
		#endregion Members and properties
	}
}
