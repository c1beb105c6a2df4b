/*
 * Adapts the inherited StarBurnX UDFDataBurner to a folder-handle style of building a disc tree.
 * NewFolder registers a folder and returns its path as the handle. AddFileToFolder joins that
 * handle with a file name into the file's path on the disc. Nothing is written until the inherited
 * Burn runs.
 */
using System;
using RocketDivision.StarBurnX;

namespace CDBurnerXP.Burning
{
    /// <summary>
    /// Burns a tree of files and folders as a data disc.
    /// </summary>
    public class GenericDataBurner : UDFDataBurner
    {
        /// <summary>
        /// Creates a data burner for the given drive.
        /// </summary>
        public GenericDataBurner(Drive drive)
        {
            this.Drive = drive;
        }

        /// <summary>
        /// Creates a folder on the disc and returns it. An empty path or "\" is the root.
        /// </summary>
        /// <param name="folderOnDisc">The folder's path on the disc, such as \docs\2009.</param>
        public string NewFolder(string folderOnDisc)
        {
            AddFolder(folderOnDisc);
            // The handle is the path unchanged, trailing backslash included; AddFileToFolder trims
            // it.
            return folderOnDisc;
        }

        /// <summary>
        /// Puts a file into a folder on the disc.
        /// </summary>
        /// <param name="folder">A folder made by NewFolder.</param>
        /// <param name="file">The file to add.</param>
        /// <param name="name">The file's name on the disc.</param>
        public void AddFileToFolder(string folder, string file, string name)
        {
            // For example, folder "\docs\" and name "a.txt" give "\docs\a.txt". The root "\" trims
            // to "" and gives "\a.txt", and so does an empty folder.
            AddFile(file, folder.TrimEnd('\\') + "\\" + name);
        }
    }
}
