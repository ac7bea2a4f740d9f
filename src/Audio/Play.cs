/*
 * Polls for one incoming audio message at a time, saves its bytes as a file in the directory from
 * FileProvider.CreateDir, and plays that file to the end on the calling thread. The message is
 * deleted once the file exists or when its name points outside that directory. While a file plays,
 * IsPlay is true.
 */
using System;
using System.IO;
using System.Threading;
using NAudio.Wave;
using Selector.Entity;

namespace Selector.Audio
{
    public static class Play
    {
        /// <summary>
        /// Set to true only for the span of the blocking playback in PlayFile().
        /// </summary>
        public static bool IsPlay = false;

        private static void PlayFile(string file)
        {
            using (var audioFile = new AudioFileReader(file))
            using (var outputDevice = new WaveOutEvent())
            {
                outputDevice.Init(audioFile);
                outputDevice.Play();
                // Blocks the caller, checking every 10 ms, until the device stops; only then are
                // the reader and device disposed.
                while (outputDevice.PlaybackState == PlaybackState.Playing)
                {
                    Thread.Sleep(10);
                }
            }
        }

        public static void PlayFile()
        {
            var response = MessageProvider.Get();
            if (response == null)
                return;

            var dir = FileProvider.CreateDir();
            var path = Path.Combine(dir, response.Name);
            if (!IsInsideDir(dir, path))
            {
                MessageProvider.Del();
                return;
            }

            FileProvider.Write(path, response.Content);

            // If the write left no file, the message is kept and nothing plays.
            if (!File.Exists(path))
                return;

            MessageProvider.Del();

            IsPlay = true;
            PlayFile(path);
            IsPlay = false;
        }

        private static bool IsInsideDir(string dir, string path)
        {
            // The trailing separator stops a sibling prefix from matching: with a dir of C:\a\b,
            // C:\a\bc\x.wav is rejected, while C:\a\b\x.wav passes.
            var fullDir = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                          + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(fullDir, StringComparison.OrdinalIgnoreCase);
        }
    }
}
