/*
 * Holds the folder for temporary files, which starts as the system temp path and which Load can
 * replace from the user's settings XML; CrossfadingAudioConverter reads it through TempFolder when
 * it builds the paths of its output files.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace CDBurnerXP
{
    /// <summary>
    /// The user's settings, read from CDBurnerXP/settings.xml in the application data folder.
    /// </summary>
    public static class ApplicationSettings
    {
        /// <summary>
        /// The folder for temporary files.
        /// </summary>
        private static string m_TempFolder = Path.GetTempPath();

        /// <summary>
        /// Gets the folder where converted audio files are written. Defaults to the system's temp folder.
        /// </summary>
        public static string TempFolder
        {
            get { return m_TempFolder; }
        }

        /// <summary>
        /// Reads the user's settings file, if there is one: &lt;settings&gt;&lt;TempFolder&gt;path&lt;/TempFolder&gt;&lt;/settings&gt;.
        /// </summary>
        public static void Load()
        {
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CDBurnerXP", "settings.xml");
            if (!File.Exists(file)) return;
            // The root's name is not checked, and only a direct child named TempFolder is read.
            // Malformed XML makes XDocument.Load throw out of Load.
            XElement tempFolder = XDocument.Load(file).Root.Element("TempFolder");
            // The element's text replaces the default as it stands; a settings file without the
            // element keeps the system temp path.
            if (tempFolder != null) m_TempFolder = tempFolder.Value;
        }
    }
}
