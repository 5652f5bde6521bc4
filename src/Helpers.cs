using System;
using System.Media;

namespace BobiPocketPC
{
	public class Helpers
	{
		[Flags]
		public enum PlaySoundFlags:int
			{	SND_SYNC		= 0x0000,
				SND_ASYNC		= 0x0001,
				SND_NOSTOP		= 0x0010,
				SND_FILENAME	= 0x00020000
			};

		/// <summary>
		/// Plays the WAV file named by pszSound; hmod is unused. SND_ASYNC returns at once, otherwise
		/// the call waits until the sound ends.
		/// </summary>
		public static void PlaySound(string pszSound, IntPtr hmod, PlaySoundFlags fdwSound)
		{	SoundPlayer Player = new SoundPlayer(pszSound);
			if ((fdwSound & PlaySoundFlags.SND_ASYNC) != 0)
				Player.Play();
			else
				Player.PlaySync();
		}
	}
}
