// Stand-in for Microsoft.Deployment.WindowsInstaller and its Package part: the package's files
// are extracted by Debian's msiextract (package msitools).
namespace Microsoft.Deployment.WindowsInstaller
{
    public enum DatabaseOpenMode
    {
        ReadOnly
    }
}

namespace Microsoft.Deployment.WindowsInstaller.Package
{
    public class InstallPackage
    {
        private string packagePath;

        public InstallPackage(string packagePath, DatabaseOpenMode openMode)
        {
            this.packagePath = packagePath;
        }

        /// <summary>
        /// The folder that ExtractFiles writes the package's files to.
        /// </summary>
        public string WorkingDirectory { get; set; }

        /// <summary>
        /// Extracts every file of the package under WorkingDirectory, in the package's folder tree.
        /// A package that msiextract can't read throws.
        /// </summary>
        public void ExtractFiles()
        {
            // msiextract exits with 0 on a bad package too, and tells of it on standard error.
            Tool.Run(true, "msiextract", "--directory", this.WorkingDirectory, this.packagePath);
        }

        /// <summary>
        /// Nothing is held open between calls, so there is nothing to release.
        /// </summary>
        public void Close()
        {
        }
    }
}
