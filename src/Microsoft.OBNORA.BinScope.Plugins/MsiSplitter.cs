/*
 * Extracts the files of MSI packages into per-call temporary folders for scanning. The constructor
 * takes the temp root from BINSCOPE_TEMP_PATH, or else the system temp path. GetSubitems creates
 * and records a folder under that root, updates the scanner's static path replacement, extracts
 * the package there with InstallPackage, and removes any WITEMP folder and any extracted copy of
 * the source msi. Recorded folders are deleted by Cleanup at the start of a call for a path
 * outside the root and from the finalizer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Deployment.WindowsInstaller.Package;

namespace Microsoft.OBNORA.BinScope.Plugins
{
    class MsiSplitter : ISplitter
    {

        /// <summary>
        /// This is the root for extraction folders and also the prefix that marks a path as already
        /// extracted.
        /// </summary>
        private string tempPath;
        /// <summary>
        /// Extraction folders still waiting for Cleanup to delete them.
        /// </summary>
        private List<string> tempFolders = new List<string>();

        public MsiSplitter()
        {
            tempPath = Environment.GetEnvironmentVariable("BINSCOPE_TEMP_PATH");
            if (tempPath == null)
            {
                tempPath = Path.GetTempPath();
            }
        }

        #region ISplitter members

        public bool CanSplit(string path)
        {
            // The extension test ignores case, so setup.MSI qualifies, and zero-byte files are
            // rejected before any open is tried.
            if (File.Exists(path) && path.EndsWith(".msi", StringComparison.InvariantCultureIgnoreCase))
            {
                var fi = new FileInfo(path);
                if (fi.Length > 0)
                {
                    return true;
                }
            }
            return false;
        }

        public IEnumerable<string> GetSubitems(string path)
        {
            // avoid creating too many temporary folders
            if (!path.StartsWith(tempPath))
            {
                // A path outside tempPath is a new top-level item, so older extractions are
                // deleted, while nested items under tempPath leave them intact.
                Cleanup(); // there was something else running before this splitter was used
            }

            string destinationFolder = String.Format(@"{0}\{1}\{2}\{3}\{4}", tempPath, "BnSc",
                                                     GetType().Name, DateTime.Now.ToFileTime(),
                                                     Path.GetFileNameWithoutExtension(path));

            Directory.CreateDirectory(destinationFolder);
            tempFolders.Add(destinationFolder); // add it to the list of temp folders
            // Overwrites the single static replacement pair, mapping the extraction prefix back to
            // the source path.
            BinScopeScanner.PathStringReplacement = new KeyValuePair<string, string>(destinationFolder + "\\",
                                                                                     path + @"\");

            #region Extract Files

            // Declared outside the try so that finally can close whatever was opened.
            InstallPackage package = null;
            try
            {
                package = new InstallPackage(path, DatabaseOpenMode.ReadOnly);
                package.WorkingDirectory = destinationFolder;
                package.ExtractFiles();
            }
            catch (Exception e)
            {
                // MSI validation and ICE runner plugins would throw errors
                // if the MSI cannot be opened using InstallPackage class
                throw new ApplicationException(String.Format("Malformed MSI file ({0})", e.Message), e);
            }
            finally
            {
                // package is still null when the constructor threw, so only an opened package is
                // closed, and this runs before the wrapped exception leaves.
                if (package != null)
                {
                    package.Close();
                }
            }

            #region Delete WITEMP folder if exists
            try
            {
                // A WITEMP folder left inside the extraction is removed so it is not scanned along
                // with the package files.
                string witFolder = String.Format(@"{0}\WITEMP", destinationFolder);
                if (Directory.Exists(witFolder))
                {
                    Directory.Delete(witFolder, true);
                }
            }
            catch (Exception)
            {
                // No issues if we are not able to delete.
            }
            #endregion
            #endregion

            #region Split embedded MSIs

            string[] embeddedMsis;
            try
            {
                embeddedMsis = Directory.GetFiles(destinationFolder, "*.msi", SearchOption.AllDirectories);
                foreach (string embeddedMsi in embeddedMsis)
                {
                    // Same check as the cab splitter: an extracted msi that matches the source by
                    // case-insensitive name and by size is deleted.
                    if (String.Compare(Path.GetFileName(path), Path.GetFileName(embeddedMsi), true) == 0)
                    {
                        string destinationFile = Path.Combine(destinationFolder, embeddedMsi);
                        if (new FileInfo(path).Length == new FileInfo(destinationFile).Length)
                        {
                            // we've just extracted an identical file which name was the same as the source
                            // delete it to avoid scanning it twice
                            File.Delete(destinationFile);
                        }
                    }
                }
            }
            catch (IOException)
            {
            }

            #endregion

            // Returns only the extraction folder, which stays recorded until Cleanup deletes it.
            return new string[] {destinationFolder};
        }

        #endregion

        #region Destructor (clean up)

        private void Cleanup()
        {
            // Folders whose deletion throws stay recorded for a later attempt.
            var removedTempFolders = new List<string>();

            foreach (string tf in tempFolders)
            {
                try
                {
                    Directory.Delete(tf, true);
                    removedTempFolders.Add(tf);
                }
                catch (IOException)
                {
                    removedTempFolders.Remove(tf);
                }
                catch (UnauthorizedAccessException)
                {
                    removedTempFolders.Remove(tf);
                }
            }

            foreach (string removedTempFolder in removedTempFolders)
            {
                tempFolders.Remove(removedTempFolder);
            }
        }

        ~MsiSplitter()
        {
            // Deletes the recorded extraction folders when the splitter is finalized.
            Cleanup();
        }
        #endregion
    }
}
