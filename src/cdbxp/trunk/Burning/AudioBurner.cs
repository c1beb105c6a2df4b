/*
 * Wraps StarBurnX's AudioBurner for one drive: the constructor binds the drive, AddFile hands each
 * track straight to the wrapped burner, and callers reach that burner through Burner to set the
 * speed, hook progress and start the burn.
 */
using System;
using RocketDivision.StarBurnX;

namespace CDBurnerXP.Burning
{
    /// <summary>
    /// Burns audio tracks as an audio CD.
    /// </summary>
    public class AudioBurner
    {
        /// <summary>
        /// The StarBurnX burner that writes the disc.
        /// </summary>
        private RocketDivision.StarBurnX.AudioBurner m_Burner = new RocketDivision.StarBurnX.AudioBurner();

        /// <summary>
        /// Creates an audio burner for the given drive.
        /// </summary>
        public AudioBurner(Drive drive)
        {
            m_Burner.Drive = drive;
        }

        /// <summary>
        /// Gets the StarBurnX burner, to set the speed and events and to burn.
        /// </summary>
        public RocketDivision.StarBurnX.AudioBurner Burner
        {
            get { return m_Burner; }
        }

        /// <summary>
        /// Adds a track. Throws a COMException if the burner can't take the file's format.
        /// </summary>
        /// <param name="file">The audio file.</param>
        public void AddFile(string file)
        {
            // There is no check here: whether the file is accepted, and the exception when it is
            // not, both come from the wrapped burner.
            m_Burner.AddFile(file);
        }
    }
}
