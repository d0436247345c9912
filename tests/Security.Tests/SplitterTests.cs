/*
 * Integration tests that build real cabinets and installer packages with the gcab and wixl tools,
 * run the host's Main over them with the plug-in assembly, and compare the printed leaf paths.
 * Each test gets its own folder with a temp subfolder that TMPDIR points at, so whatever the
 * splitters unpack lands there and can be inspected. Dispose puts TMPDIR back, clears
 * BINSCOPE_TEMP_PATH and deletes the folder. The tests change process-wide environment variables
 * and the console, so they rely on tests not running in parallel.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.OBNORA.BinScope;
using Microsoft.OBNORA.BinScope.Plugins;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Runs the host stand-in over the plug-in assembly, on packages made with gcab and wixl.
    /// </summary>
    public class SplitterTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("splitter").FullName;
        /// <summary>
        /// systemTemp keeps TMPDIR's earlier value, which may be null, so Dispose can restore it.
        /// </summary>
        private readonly string temp, systemTemp = Environment.GetEnvironmentVariable("TMPDIR");

        /// <summary>
        /// The system temp path is moved into the test's folder, so the packages lie outside it
        /// and what the splitters unpack goes with the folder.
        /// </summary>
        public SplitterTests()
        {
            temp = Directory.CreateDirectory(Path.Combine(folder, "temp")).FullName + "/";
            Environment.SetEnvironmentVariable("TMPDIR", temp);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TMPDIR", systemTemp);
            Environment.SetEnvironmentVariable("BINSCOPE_TEMP_PATH", null);
            Directory.Delete(folder, true);
        }

        private static string[] Scan(params string[] paths)
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                // The first argument is the plug-in assembly's location and the rest are the
                // paths; Main must return 0 even when a package fails to split.
                Assert.Equal(0, BinScopeScanner.Main(new[] { typeof(FolderSplitter).Assembly.Location }.Concat(paths).ToArray()));
            }
            finally
            {
                Console.SetOut(console);
            }
            // The output is split on '\n' alone, the line ending that Console.WriteLine uses on
            // Linux.
            return output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }

        private static void Run(string directory, string program, params string[] arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, arguments) { WorkingDirectory = directory, RedirectStandardError = true };
            using (Process process = Process.Start(start))
            {
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                // On a non-zero exit, the tool's standard error text becomes the failure message.
                Assert.True(process.ExitCode == 0, error);
            }
        }

        /// <summary>Writes the files, each holding its own name, into a new folder.</summary>
        private string Source(params string[] files)
        {
            // A new GUID-named folder for each call keeps the sources of different packages apart.
            string source = Directory.CreateDirectory(Path.Combine(folder, "sources", Guid.NewGuid().ToString("N"))).FullName;
            foreach (string file in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(source, file)));
                // Each file's content is its own relative name, which makes its size differ from
                // file to file.
                File.WriteAllText(Path.Combine(source, file), file);
            }
            return source;
        }

        private static void Cab(string package, string source, params string[] files)
        {
            // gcab runs in the source folder, so the files are stored under their relative names;
            // -c creates the cabinet and -z compresses it.
            Run(source, "gcab", new[] { "-c", "-z", package }.Concat(files).ToArray());
        }

        /// <summary>Packs one file into the package's folder App.</summary>
        private static void Msi(string package, string source, string file)
        {
            // The WiX source places one file in the App folder under the root and embeds its
            // cabinet; Source is relative to the working directory.
            File.WriteAllText(Path.Combine(source, "p.wxs"), "<Wix xmlns='http://schemas.microsoft.com/wix/2006/wi'><Product Id='*' Name='T' Language='1033' " +
                "Version='1.0.0' Manufacturer='T' UpgradeCode='0a6f2a57-5cd1-4d5b-9d31-1f1d7b3e0c11'><Package Compressed='yes'/>" +
                "<Media Id='1' Cabinet='p.cab' EmbedCab='yes'/><Directory Id='TARGETDIR' Name='SourceDir'><Directory Id='App' Name='App'>" +
                "<Component Id='C' Guid='5b0cf0d4-8f0e-4a43-9a8c-6f8a7e4a2d11'><File Id='F' Name='" + file + "' Source='" + file + "'/></Component>" +
                "</Directory></Directory><Feature Id='All' Level='1'><ComponentRef Id='C'/></Feature></Product></Wix>");
            Run(source, "wixl", "-o", package, "p.wxs");
        }

        [Fact]
        public void FolderListsPackedFilesUnderTheirPackagesAndGoesOnPastAFailure()
        {
            // The scan folder is the parent of "deep", so the cabinet is reached only by walking
            // into a subfolder.
            string scan = Directory.CreateDirectory(Path.Combine(folder, "scan", "deep")).Parent.FullName;
            string cab = Path.Combine(scan, "deep", "x.cab");
            Cab(cab, Source("a.txt", "sub/b.txt"), "a.txt", "sub/b.txt");
            string msi = Path.Combine(scan, "p.msi");
            Msi(msi, Source("c.txt"), "c.txt");
            // The plain cab and the empty msi are not packages and should print as leaves, while
            // broken.msi is expected to fail in msiextract and print with its error.
            File.WriteAllText(Path.Combine(scan, "plain.cab"), "no cabinet");
            File.WriteAllText(Path.Combine(scan, "empty.msi"), "");
            File.WriteAllText(Path.Combine(scan, "broken.msi"), "no package");

            string[] lines = Scan(scan);

            // Packed files print under the package path plus "/", with the temp folder put back to
            // the package; the msi file keeps its App folder.
            Assert.Equal(new[] { cab + "/a.txt", cab + "/sub/b.txt", scan + "/empty.msi", msi + "/App/c.txt", scan + "/plain.cab" },
                lines.Where(l => !l.Contains("broken")).OrderBy(l => l, StringComparer.Ordinal));
            // The failed package prints with the error's first line, and the other lines show the
            // scan went on past it.
            Assert.StartsWith(scan + "/broken.msi: Malformed MSI file (", lines.Single(l => l.Contains("broken")));
        }

        [Fact]
        public void CabEntryOutsideItsFolderIsSkipped()
        {
            // gcab stores "ab/x" as "ab\x"; "../x" is then put in its place.
            string evil = "evil.txt";
            // The cabinet is built in the test folder itself, away from the temp folder that
            // TMPDIR points at.
            string cab = Path.Combine(folder, "z.cab");
            Cab(cab, Source("a.txt", "ab/" + evil), "a.txt", "ab/" + evil);
            byte[] bytes = File.ReadAllBytes(cab);
            // "ab\" and "../" are both three bytes, so the stored name becomes "../evil.txt"
            // without changing the entry's length.
            int at = Encoding.ASCII.GetString(bytes).IndexOf("ab\\" + evil, StringComparison.Ordinal);
            Encoding.ASCII.GetBytes("../").CopyTo(bytes, at);
            File.WriteAllBytes(cab, bytes);

            // Only a.txt is reported, and the escaping entry must not have been written beside the
            // unpack folder.
            Assert.Equal(new[] { cab + "/a.txt" }, Scan(cab));
            Assert.False(File.Exists(Path.Combine(temp, evil)));
        }

        [Fact]
        public void SameNameSameSizeCopyInsideIsDeleted()
        {
            foreach (string name in new[] { "copy.cab", "copy.msi" })
            {
                // The copy's size is set to the package's until the two agree.
                string source = Source(), package = Path.Combine(folder, name);
                // For example, the first pass writes 100 bytes and packs them; if the package
                // comes to length L, the next pass writes L bytes and packs again, until packing a
                // copy of length L gives a package of length L.
                for (long size = 100; size != (File.Exists(package) ? new FileInfo(package).Length : 0);)
                {
                    size = File.Exists(package) ? new FileInfo(package).Length : size;
                    File.WriteAllBytes(Path.Combine(source, name), new byte[size]);
                    if (name.EndsWith(".cab")) Cab(package, source, name); else Msi(package, source, name);
                }

                // A copy inside with the package's own name and size is expected to be dropped, so
                // nothing is printed.
                Assert.Empty(Scan(package));
            }
        }

        [Fact]
        public void EarlierCabFoldersAreCleanedUp()
        {
            string first = Path.Combine(folder, "1.cab"), second = Path.Combine(folder, "2.cab");
            Cab(first, Source("a.txt"), "a.txt");
            // The two cabinets hold the same file, so only their paths tell their unpack folders
            // apart.
            File.Copy(first, second);

            Assert.Equal(new[] { first + "/a.txt", second + "/a.txt" }, Scan(first, second));
            // Only the second cabinet's unpack folder remains, so the first one's is removed
            // before or while the next is made.
            Assert.EndsWith(Path.GetFileName(second), Assert.Single(Directory.GetDirectories(temp)));
        }

        [Fact]
        public void BinScopeTempPathMovesTheMsiFolder()
        {
            string msi = Path.Combine(folder, "p.msi");
            Msi(msi, Source("c.txt"), "c.txt");
            string moved = Directory.CreateDirectory(Path.Combine(folder, "moved")).FullName + "/";
            // BINSCOPE_TEMP_PATH is expected to move where the msi is unpacked, while the printed
            // path stays under the package.
            Environment.SetEnvironmentVariable("BINSCOPE_TEMP_PATH", moved);

            Assert.Equal(new[] { msi + "/App/c.txt" }, Scan(msi));
            // The remaining folder name is expected to end in a backslash and the package's base
            // name.
            Assert.EndsWith("\\p", Assert.Single(Directory.GetDirectories(moved)));
            // Nothing is left under TMPDIR, so the msi splitter used only the moved folder.
            Assert.Empty(Directory.GetDirectories(temp));
        }
    }
}
