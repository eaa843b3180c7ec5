/*
 * Runs all sound playback as a singleton. Clip references map to resource paths, clips load
 * through AssetManager on first use and are cached, and each played clip becomes an AudioElement
 * tracked in a list, optionally inside an AudioGroup. Every Update first advances explicit
 * fade-ins and fade-outs, then applies clip-position fades and detects clips that ended on their
 * own, then compacts the lists. Elements leave a list by having their slot set to null, so no loop
 * shifts indices mid-iteration, and ClearLists removes the nulls at the end of the frame. Pausing
 * works per layer through PauseManager, and an application pause or focus loss pauses every
 * playing element.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using JalbeVio.Pause;
using JalbeVio.Asset;

namespace JalbeVio.Sound
{
	//=====================================
	/// <summary>
	/// Sound Manager. Allows you to play sounds.
	/// </summary>
	//=====================================
	public class SoundManager : ManagerBase<SoundManager>, IPausable
	{
		private const string c_Tag = "Sound";
		
		//================================
		// Instance
		//================================
		/// Use getInstance methods to access the single instance
		
		private SoundManager()
		{
		}
		
		public static TalreVia CreateInstance()
		{
			// An existing instance is returned as is, so repeated calls never build a second
			// manager.
			if(SingletonConstructor.ContainsInstance(typeof(SoundManager)))
				return SingletonConstructor.GetInstanceTable(typeof(SoundManager));
			
			// Outside the SingletonConstructor tables, this registers itself as the creator before
			// building the instance.
			if(SingletonConstructor.ContainsConstructor(typeof(SoundManager)) == false)
			{
				Logger.Log("Warning","SoundManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
				SingletonConstructor.PushCreatorTable(typeof(SoundManager), CreateInstance);
			}
				
			return new SoundManager();
		}
		
		//================================
		// Initialize / Update / Destroy
		//================================
		public override void Initialize()
		{
			base.Initialize();
			
			//create listener
			GameObject go = new GameObject("AudioListener");
			// The listener lives on a child of the manager's GameObject, placed at its origin.
			go.transform.parent = m_GameObject.transform;
			go.transform.localPosition = Vector3.zero;
			m_Listener = go.AddComponent<AudioListener>();
			go.AddComponent<AudioListenerInfoScript>();
			
			//get managers
			Singleton<AssetManager>.GetInstance(ref m_AssetManager);
			// m_PauseManager must be set before the first five PauseManager.ELayer values are
			// registered below and before Unregister runs in OnDestroy.
			Singleton<PauseManager>.GetInstance(ref m_PauseManager);
			Singleton<SaveManager>.GetInstance(ref m_SaveManager);
			
			//init volume
			m_MasterVolume = 1.0f;
			// MasterVolume maps directly onto the global AudioListener.volume.
			AudioListener.volume = m_MasterVolume;
			
			//pause
			for(int i=0 ; i<5 ; ++i)
				Register((PauseManager.ELayer)i);
		}
		
		public override void Update()
		{
			base.Update();
			
			// Explicit fades run before UpdateAudioElements, so an element whose fade finishes
			// this frame already has Fading cleared and gets its clip-position volume in the same
			// frame.
			UpdateFadeInNow ();
			UpdateFadeOutNow ();
			UpdateAudioElements();
			// ClearLists must come last, because Stop and the fade updates only null out slots and
			// the nulls are removed here.
			ClearLists();
		}
		
		void OnDestroy()
		{
			Unregister();
		}
		
		//================================
		// IPausable methods
		//================================
		public object[] Pause(object layer)
		{
			// The update loops check this flag, so every element on the layer gets no fade or
			// end-of-clip handling while it is set, even one that was not playing.
			if(m_PauseLayers.Contains(layer))
				m_PauseLayers[layer] = true;
			else
				m_PauseLayers.Add(layer,true);
			
			List<AudioElement> ret = new List<AudioElement>();
			for(int i=0 ; i<m_AudioElements.Count ; ++i)
			{
				AudioElement element = m_AudioElements[i];
				// Only elements tagged with this exact layer that are currently playing get
				// paused. They are returned so that Resume restarts just those and leaves stopped
				// ones stopped.
				if(element != null && element.PauseLayer != null && element.PauseLayer.Equals(layer)==true && element.IsPlaying)
				{
					element.Pause();
					ret.Add(element);
				}
			}
			
			// The list is wrapped as the single entry of the array, the shape Resume reads back.
			return new object[]{ret};
		}
		
		public void Register(object layer)
		{
			m_PauseManager.RegisterObject(this,layer);
		}
		
		public void Resume(object[] param, object layer)
		{
			if(m_PauseLayers.Contains(layer))
				m_PauseLayers[layer] = false;
			else
				m_PauseLayers.Add(layer,false);
			
			List<AudioElement> elems = null;
			// param[0] must be exactly a List<AudioElement>. Any other shape leaves elems null and
			// nothing restarts, though the layer is still marked unpaused above.
			if(param!=null && param.Length >= 1 && param[0].GetType() == typeof(List<AudioElement>))
				elems = ((List<AudioElement>)param[0]);
			
			if(elems != null)
			{
				for(int i=0 ; i<elems.Count ; ++i)
				{
					AudioElement element = elems[i];
					// The layer is checked again, since an element's PauseLayer may have changed
					// during the pause.
					if(element != null && element.PauseLayer != null && element.PauseLayer.Equals(layer))
						element.Play();
				}
			}
		}
		
		public void Unregister()
		{
			m_PauseManager.UnregisterObject(this);
		}
		
		//================================
		// Application focus events
		//================================
		private void OnApplicationPause(bool pauseStatus)
		{
			// When m_RunInBackground is true, both focus handlers return at once and nothing is
			// paused.
			if(m_RunInBackground) return;
			
			if(pauseStatus)
			{
				// A pause event and a focus loss can both arrive. The null check keeps the first
				// saved list, because a second PauseInternal would find everything already paused
				// and return an empty array.
				if(m_InternalPauseObjects == null)
					m_InternalPauseObjects = PauseInternal();
			}
			else
			{
				// Clearing the saved list lets the next pause or focus loss store a fresh one.
				ResumeInternal(m_InternalPauseObjects);
				m_InternalPauseObjects = null;
			}
		}
		
		private void OnApplicationFocus(bool focusStatus)
		{
			if(m_RunInBackground) return;
			
			if(!focusStatus)
			{
				if(m_InternalPauseObjects == null)
					m_InternalPauseObjects = PauseInternal();
			}
			else
			{
				ResumeInternal(m_InternalPauseObjects);
				m_InternalPauseObjects = null;
			}
		}
		
		//================================
		// Internal pause
		//================================
		private AudioElement[] PauseInternal()
		{
			// Unlike Pause(layer), this ignores pause layers and records no layer as paused.
			List<AudioElement> ret = new List<AudioElement>();
			for(int i=0 ; i<m_AudioElements.Count ; ++i)
			{
				AudioElement element = m_AudioElements[i];
				if(element != null && element.IsPlaying)
				{
					element.Pause();
					ret.Add(element);
				}
			}
			
			return ret.ToArray();
		}
		
		//================================
		// Internal resume
		//================================
		private void ResumeInternal(AudioElement[] elems)
		{
			if(elems != null && elems.Length >= 1)
			{
				for(int i=0 ; i<elems.Length ; ++i)
				{
					AudioElement element = elems[i];
					if(element != null) element.Play();
				}
			}
		}
		
		//================================
		// Accessors
		//================================
		public float MasterVolume
		{
			get {return m_MasterVolume;}
			set{ m_MasterVolume = value; AudioListener.volume = value;}
		}
		
		public AudioListener AudioListener
		{
			get { return m_Listener; }
		}
		
		public bool PlaySounds
		{
			get { return m_PlaySounds; }
			set { m_PlaySounds = value; }
		}
		
		//================================
		// Groups Methods
		//================================
		public void AddGroup(object reference, object pauseLayer = null)
		{
			// Hashtable.Add throws on a duplicate key, so each group reference can be added only
			// once.
			m_AudioGroups.Add(reference,new AudioGroup(reference, m_GameObject.transform,pauseLayer));
		}
		
		public AudioGroup GetAudioGroup(object reference)
		{
			// The Hashtable indexer yields null for an unknown reference, so this returns null
			// rather than throwing.
			return (AudioGroup)m_AudioGroups[reference];
		}
		
		//================================
		// Clips Methods
		//================================
		public void AddClipPath(object reference, string path)
		{
			m_AudioClipsPath.Add(reference,path);
		}
		
		public void LoadClip(object clipReference)
		{
			GetClip(clipReference);
		}
		
		public AudioClip GetClip(object clipReference)
		{
			if(clipReference == null)
			{
				Logger.Log("Error","Clip reference null.");
				return null;
			}
			
			// A reference that was never loaded reads as null from the cache, which sends it down
			// the load path.
			AudioClip ret = (AudioClip)m_AudioClips[clipReference];
			
			if(ret == null)
			{
				object path = m_AudioClipsPath[clipReference];
				
				if(path == null)
				{
					Logger.Log("Error","The reference you gave \"" + clipReference + "\" does not match any clip.");
					return null;
				}
				
				// The result is stored even when null, so a missing resource is retried on every
				// call.
				ret = m_AssetManager.LoadResource<AudioClip>((string)path);
				m_AudioClips[clipReference] = ret;
			}
			
			if(ret == null)
			{
				Logger.Log("Error","This audio clip does not exist");
				return null;
			}
			
			return ret;
		}
		
		/// <summary>
		/// Same lookup and caching as GetClip, but failures return null without logging.
		/// </summary>
		public AudioClip GetClipNoLog(object clipReference)
		{
			if(clipReference == null) return null;
			
			AudioClip ret = (AudioClip)m_AudioClips[clipReference];
			
			if(ret == null)
			{
				object path = m_AudioClipsPath[clipReference];
				
				if(path == null) return null;
				
				ret = m_AssetManager.LoadResource<AudioClip>((string)path);
				m_AudioClips[clipReference] = ret;
			}
			
			if(ret == null) return null;
			
			return ret;
		}
		
		//================================
		// Play Methods
		//================================
		public AudioElement GetExistingAudioElement(AudioSource source)
		{
			// A linear search by source that skips the null slots left by Stop.
			for(int i = 0; i < m_AudioElements.Count ; ++i)
			{
				if(m_AudioElements[i] != null && m_AudioElements[i].Source == source)
				{
					return m_AudioElements[i];
				}
			}
			
			return null;
		}
		
		public AudioElement GetNewAudioElement(object clipReference)
		{
			return GetNewAudioElement (clipReference, null, null);
		}
		
		public AudioElement GetNewAudioElement(object clipReference, object groupReference, object layer)
		{
			// Elements start with zero fade durations in both branches, and the Play overloads set
			// the real values afterwards.
			AudioClip clip = GetClip(clipReference);
			if(clip == null)
				return null;
			
			AudioElement elem = null;
			
			if(groupReference != null)
			{
				AudioGroup group = (AudioGroup)m_AudioGroups[groupReference];
				// With a group, the given layer is used as is, even when null, instead of the
				// group's own pause layer.
				elem = new AudioElement(group, clip, 0, 0, layer);
			}
			else
			{
				elem = new AudioElement(clip, 0, 0, layer);
			}
			
			// Every new element is tracked, whether or not it ever plays.
			m_AudioElements.Add(elem);
			
			return elem;
		}
		
		public AudioElement Play(object clipReference, object groupReference, object layer, float volume, float fadeIn, float fadeOut, float pitch, int priority, bool loop, bool unloadClipOnStop, bool destroySourceOnStop)
		{
			AudioElement source = GetNewAudioElement(clipReference, groupReference, layer);
			if(source == null)
			{
				Logger.Log("Error","Can't play this element");
				return null;
			}
			
			source.FadeInDuration = fadeIn;
			source.FadeOutDuration = fadeOut;
			source.UnloadClipOnStop = unloadClipOnStop;
			source.DestroySourceOnStop = destroySourceOnStop;
			source.Volume = volume;
			source.Loop = loop;
			source.Pitch = pitch;
			source.Priority = priority;
			
			// With PlaySounds off, the element is still created, configured and tracked but not
			// started. Because WasPlaying stays false, the end check never stops it.
			if(m_PlaySounds)
			{
				source.Play();
				
				string log = "Play";
				
				if(source.Clip != null) log += " - Clip: '" + source.Clip.name + "'";
				if(source.Group != null) log += " - Group: '" + source.Group.ToString() + "'";
				
				Logger.Log(c_Tag,log);
			}
			
			return source;
		}
		
		public AudioElement Play(object clipReference, object groupReference, object layer, float fadeIn, float fadeOut, bool loop, bool unloadClipOnStop, bool destroySourceOnStop)
		{
			// Volume defaults to the group's volume, or to 1 with no group, and pitch 1 and
			// priority 128 fill in the rest.
			AudioGroup group = groupReference != null ? (AudioGroup)m_AudioGroups[groupReference] : null;
			float vol = 1;
			if(group != null) vol = group.Volume;
			return Play(clipReference,groupReference,layer,vol,fadeIn,fadeOut,1,128,loop, unloadClipOnStop, destroySourceOnStop);
		}
		
		/// <summary>
		/// Pitch and priority can be passed here, and destroySourceOnStop defaults to true, so a
		/// one-shot call destroys its GameObject once the clip ends.
		/// </summary>
		public AudioElement Play(object clipReference, object groupReference, object layer, float fadeIn = 0f, float fadeOut = 0f, float pitch = 1f, int priority = 128, bool loop = false, bool unloadClipOnStop = false, bool destroySourceOnStop = true)
		{
			AudioGroup group = groupReference != null ? (AudioGroup)m_AudioGroups[groupReference] : null;
			float vol = 1;
			if(group != null) vol = group.Volume;
			return Play(clipReference,groupReference,layer,vol,fadeIn,fadeOut,pitch,priority,loop,unloadClipOnStop,destroySourceOnStop);
		}
		
		/// <summary>
		/// Reconfigures an existing element before replaying it. The fade durations set here also
		/// reset MustFadeIn and MustFadeOut.
		/// </summary>
		public void Play(AudioElement element, float volume, float fadeIn, float fadeOut, float pitch, int priority, bool loop, bool unloadClipOnStop, bool destroySourceOnStop)
		{
			if(element == null)
				return;
			
			element.FadeInDuration = fadeIn;
			element.FadeOutDuration = fadeOut;
			element.UnloadClipOnStop = unloadClipOnStop;
			element.DestroySourceOnStop = destroySourceOnStop;
			element.Volume = volume;
			element.Loop = loop;
			element.Pitch = pitch;
			element.Priority = priority;
			
			if(m_PlaySounds)
			{
				element.Play();
				
				string log = "Play";
				
				if(element.Clip != null) log += " - Clip: '" + element.Clip.name + "'";
				if(element.Group != null) log += " - Group: '" + element.Group.ToString() + "'";
				
				Logger.Log(c_Tag,log);
			}
		}
		
		public void Play(AudioElement element, float fadeIn = 0f, float fadeOut = 0f, bool loop = false, bool unloadClipOnStop = false, bool destroySourceOnStop = true)
		{
			AudioGroup group = element.Group;
			float vol = 1;
			if(group != null) vol = group.Volume;
			Play(element,vol,fadeIn,fadeOut,1,128,loop, unloadClipOnStop, destroySourceOnStop);
		}
		
		//================================
		// Stop Methods
		//================================
		public void Stop(AudioElement element)
		{
			if(!(TalreVia)element) return;
			
			int tempIndex;
			
			// The element leaves the tracking list by having its slot nulled, because this can run
			// from inside UpdateAudioElements's loop over that list.
			if(element.DestroySourceOnStop)
			{
				tempIndex = m_AudioElements.IndexOf(element);
				
				// If the element is not in the list, the method returns before the source is
				// stopped.
				if(tempIndex < 0 || tempIndex >= m_AudioElements.Count) return;
				
				m_AudioElements[tempIndex] = null;
				
				if(element.Group != null)
					element.Group.RemoveElement(element);
			}
			
			element.Stop();
			
			string log = "Stop";
			
			if(element.Clip != null) log += " - Clip: '" + element.Clip.name + "'";
			if(element.Group != null) log += " - Group: '" + element.Group.ToString() + "'";
			
			Logger.Log(c_Tag,log);
			
			// Keys are collected first because a Hashtable cannot change while its keys are
			// enumerated. Every reference sharing this clip is dropped, so the next GetClip for
			// any of them loads it again.
			if(element.UnloadClipOnStop)
			{
				List<object> remove = new List<object>();
				foreach(object key in m_AudioClips.Keys)
				{
					if(m_AudioClips[key] == element.Clip)
						remove.Add(key);
				}
				
				for(int i=0 ; i<remove.Count ; ++i)
					m_AudioClips.Remove(remove[i]);
				
				// The element is kept but left without a clip, and with a group its object moves
				// under EmptyRoot.
				element.Clip = null;
				
				if(element.Group != null)
					element.GameObject.transform.parent = element.Group.EmptyRoot;
			}
		}
		
		public void StopLoop(AudioElement element)
		{
			// This only turns looping off. The current pass plays to its end, and then the end
			// check in UpdateAudioElements stops the element.
			element.Loop = false;
		}
		
		//================================
		// Fade Methods
		//================================
		public void FadeIn(AudioElement element, float fadeInDuration)
		{
			// Any pending fade-out for this element is cancelled by nulling its slot, so only the
			// newest fade drives the volume.
			int outIndex = -1;
			outIndex = m_MustFadeOut.IndexOf(element);
			
			//prevent fade when already fading out
			if(outIndex != -1)
				m_MustFadeOut[outIndex] = null;
			
			m_MustFadeIn.Add(element);
			// FadeTimer restarts from zero, and FadeOnceDuration replaces the element's
			// FadeInDuration for this fade only.
			element.FadeTimer = 0;
			element.FadeOnceDuration = fadeInDuration;
			element.Fading = true;
			
			string log = "FadeIn";
			
			if(element.Clip != null) log += " - Clip: '" + element.Clip.name + "'";
			if(element.Group != null) log += " - Group: '" + element.Group.ToString() + "'";
			
			Logger.Log(c_Tag,log);
		}
		
		public void FadeOut(AudioElement element, float fadeOutDuration)
		{
			int inIndex = -1;
			inIndex = m_MustFadeIn.IndexOf(element);
			
			//prevent fade when already fading in
			if(inIndex != -1)
				m_MustFadeIn[inIndex] = null;
			
			// Once this fade completes, UpdateFadeOutNow stops the element.
			m_MustFadeOut.Add(element);
			element.FadeTimer = 0;
			element.FadeOnceDuration = fadeOutDuration;
			element.Fading = true;
			
			string log = "FadeOut";
			
			if(element.Clip != null) log += " - Clip: '" + element.Clip.name + "'";
			if(element.Group != null) log += " - Group: '" + element.Group.ToString() + "'";
			
			Logger.Log(c_Tag,log);
		}
		
		//================================
		// Internal
		//================================
		private void UpdateAudioElements()
		{
			for(int i=0 ; i<m_AudioElements.Count ; ++i)
			{
				AudioElement element = m_AudioElements[i];
				
				// Source == null uses Unity's equality, so an element whose GameObject was
				// destroyed is skipped.
				if(element == null || element.Source == null) continue;
				
				// Elements on a paused layer get no volume update and no end check until Resume
				// clears the flag.
				if(element.PauseLayer != null && m_PauseLayers.Contains(element.PauseLayer) && (bool)m_PauseLayers[element.PauseLayer]) continue;
				
				if(!element.Fading && element.Clip != null)
				{
					// Fade-out is tested first, so it wins where the two windows overlap. For
					// example, a 3 s clip with 2 s fades at Time 1.5 is past 3 − 2 = 1 and fades
					// out.
					if(element.MustFadeOut && element.Time >= element.Clip.length - element.FadeOutDuration)
					{
						// Maps the last FadeOutDuration seconds onto 0..1. A 10 s clip with a 2 s
						// fade-out at Time 9 gives (9 − 8) × 0.5 = 0.5, half of Volume.
						float fadeOutTimer = (element.Time - (element.Clip.length - element.FadeOutDuration)) * (1.0f/element.FadeOutDuration);
						element.SourceVolume = Mathf.Lerp(element.Volume,0,fadeOutTimer);
					}
					else if(element.MustFadeIn && element.Time <= element.FadeInDuration)
					{
						// With a 2 s fade-in at Time 0.5, this gives 0.25, a quarter of Volume.
						float fadeInTimer = element.Time * (1.0f/element.FadeInDuration);
						element.SourceVolume = Mathf.Lerp(0,element.Volume,fadeInTimer);
					}
					else
					{
						// Outside any fade window, the source is reset to Volume each frame, so a
						// Volume change takes effect on the next Update.
						element.SourceVolume = element.Volume;
					}
				}
				
				// A source that finished on its own is not playing and has its time back at 0,
				// while a paused one keeps its position. That difference lets this stop only
				// finished elements.
				if(element.WasPlaying && !element.IsPlaying && element.Time == 0)
				{
					Stop(element);
				}
			}
		}
		
		private void UpdateFadeInNow()
		{
			for(int i=0 ; i<m_MustFadeIn.Count ; ++i)
			{
				AudioElement element = m_MustFadeIn[i];
				
				if(element == null) continue;
				
				if(element.PauseLayer != null && m_PauseLayers.Contains(element.PauseLayer) && (bool)m_PauseLayers[element.PauseLayer]) continue;
				
				element.FadeTimer += Time.deltaTime;
				// Mathf.Lerp clamps the fraction to 0..1. With FadeOnceDuration 2 and 0.5 s
				// elapsed, the volume is a quarter of Volume.
				float fadeTimer = element.FadeTimer * (1.0f/element.FadeOnceDuration);
				element.SourceVolume = Mathf.Lerp(0,element.Volume,fadeTimer);
				
				// On completion, the slot is nulled rather than removed to keep the loop's indices
				// valid, and the volume snaps to the exact target.
				if(element.FadeTimer >= element.FadeOnceDuration)
				{
					m_MustFadeIn[i] = null;
					element.FadeTimer = 0;
					element.Fading = false;
					element.SourceVolume = element.Volume;
				}
			}
		}
		
		private void UpdateFadeOutNow()
		{
			for(int i=0 ; i<m_MustFadeOut.Count ; ++i)
			{
				AudioElement element = m_MustFadeOut[i];
				
				if(element == null) continue;
				
				if(element.PauseLayer != null && m_PauseLayers.Contains(element.PauseLayer) && (bool)m_PauseLayers[element.PauseLayer]) continue;
				
				element.FadeTimer += Time.deltaTime;
				float fadeTimer = element.FadeTimer * (1.0f/element.FadeOnceDuration);
				// The fade runs from the element's Volume, not from its current source volume.
				element.SourceVolume = Mathf.Lerp(element.Volume,0,fadeTimer);
				
				if(element.FadeTimer >= element.FadeOnceDuration)
				{
					m_MustFadeOut[i] = null;
					element.FadeTimer = 0;
					element.Fading = false;
					// The element's own Stop is called, not the manager's, so the element stays in
					// m_AudioElements and its clip is not unloaded here.
					element.SourceVolume = 0;
					element.Stop();
				}
			}
		}
		
		private void ClearLists()
		{
			// The lists are walked backwards so that RemoveAt does not skip the entry after each
			// removed null.
			for(int i=m_AudioElements.Count-1 ; i >= 0 ; --i)
			{
				if(m_AudioElements[i] == null)
					m_AudioElements.RemoveAt(i);
			}
			
			for(int i=m_MustFadeIn.Count-1 ; i >= 0 ; --i)
			{
				if(m_MustFadeIn[i] == null)
					m_MustFadeIn.RemoveAt(i);
			}
			
			for(int i=m_MustFadeOut.Count-1 ; i >= 0 ; --i)
			{
				if(m_MustFadeOut[i] == null)
					m_MustFadeOut.RemoveAt(i);
			}
		}
		
		//================================
		// Members
		//================================
		private AssetManager m_AssetManager;
		private SaveManager m_SaveManager;
		private PauseManager m_PauseManager;
		
		/// <summary>
		/// Slots may hold null between a removal and the next ClearLists.
		/// </summary>
		private List<AudioElement> m_AudioElements = new List<AudioElement>();
		private List<AudioElement> m_MustFadeIn = new List<AudioElement>();
		private List<AudioElement> m_MustFadeOut = new List<AudioElement>();
		
		/// <summary>
		/// m_AudioClips caches loaded clips and m_AudioClipsPath maps the same references to
		/// resource paths. Both are keyed by whatever object callers use as a reference.
		/// </summary>
		private Hashtable m_AudioClips = new Hashtable();
		private Hashtable m_AudioGroups = new Hashtable();
		private Hashtable m_AudioClipsPath = new Hashtable();
		
		private AudioListener m_Listener;
		
		private float m_MasterVolume = 1.0f;
		
		/// <summary>
		/// Maps a pause layer to a boxed bool, and a missing key counts as not paused.
		/// </summary>
		private Hashtable m_PauseLayers = new Hashtable();
		
		private bool m_RunInBackground;
		
		/// <summary>
		/// Non-null only between an application pause or focus loss and the matching resume.
		/// </summary>
		private AudioElement[] m_InternalPauseObjects;
		
		private bool m_PlaySounds = true;
	}
}
