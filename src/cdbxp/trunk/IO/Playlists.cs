/*
 * Decides from the file extension alone, ignoring case, whether a file is one that
 * CrossfadingAudioConverter can decode.
 */
using System;
using System.IO;

namespace CDBurnerXP.IO
{
    /// <summary>
    /// Tells which files are audio tracks.
    /// </summary>
    public static class Playlists
    {
        /// <summary>
        /// Checks if a file is in a format that the audio converter reads (WAV or MP3).
        /// </summary>
        /// <param name="file">The file's path.</param>
        public static bool IsAudioFile(string file)
        {
            // Path.GetExtension keeps the dot and gives an empty string for a name without one,
            // which matches neither extension.
            string extension = Path.GetExtension(file).ToLowerInvariant();
            return extension == ".wav" || extension == ".mp3";
        }
    }
}
