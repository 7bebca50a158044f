/*
 * Extracts every file entry of a zip archive into temporary folders beside the archive and removes
 * them again on Dispose or finalization. DecompressToDirectory records the extracted paths in
 * DecompressedFiles, which Dispose walks to delete each file and its folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace Dial.Catalogues.SearchTableRx
{
    internal class ZipTempDecompressor : IDisposable
    {
        public List<string> DecompressedFiles { get; set; }

        public List<string> DecompressToDirectory(string zipFilePath)
        {
            if (File.Exists(zipFilePath) == false)
            {
                throw new ArgumentException("File not found");
            }

            var fileList = new List<string>();

            using (var stream = File.OpenRead(zipFilePath))
            {
                var zipFile = new ZipFile(stream);

                foreach (ZipEntry zipEntry in zipFile)
                {
                    // Directory entries are skipped; only file entries are written.
                    if (zipEntry.IsFile == false)
                    {
                        continue;
                    }

                    // Only the entry's file name is kept, so folder structure inside the archive
                    // is dropped.
                    string fileName = Path.GetFileName(zipEntry.Name);
                    var buffer = new byte[4096];
                    Stream zipStream = zipFile.GetInputStream(zipEntry);

                    if (fileName == null)
                    {
                        continue;
                    }

                    var fileInfo = new FileInfo(zipFilePath);

                    if (fileInfo.Directory == null)
                    {
                        continue;
                    }

                    // Each entry gets its own random-named folder, so entries with the same file
                    // name do not overwrite each other.
                    string entryDirectory = Path.Combine(fileInfo.Directory.ToString(), Path.GetRandomFileName());
                    Directory.CreateDirectory(entryDirectory);
                    string entryPath = Path.Combine(entryDirectory, fileName);
                    fileList.Add(entryPath);

                    using (FileStream entryStream = File.Create(entryPath))
                    {
                        StreamUtils.Copy(zipStream, entryStream, buffer);
                    }
                }
            }

            // Stored so Dispose knows what to delete; a second call replaces the list.
            DecompressedFiles = fileList;
            return fileList;
        }

        public void Dispose()
        {
            if (DecompressedFiles == null)
            {
                return;
            }

            foreach (string fileName in DecompressedFiles)
            {
                // Failures, such as an already deleted file or a folder that is not empty, are
                // ignored so the remaining files are still tried.
                try
                {
                    File.Delete(fileName);
                    Directory.Delete(Path.GetDirectoryName(fileName));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The finalizer runs the same cleanup when Dispose was never called.
        /// </summary>
        ~ZipTempDecompressor()
        {
            Dispose();
        }
    }
}
