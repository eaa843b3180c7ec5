/*
 * Declares the audio group categories and registers each group from Music through SFX with the
 * sound manager, passing null for each one.
 */
namespace JalbeVio.Sound
{
	public class SoundConfigBase : TalreVia
	{
		public enum EAudioGroup
		{
			None = -1,
			Music = 0,
			Ambient,
			AmbientFX,
			SFX,

			/// <summary>
			/// Count equals the number of real groups (4) and bounds the loop; None is never
			/// registered.
			/// </summary>
			Count
		}

		public virtual void InitSoundManager(SoundManager soundManager)
		{
			for (int i = 0; i < (int)EAudioGroup.Count; ++i)
			{
				soundManager.AddGroup((EAudioGroup)i, null);
			}
		}
	}
}
