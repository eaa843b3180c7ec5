/*
 * Plays a MovieTexture taken from this object's material, with its audio clip on the object's
 * AudioSource at the saved "GeneralVolume". When looping, Update times playback and, near the end,
 * starts a screen fade-in whose callback RestartVideo restarts the movie and sound and then fades
 * out. ChangeMovie swaps the material between a fade and a volume ramp-down, and StopMovie,
 * PlayMovie, PlaySound and IsEnded let other code drive playback. The fade timing everywhere comes
 * from the last 2% of the movie's duration.
 */
using JalbeVio;
using Gui;
using System.Collections;
using XInputDotNetPure;
using UnityEngine;

public class MoviePlayer : MonoBehaviour
{
	private MovieTexture m_MovieTex;
	/// <summary>
	/// Seconds of playback counted in Update, reset to 0 on each play or restart; it is compared
	/// with the texture's duration, not read from the texture.
	/// </summary>
	private float m_Progress;
	/// <summary>
	/// The fade starts at 98% of the duration and lasts the remaining 2%. For a 30 s movie it
	/// starts at 29.4 s and lasts 0.6 s.
	/// </summary>
	private float m_ProgressBeforeFade = 0.98f;
	public bool m_Loop;
	public bool m_StartAutomatically = true;
	private ScreenFader m_ScreenFader;
	private bool m_IsFading;
	/// <summary>
	/// Set once the first loop fade begins or RestartVideo runs, and never cleared here; it is
	/// exposed as AlreadyPlayOnce.
	/// </summary>
	private bool m_AlreadyFinishOnce = false;
	private SaveManager m_SaveManager;
	
	// Use this for initialization
	void Start ()
	{
		m_ScreenFader = MonoBehaviourPersistantSingleton<ScreenFader>.Instance;
		m_SaveManager = Singleton<SaveManager>.Instance;
		
		// Stays true unless the whole chain from renderer to a valid MovieTexture passes, so any
		// earlier failure also logs the general message at the end.
		bool isError = true;
		
		string resourceName = gameObject != null ? gameObject.name : " NoGameObject ";
		resourceName += " - Start";

		if(renderer.IsValid("MoviePlayer renderer. : " + resourceName))
		{			
			if(renderer.material != null)
			{
				if(renderer.material.mainTexture.IsValid("MoviePlayer renderer.material.mainTexture. : " + resourceName))
				{
					if(renderer.material.mainTexture is MovieTexture)
					{
						m_MovieTex = renderer.material.mainTexture as MovieTexture;
						
						if(m_MovieTex.IsValid("MoviePlayer renderer. : " + resourceName))
						{
							isError = false;
						
							// The texture's loop flag and m_Progress are set even when
							// m_StartAutomatically is false, so a later PlayMovie starts from a
							// known state.
							m_MovieTex.loop = m_Loop;
							m_Progress = 0;
				
							if( m_StartAutomatically )
							{
								m_MovieTex.Play();
	
								if(m_MovieTex.audioClip.IsValid("MoviePlayer m_MovieTex.audioClip : " + resourceName)
									&& gameObject.audio.IsValid("MoviePlayer gameObject.audio : " + resourceName))
								{
									// The save manager is fetched again if it was null at the
									// start of Start; every other method that reads the volume
									// does the same.
									if(m_SaveManager == null)
									{
										m_SaveManager = Singleton<SaveManager>.Instance;
									}
									// The stored value is cast to float, so "GeneralVolume" must
									// be stored as a float.
									float volume = (float)m_SaveManager.GetValue("GeneralVolume");
									gameObject.audio.volume = volume;
									gameObject.audio.loop = m_Loop;
									gameObject.audio.clip = m_MovieTex.audioClip;
									gameObject.audio.Play();
								}
							}
						}
						else
						{
							Logger.Log("Error", "Unable to play MovieTexture, is QuickTime installed?");
						}
					}
					else
					{
						Logger.Log("Error", "Unable to play MovieTexture, m_MovieTex not a MovieTexture");
					}
				}
				else
				{		
					Logger.Log("Error", "Unable to play MovieTexture, no mainTexture on material");
				}
			}
			else
			{
				Logger.Log("Error", "Unable to play MovieTexture, no material on renderer");
			}

		}
		
		if(isError)
		{
			Logger.Log("Error", "renderer.material.mainTexture problem");
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Progress grows by scaled frame time, so it stops while timeScale is 0 even though the
		// movie itself keeps playing.
		if(m_MovieTex != null && m_MovieTex.isPlaying)
		{
			m_Progress += Time.deltaTime;
		
			// The fade is scheduled only for looping movies, and m_IsFading stops it from being
			// scheduled again on every frame until RestartVideo clears it.
			if(m_Progress >= m_MovieTex.duration * m_ProgressBeforeFade && m_IsFading == false && m_Loop == true)
			{
				m_IsFading = true;
				
				m_AlreadyFinishOnce = true;
				
				// The fade is placed 0.1 units toward the camera on z from this object, so it
				// draws over the movie.
				m_ScreenFader.StartFade(ScreenFader.EFade.FadeIn,
					m_MovieTex.duration * (1f - m_ProgressBeforeFade),
					new ScreenFader.Callback(RestartVideo),
					transform.position + new Vector3(0f, 0f, -0.1f));
			}
		}
	}
	
	/// <summary>
	/// Used as the fade-in callback: it restarts the movie and its audio from the start at the
	/// saved volume, resets the progress and fading state, and then fades the screen back out over
	/// the same 2% length.
	/// </summary>
	public void RestartVideo()
	{
		m_AlreadyFinishOnce = true;
		
		if(m_MovieTex.IsValid("MoviePlayer.renderer.material.mainTexture"))
		{
			m_MovieTex.Stop();
			
			// The audio is stopped and replayed only when both the clip and the AudioSource pass
			// their checks, so a movie without sound still restarts.
			if(m_MovieTex.audioClip.IsValid("MoviePlayer.renderer.material.mainTexture.audioClip")
				&& this.gameObject != null
				&& gameObject.audio.IsValid("MoviePlayer.gameObject.audio"))
			{
				gameObject.audio.Stop();
				if(m_SaveManager == null)
				{
					m_SaveManager = Singleton<SaveManager>.Instance;
				}
				float volume = (float)m_SaveManager.GetValue("GeneralVolume");
				gameObject.audio.volume = volume;
				gameObject.audio.Play();
			}
		}
		
		// Progress is reset before playing, so Update measures the new loop from zero.
		m_Progress = 0;
		if(m_MovieTex != null)
		{
			m_MovieTex.Play();
		}
		
		m_IsFading = false;
		
		// End by a screen fade
		if(m_MovieTex != null && m_ScreenFader != null)
		{
			m_ScreenFader.StartFade(ScreenFader.EFade.FadeOut,
				m_MovieTex.duration * (1f - m_ProgressBeforeFade),
				null, transform.position + new Vector3(0f, 0f, -0.1f));
		}
	}
	
	// Stop the movie texture
	public void StopMovie()
	{
		if(m_MovieTex != null)
		{
			m_MovieTex.Stop();
			
			if(m_MovieTex.audioClip != null)
			{
				// and the audio
				if(gameObject.audio != null) 
				{	
            		gameObject.audio.Stop();
				}
			}
			else
			{
				Logger.Log("Error", "Update - m_MovieTex.audioClip:" + (m_MovieTex.audioClip != null));
			}

			// The fader is moved to z 101 and m_IsFading is cleared, so a later play can schedule
			// its loop fade again.
			m_ScreenFader.transform.position = new Vector3(0f, 0f, 101);
			m_IsFading = false;
		}
		else
		{
			Logger.Log("Error", "Update - m_MovieTex:" + (m_MovieTex != null));
		}
	}
	
	// Play the movie if a movieTexture is included in the material
	public void PlayMovie()
	{
		// Unlike Start, this has no m_StartAutomatically check and does not set the texture's loop
		// flag; it always plays a valid MovieTexture and its sound.
		string resourceName = gameObject != null ? gameObject.name : " NoGameObject ";
		resourceName += " - PlayMovie";
	
		if(renderer.IsValid("MoviePlayer renderer. : " + resourceName) &&
			renderer.material != null)
		{
			// check if the texture is a movietexture
			if(renderer.material.mainTexture is MovieTexture)
			{
				m_MovieTex = renderer.material.mainTexture as MovieTexture;
					
				if(m_MovieTex.IsValid("MoviePlayer.renderer.material.mainTexture. : " + resourceName))
				{
					// Play the movie
					m_MovieTex.Play();

					if(m_MovieTex.audioClip.IsValid("MoviePlayer.renderer.material.mainTexture.audioClip. : " + resourceName) &&
						gameObject.audio.IsValid("MoviePlayer.gameObject.audio. : " + resourceName))
					{
						if(m_SaveManager == null)
						{
							m_SaveManager = Singleton<SaveManager>.Instance;
						}
						float volume = (float)m_SaveManager.GetValue("GeneralVolume");
						gameObject.audio.volume = volume;
					
						// and restart the sound
						gameObject.audio.loop = m_Loop;
						gameObject.audio.clip = m_MovieTex.audioClip;
            			gameObject.audio.Play();
					}

					// Progress and fading are reset only after a valid texture starts playing, so
					// a failed call leaves the old timing in place.
					m_Progress = 0;
					m_IsFading = false;
				}
			}
			else
			{
				Logger.Log("Error", "Unable to play MovieTexture, m_MovieTex not a MovieTexture");
			}
		}
	}
	
	/// <summary>
	/// Restarts only the audio, using the current texture's clip at the saved volume; the movie
	/// itself is left alone.
	/// </summary>
	public void PlaySound()
	{
		string resourceName = gameObject != null ? gameObject.name : " NoGameObject ";
		resourceName += " - PlaySound";

		if( m_MovieTex.IsValid("MoviePlayer. : " + resourceName) &&
			m_MovieTex.audioClip.IsValid("MoviePlayer.audioClip. : " + resourceName) &&
			gameObject.audio.IsValid("gameObject.audio. : " + resourceName))
		{
			gameObject.audio.clip = m_MovieTex.audioClip;
			
			if(m_SaveManager == null)
			{
				m_SaveManager = Singleton<SaveManager>.Instance;
			}
			float volume = (float)m_SaveManager.GetValue("GeneralVolume");
			gameObject.audio.volume = volume;
						
			// and restart the sound
            gameObject.audio.Play();
		}
	}
	
	public bool IsEnded()
	{
		string resourceName = gameObject != null ? gameObject.name : " NoGameObject ";
		resourceName += " - IsEnded";
	
		// An invalid texture counts as ended, so callers waiting for the end are not held up
		// forever.
		if(m_MovieTex.IsValid("MoviePlayer. : " + resourceName))
		{
			return !m_MovieTex.isPlaying;
		}
		
		return true;
	}
	
	public bool AlreadyPlayOnce
	{
		get { return m_AlreadyFinishOnce; }
	}	
	
	// Change the material of the movie
	public IEnumerator ChangeMovie(Material material)
	{
		// Swaps the movie material in three steps: it fades the screen in, ramps the sound down to
		// silence, and assigns the new material. It then fades the screen out. The new texture is
		// resolved into m_MovieTex but not played here.
		Debug.Log("co_ChangeMovie");
		
		if(m_MovieTex != null && m_ScreenFader != null)
		{
			m_ScreenFader.StartFade(ScreenFader.EFade.FadeIn,
				m_MovieTex.duration * (1f - m_ProgressBeforeFade),
				null, transform.position + new Vector3(0f, 0f, -0.1f));
		}
		
		// The material swap waits until the sound has faded and stopped, so the old clip is not
		// heard over the change.
		yield return StartCoroutine(FadeSound(true));
		
		gameObject.renderer.material = material;
		
		if(renderer != null)
		{
			if(renderer.material != null)
			{
				
				if(renderer.material.mainTexture != null)
				{
					// When the new main texture is not a MovieTexture, m_MovieTex keeps the
					// previous movie, and the fade-out below uses that movie's duration.
					if(renderer.material.mainTexture is MovieTexture)
					{
						m_MovieTex = renderer.material.mainTexture as MovieTexture;
					}
					else
					{
						Logger.Log("Error", "Unable to play MovieTexture, m_MovieTex not a MovieTexture");
					}
				}
				else
				{		
					Logger.Log("Error", "Unable to play MovieTexture, no mainTexture on material");
				}
			}
			else
			{
				Logger.Log("Error", "Unable to play MovieTexture, no material on renderer");
			}
		}
		
		if(m_MovieTex != null)
		{
			// End by a screen fade
			m_ScreenFader.StartFade(ScreenFader.EFade.FadeOut,
					m_MovieTex.duration * (1f - m_ProgressBeforeFade),
					null, transform.position + new Vector3(0f, 0f, -0.1f));
		}
		else
		{
			Logger.Log("Error", "Unable to play MovieTexture, is QuickTime installed?");
		}
		
		// Ends after one more frame, so a caller that yields on this coroutine resumes only after
		// the fade-out has been started.
		yield return new WaitForEndOfFrame();
	}
	
	/// <summary>
	/// Ramps the AudioSource volume in a straight line over the fade duration: with fadeIn true it
	/// goes down from the current volume and then stops the audio, and otherwise it plays and goes
	/// up. The duration is 0.3 s, or 2% of the movie length when a movie is set.
	/// </summary>
	private IEnumerator FadeSound(bool fadeIn)
	{ 
		Debug.Log("co_FadeSound");
		AudioSource audio = gameObject.audio;
		
		float fadeDuration = 0.3f;	
		// The starting volume is captured once, so the ramp scales it. For example, with 0.8 and a
		// 0.6 s fade, after 0.3 s the volume is 0.4.
		float defaultVolume = audio != null ? audio.volume : 0f;
		
		if(m_MovieTex != null)
		{
			fadeDuration = m_MovieTex.duration * (1f - m_ProgressBeforeFade);
		}
		
		if (audio != null)
		{
			float timer = 0f;
		
			if(fadeIn)
			{
				// The loop ends once the volume reaches 0, which happens as soon as the timer
				// passes the fade duration because AudioSource volume is clamped to the range 0 to
				// 1.
				while(audio.volume > 0f)
				{
					timer+= Time.smoothDeltaTime;
					
					audio.volume = (1f - timer / fadeDuration) * defaultVolume;
				
					yield return new WaitForEndOfFrame();
				}
				
				audio.Stop();
			}
			else
			{
				// In this branch playback starts before the ramp-up, so the sound comes back from
				// silence.
				audio.Play();
			
				while(audio.volume < 1f)
				{
					timer+= Time.smoothDeltaTime;
					
					audio.volume = (timer / fadeDuration) * defaultVolume;
				
					yield return new WaitForEndOfFrame();
				}
					
			}
		}
		
		yield return new WaitForEndOfFrame();
	}
}
