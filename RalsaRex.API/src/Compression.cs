/*
 * Copies directory trees and wraps zip creation and extraction from System.IO.Compression. The two
 * zip methods run the work on a pool thread. They report the outcome only as a text message
 * through the optional ProgressDelegate, because they return nothing a caller can await.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace RalsaRex.API
{
    public class Compression
    {
        public delegate void ProgressDelegate(string sMessage);
        /// <summary>
        /// Copies the files of sourceDirName into destDirName, creating the destination if needed.
        /// When copySubDirs is true it then recurses into each subdirectory; with false only the
        /// top level is copied. A missing source throws DirectoryNotFoundException before anything
        /// is created.
        /// </summary>
        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: "
                                                    + sourceDirName);
            }

            DirectoryInfo[] dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                // Overwrite is off, so an existing file of the same name throws IOException and
                // stops the copy partway.
                file.CopyTo(temppath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Being async void, this returns to the caller at the first await. Success, or any
        /// exception such as an existing sOutFile, is reported only through progress, which may be
        /// null.
        /// </summary>
        public static async void CompressDirectory(string sInDir, string sOutFile, ProgressDelegate progress)
        {
            try
            {
                await Task.Run(() => {
                    ZipFile.CreateFromDirectory(sInDir, sOutFile);
                });
                if (progress != null) progress("Compression complete: " + sOutFile);
            }
            catch (Exception ex)
            {
                if (progress != null) progress("Compression failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Works like CompressDirectory, but extracts into sDir; completion or failure reaches the
        /// caller only as a progress message.
        /// </summary>
        public static async void DecompressToDirectory(string sCompressedFile, string sDir, ProgressDelegate progress)
        {
            try
            {
                await Task.Run(() =>
                {
                    ZipFile.ExtractToDirectory(sCompressedFile, sDir);
                });
                if (progress != null) progress("Decompression complete: " + sDir);
            }
            catch (Exception ex)
            {
                if (progress != null) progress("Decompression failed: " + ex.Message);
            }
        }
    }
}
