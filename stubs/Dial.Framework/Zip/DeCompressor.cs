// Stand-in for the maker's ZipDeCompressor library: zip a list of files into
// one archive (flat entry names) and unzip an archive into a directory, on SharpZipLib.
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace ZipDeCompressor
{
    public static class DeCompressor
    {
        public static bool CompressToFile(string zipFileName, List<string> files)
        {
            try
            {
                var directory = Path.GetDirectoryName(Path.GetFullPath(zipFileName));
                if (!string.IsNullOrEmpty(directory))
                    Directory.CreateDirectory(directory);

                using (var output = new ZipOutputStream(File.Create(zipFileName)))
                {
                    output.SetLevel(9);
                    var buffer = new byte[4096];
                    foreach (var file in files)
                    {
                        var info = new FileInfo(file);
                        var entry = new ZipEntry(ZipEntry.CleanName(info.Name))
                        {
                            DateTime = info.LastWriteTime,
                            Size = info.Length
                        };
                        output.PutNextEntry(entry);
                        using (var input = File.OpenRead(file))
                            StreamUtils.Copy(input, output, buffer);
                        output.CloseEntry();
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool DecompressToDirectory(string zipFileName, string directory, out List<string> files)
        {
            files = new List<string>();
            if (!File.Exists(zipFileName))
                return false;
            try
            {
                var root = Path.GetFullPath(directory);
                Directory.CreateDirectory(root);
                using (var stream = File.OpenRead(zipFileName))
                using (var zipFile = new ZipFile(stream))
                {
                    var buffer = new byte[4096];
                    foreach (ZipEntry entry in zipFile)
                    {
                        if (!entry.IsFile)
                            continue;
                        var target = Path.GetFullPath(Path.Combine(root, entry.Name.Replace('/', Path.DirectorySeparatorChar)));
                        if (!target.StartsWith(root, StringComparison.Ordinal))
                            continue; // entry would leave the target directory
                        var targetDirectory = Path.GetDirectoryName(target);
                        if (!string.IsNullOrEmpty(targetDirectory))
                            Directory.CreateDirectory(targetDirectory);
                        using (var input = zipFile.GetInputStream(entry))
                        using (var output = File.Create(target))
                            StreamUtils.Copy(input, output, buffer);
                        files.Add(target);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
