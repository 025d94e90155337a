/*
 * Plays the failure or success WAV embedded in the executing assembly under a fixed resource name,
 * blocking the caller until the sound finishes.
 */
using System.IO;
using System.Media;
using System.Reflection;

namespace VelviBex.Utils
{
    public static class Media
    {
        public static void PlayErrorSound()
        {
            System.Media.SoundPlayer player = new System.Media.SoundPlayer();
            Stream soundStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("VelviBex.Resources.Sounds.failure.wav");
            player.Stream = soundStream;
            // PlaySync returns only after playback ends, so calling this on the UI thread freezes
            // it for the sound's length.
            player.PlaySync();
            player.Dispose();
        }

        public static void PlaySuccessSound()
        {
            System.Media.SoundPlayer player = new System.Media.SoundPlayer();
            Stream soundStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("VelviBex.Resources.Sounds.success.wav");
            player.Stream = soundStream;
            player.PlaySync();
            player.Dispose();
        }
    }
}
