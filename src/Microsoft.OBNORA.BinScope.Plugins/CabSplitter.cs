/*
 * Unpacks CAB archives into per-call temporary folders so their contents can be scanned as a
 * folder. CanSplit asks the compression engine whether the file is an archive. GetSubitems creates
 * a folder under the system temp path, records it in tempFolders, points the scanner's static path
 * replacement at it, unpacks through CabUnpackStreamContext and deletes any extracted copy of the
 * source cab. Cleanup deletes the recorded folders, both at the start of a call for a path outside
 * the temp path and from the finalizer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Deployment.Compression;
using Microsoft.Deployment.Compression.Cab;

namespace Microsoft.OBNORA.BinScope.Plugins
{
    class CabSplitter : ISplitter
    {
        /// <summary>
        /// One engine serves both the archive probe and the unpacking for this splitter's lifetime.
        /// </summary>
        private CabEngine cabEngine = new CabEngine();
        /// <summary>
        /// Extraction folders created by this instance and not yet deleted; Cleanup drops an entry
        /// only once its deletion succeeds.
        /// </summary>
        private List<string> tempFolders = new List<string>();

        #region ISplitter members

        public bool CanSplit(string path)
        {
            if (File.Exists(path))
            {
                // Opened read-only with FileShare.Read so other readers of the file are not
                // blocked, and closed before the result is returned.
                var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                bool isCab = cabEngine.IsArchive(fileStream);
                fileStream.Close();
                return isCab;

            }
            return false;
        }

        public IEnumerable<string> GetSubitems(string path)
        {
            // avoid creating too many temporary folders
            if (!path.StartsWith(Path.GetTempPath()))
            {
                // A path outside the temp folder means a fresh top-level item, so earlier
                // extractions are removed; items already inside an extraction folder leave their
                // parents in place.
                Cleanup(); // there was something else running before BinScope was used
            }

            string destinationFolder = String.Format(@"{0}\{1}\{2}\{3}\{4}", Path.GetTempPath(), "BinScope",
                                                     GetType().Name, DateTime.Now.ToFileTime(), Path.GetFileName(path));

            Directory.CreateDirectory(destinationFolder);
            tempFolders.Add(destinationFolder); // add it to the list of temp folders
            // This is a single static pair, so each call overwrites the previous one, e.g.
            // ...\a.cab\ under temp is paired with C:\in\a.cab\.
            BinScopeScanner.PathStringReplacement = new KeyValuePair<string, string>(destinationFolder + "\\",
                                                                                     path + @"\");


            var unpackerStreamContext = new CabUnpackStreamContext(path, destinationFolder);
            try
            {
                // The null second argument leaves the engine without a file filter.
                cabEngine.Unpack(unpackerStreamContext, null);
            }
            catch (OverflowException)
            {
                // Swallowed: the unpack still succeeds when this is thrown.
                Trace.WriteLine("An arithmetic overflow exception caught while trying to expand " + path);
            }
            catch (System.Resources.MissingManifestResourceException)
            {
                Trace.WriteLine("A MissingManifestResourceException (a WiX bug) is caught while looking at " + path);
                // The resource exception is logged and turned into an ApplicationException; the
                // folder already created stays in tempFolders for Cleanup.
                throw new ApplicationException("Malformed CAB file");
            }
            #region Split embedded CABs

            string[] embeddedCabs;
            try
            {
                // The search covers the whole extracted tree, including subfolders created for
                // stored paths.
                embeddedCabs = Directory.GetFiles(destinationFolder, "*.cab", SearchOption.AllDirectories);
                foreach (string embeddedCab in embeddedCabs)
                {
                    // Only files whose name equals the source cab's name, ignoring case, are
                    // candidates.
                    if (String.Compare(Path.GetFileName(path), Path.GetFileName(embeddedCab), true) == 0)
                    {
                        // embeddedCab is already a full path from GetFiles, so Path.Combine
                        // returns it unchanged.
                        string destinationFile = Path.Combine(destinationFolder, embeddedCab);
                        // Equal length is taken as sameness, so a same-named cab of a different
                        // size is kept and scanned.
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

            // Only the folder is returned; its contents are left for the caller to split further.
            return new string[] {destinationFolder};

        }

        #endregion

        #region Destructor (clean up)

        /// <summary>
        /// Deletes each recorded folder recursively; a folder whose deletion throws IOException or
        /// UnauthorizedAccessException stays in tempFolders, so a later Cleanup tries it again.
        /// </summary>
        private void Cleanup()
        {
            // Successes are removed after the loop because tempFolders cannot be changed while it
            // is enumerated.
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

        /// <summary>
        /// Destructor.
        /// Deletes all of the temporary directories we created.
        /// </summary>
        ~CabSplitter()
        {
            Cleanup();
        }
        #endregion
    }

    /// <summary>
    /// Implements the CabEngine streaming callback so we can use a different path.
    /// </summary>
    class CabUnpackStreamContext : IUnpackStreamContext
    {
        private string cabPath;
        private string destinationPath;

        /// <summary>
        /// Holds the source cab and destination folder that every stream callback uses.
        /// </summary>
        public CabUnpackStreamContext(string sourceCabPath, string destinationFolderPath)
        {
            cabPath = sourceCabPath;
            destinationPath = destinationFolderPath;
        }

        public Stream OpenArchiveReadStream(int archiveNumber, string archiveName, CompressionEngine engine)
        {
            // The archive number and name are ignored, so every read request opens the same single
            // cab file.
            return new FileStream(cabPath, FileMode.Open, FileAccess.Read);
        }

        public void CloseArchiveReadStream(int archiveNumber, string archiveName, Stream streamToClose)
        {
            streamToClose.Close();
        }

        public Stream OpenFileWriteStream(string path, long fileSize, DateTime lastWriteTime)
        {
            // we need to create these for cabs that have paths stored in them
            string destinationRoot = Path.GetFullPath(destinationPath).TrimEnd(Path.DirectorySeparatorChar) +
                                     Path.DirectorySeparatorChar;
            // Example: destinationPath C:\t\x with entry ..\y.dll resolves to C:\t\y.dll, which
            // lacks the prefix C:\t\x\; the trailing separator on the root also stops
            // C:\t\x2\y.dll from matching.
            string destinationFile = Path.GetFullPath(Path.Combine(destinationPath, path));
            if (!destinationFile.StartsWith(destinationRoot, StringComparison.OrdinalIgnoreCase))
            {
                // entries that resolve outside the destination folder are skipped
                return null;
            }
            string destinationFileFolder = Path.GetDirectoryName(destinationFile);
            // Entries with stored subpaths, such as bin\a.dll, need their folder created before
            // the file can be opened.
            if (!Directory.Exists(destinationFileFolder))
            {
                Directory.CreateDirectory(destinationFileFolder);
            }
            // Create truncates, so a later entry of the same path replaces an earlier one whole.
            return new FileStream(destinationFile, FileMode.Create, FileAccess.Write);
        }

        public void CloseFileWriteStream(string path, Stream streamToClose, System.IO.FileAttributes attributes,
                                         DateTime lastWriteTime)
        {
            // The attributes and last write time passed here are not applied to the written file.
            streamToClose.Close();
        }
    }
}
