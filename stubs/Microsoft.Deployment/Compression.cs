// Stand-in for Microsoft.Deployment.Compression and Microsoft.Deployment.Compression.Cab: the
// cabinet is decompressed by Debian's gcab, and each entry is written through the caller's context.
namespace Microsoft.Deployment.Compression
{
    using System;
    using System.IO;

    public abstract class CompressionEngine
    {
    }

    /// <summary>
    /// Gives the engine the archive to read and the streams that unpacked entries are written to.
    /// </summary>
    public interface IUnpackStreamContext
    {
        Stream OpenArchiveReadStream(int archiveNumber, string archiveName, CompressionEngine engine);

        void CloseArchiveReadStream(int archiveNumber, string archiveName, Stream stream);

        /// <summary>Returns null to skip the entry.</summary>
        Stream OpenFileWriteStream(string path, long fileSize, DateTime lastWriteTime);

        void CloseFileWriteStream(string path, Stream stream, FileAttributes attributes, DateTime lastWriteTime);
    }
}

namespace Microsoft.Deployment.Compression.Cab
{
    using System;
    using System.Globalization;
    using System.IO;

    public class CabEngine : CompressionEngine
    {
        /// <summary>
        /// True when the stream, from its current position, starts with the cabinet signature "MSCF".
        /// </summary>
        public bool IsArchive(Stream stream)
        {
            byte[] signature = new byte[4];
            long position = stream.Position;
            int read = stream.ReadAtLeast(signature, signature.Length, false);
            stream.Position = position;
            return read == signature.Length && signature[0] == 'M' && signature[1] == 'S' && signature[2] == 'C' && signature[3] == 'F';
        }

        /// <summary>
        /// Unpacks every entry that the filter (or a null filter) accepts, under its stored name.
        /// </summary>
        public void Unpack(IUnpackStreamContext streamContext, Predicate<string> fileFilter)
        {
            DirectoryInfo work = Directory.CreateTempSubdirectory("cab");
            try
            {
                string archive = Path.Combine(work.FullName, "archive.cab");
                string files = Path.Combine(work.FullName, "files") + Path.DirectorySeparatorChar;
                Stream archiveStream = streamContext.OpenArchiveReadStream(0, String.Empty, this);
                using (FileStream copy = File.Create(archive))
                {
                    archiveStream.CopyTo(copy);
                }
                streamContext.CloseArchiveReadStream(0, String.Empty, archiveStream);

                string listing = Tool.Run(false, "gcab", "--list-details", archive);
                Directory.CreateDirectory(files);
                Tool.Run(false, "gcab", "--extract", "--directory", files, archive);

                // Each line is "name size date time attributes"; the name may hold spaces.
                foreach (string line in listing.Split('\n', StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] fields = line.Split(' ');
                    int count = fields.Length;
                    string name = String.Join(" ", fields, 0, count - 4);
                    long size = Int64.Parse(fields[count - 4], CultureInfo.InvariantCulture);
                    DateTime lastWriteTime = DateTime.Parse(fields[count - 3] + " " + fields[count - 2], CultureInfo.InvariantCulture);
                    FileAttributes attributes = (FileAttributes)Convert.ToInt32(fields[count - 1], 16);
                    if (fileFilter != null && !fileFilter(name))
                    {
                        continue;
                    }

                    Stream output = streamContext.OpenFileWriteStream(name, size, lastWriteTime);
                    if (output == null)
                    {
                        continue;
                    }

                    // gcab writes a stored "a\b" as a/b under the folder given.
                    string source = Path.GetFullPath(Path.Combine(files, name.Replace('\\', '/')));
                    if (!source.StartsWith(files, StringComparison.Ordinal) || !File.Exists(source))
                    {
                        throw new InvalidDataException(name + " was not unpacked");
                    }
                    using (FileStream input = File.OpenRead(source))
                    {
                        input.CopyTo(output);
                    }
                    streamContext.CloseFileWriteStream(name, output, attributes, lastWriteTime);
                }
            }
            finally
            {
                work.Delete(true);
            }
        }
    }
}
