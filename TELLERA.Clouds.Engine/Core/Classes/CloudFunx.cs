/*
 * Stateless helpers shared by cloud code: joining and splitting remote paths, local file size and
 * time lookups, ".tmp" naming, creating and deleting a local permission-test file, matching
 * related files by base name, moving local files into a new uniquely named folder, and MD5 and hex
 * conversions. Join depends on CloudConsts.IllegalChars, the test file takes its text from
 * CloudConsts.PermissiontestContent, and MoveFilesToNewFolder relies on
 * CreateDirectoryWithSameName to pick a folder that does not exist yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.Clouds.Engine.Properties;

// ReSharper disable once CheckNamespace
namespace TELLERA.Clouds.Engine.Core.Classes
{
    public static class CloudFunx
    {
        private const string SqlAngelTestFileTmpPath = "TelleraSqlBackupTestFile";

        /// <summary>
        /// Joins two remote path parts with one separator, where any character of separator counts
        /// as one; an empty part returns the other unchanged. With "/": "a" and "b" give "a/b",
        /// "a/" and "b" give "a/b", "a/" and "/b" give "a/b". Parts are checked against
        /// CloudConsts.IllegalChars first.
        /// </summary>
        public static string Join(string path1, string path2, string separator)
        {
            if (string.IsNullOrEmpty(path1))
            {
                if (path2.IndexOfAny(CloudConsts.IllegalChars) > -1)
                {
                    throw new Exception(string.Format(Resources.IllegalChars, path2));
                }

                return path2;
            }

            if (string.IsNullOrEmpty(path2))
            {
                if (path1.IndexOfAny(CloudConsts.IllegalChars) > -1)
                {
                    throw new Exception(string.Format(Resources.IllegalChars, path1));
                }

                return path1;
            }

            if (path1.IndexOfAny(CloudConsts.IllegalChars) > -1)
            {
                throw new Exception(string.Format(Resources.IllegalChars, path1));
            }

            if (path2.IndexOfAny(CloudConsts.IllegalChars) > -1)
            {
                throw new Exception(string.Format(Resources.IllegalChars, path2));
            }

            // Both sides carry a separator, so the first character of path2 is dropped.
            if (separator.Contains(path1.Last()) && separator.Contains(path2.First()))
            {
                return path1 + path2.Substring(1);
            }

            if (separator.Contains(path1.Last()) || separator.Contains(path2.First()))
            {
                return path1 + path2;
            }

            return path1 + separator + path2;
        }

        /// <summary>
        /// Splits at the later of the last '\' and the last '/': "dir/sub/f.bak" gives "dir/sub"
        /// and "f.bak", and "/f.bak" keeps the root "/" as path. A name with no separator gives
        /// path null, and a trailing separator gives an empty name.
        /// </summary>
        public static void Split(string fullName, out string path, out string name)
        {
            var backSlash = fullName.LastIndexOf('\\');
            var forwardSlash = fullName.LastIndexOf('/');
            var lastSlash = forwardSlash > backSlash ? forwardSlash : backSlash;
            path = null;
            if (lastSlash > -1)
            {
                if (lastSlash > 0)
                {
                    path = fullName.Substring(0, lastSlash);
                    name = fullName.Substring(lastSlash + 1);
                }
                else
                {
                    path = fullName.Substring(0, 1);
                    name = fullName.Substring(1);
                }
            }
            else
            {
                name = fullName;
            }
        }

        /// <summary>
        /// Extension method; FileInfo.Length throws FileNotFoundException for a missing file, which
        /// makes CloudProvider.Upload skip that entry.
        /// </summary>
        public static long GetFileSize(this string localPath)
        {
            System.IO.FileInfo info = new System.IO.FileInfo(localPath);
            return info.Length;
        }

        public static DateTime GetLastWriteTimeUtc(string localPath)
        {
            return System.IO.File.GetLastWriteTimeUtc(localPath);
        }

        public static string ToTempFileName(string remoteFile)
        {
            return remoteFile + ".tmp";
        }

        /// <summary>
        /// Removes every ".tmp" occurrence, not only a trailing one: "a.tmp.bak.tmp" becomes
        /// "a.bak".
        /// </summary>
        public static string CutTempExtension(string tempFileName)
        {
            return tempFileName.Replace(".tmp", "");
        }

        /// <summary>
        /// Builds a path in the system temp folder from the fixed prefix, an underscore, a
        /// five-character suffix and ".tmp". The suffix is the first run of five letters, digits or
        /// underscores in the Base64 form of a new GUID; '+', '/' and '=' break runs, so the loop
        /// draws new GUIDs until a run is found.
        /// </summary>
        public static string GetTestFileName()
        {
            string suffix = string.Empty;

            while (string.IsNullOrEmpty(suffix))
            {
                var matches = Regex.Matches(
                    Convert.ToBase64String(Guid.NewGuid().ToByteArray()),
                    @"[a-zA-Z0-9_]{5}");

                if (matches.Count > 0)
                {
                    suffix = matches[0].ToString();
                }
            }

            var tmpFileName = SqlAngelTestFileTmpPath + "_" + suffix + ".tmp";

            return System.IO.Path.Combine(System.IO.Path.GetTempPath(), tmpFileName);
        }

        /// <summary>
        /// Writes the permission-test text to a new temp file and returns its path;
        /// DeleteTestTmpFile removes it again.
        /// </summary>
        public static string CreateTestFileInTmp(ICloudLogger logger)
        {
            logger.Info(Resources.Create_test_file);
            string fileName = GetTestFileName();
            System.IO.File.WriteAllText(fileName, CloudConsts.PermissiontestContent);

            return fileName;
        }

        public static void DeleteTestTmpFile(ICloudLogger logger, string fileName)
        {
            logger.Info(Resources.CloudFunx_Deleting_temporary_local_file);
            System.IO.File.Delete(fileName);
        }

        /// <summary>
        /// Returns items whose name without extension equals that of mainFileName, excluding
        /// mainFileName itself and nameless items. With main "db.bak", "db.log" matches but
        /// "db.bak.001" does not, because its name without extension is "db.bak". Comparison is
        /// ordinal.
        /// </summary>
        public static List<CloudItemInfo> FindFileParts(string mainFileName, IEnumerable<CloudItemInfo> files)
        {
            var templateFileName = System.IO.Path.GetFileNameWithoutExtension(mainFileName);
            var fileParts = files.Where(filename => string.IsNullOrEmpty(filename.Name) == false
                                                    && templateFileName == System.IO.Path.GetFileNameWithoutExtension(filename.Name) &&
                                                    mainFileName != filename.Name).ToList();

            return fileParts;
        }

        /// <summary>
        /// Tries folderName, then folderName1 up to folderName99, and creates the first that does
        /// not exist; when all 100 exist the loop ends with j equal to numAttempts, and the "many
        /// folders" exception is thrown.
        /// </summary>
        public static System.IO.DirectoryInfo CreateDirectoryWithSameName(string folderName)
        {
            System.IO.DirectoryInfo di = null;
            int j;
            int numAttempts = 100;
            for (j = 0; j < numAttempts; j++)
            {
                var newFolderName = folderName + (j == 0 ? "" : Convert.ToString(j));
                if (!System.IO.Directory.Exists(newFolderName))
                {
                    di = System.IO.Directory.CreateDirectory(newFolderName);
                    break;
                }
            }

            if (di == null)
            {
                if (j == numAttempts)
                {
                    throw new Exception(string.Format(Resources.Many_folders_with_the_same_name, folderName));
                }
                throw new Exception(string.Format(Resources.Cannot_create_folder, folderName));
            }

            return di;
        }

        /// <summary>
        /// Moves each file into the new folder under its own file name and returns the folder's
        /// full path; if a move fails, files moved before it stay in the new folder.
        /// </summary>
        public static string MoveFilesToNewFolder(string folderName, IEnumerable<string> fullFileNames)
        {
            System.IO.DirectoryInfo di = CreateDirectoryWithSameName(folderName);

            foreach (var fName in fullFileNames)
            {
                System.IO.File.Move(fName, System.IO.Path.Combine(di.FullName, System.IO.Path.GetFileName(fName) ?? throw new ArgumentNullException()));
            }

            return di.FullName;
        }

        public static string GetFileMd5(string fName)
        {
            using (System.IO.FileStream file = System.IO.File.OpenRead(fName))
            {
                return GetMd5HashFromStream(file);
            }
        }

        /// <summary>
        /// Hashes from the stream's current position to its end, closes the stream it was given,
        /// and returns the 16-byte digest as 24 Base64 characters rather than hex.
        /// </summary>
        public static string GetMd5HashFromStream(System.IO.Stream stream)
        {
            byte[] retVal;
            using (var md5 = new MD5CryptoServiceProvider())
            {
                retVal = md5.ComputeHash(stream);
            }
            stream.Close();

            return Convert.ToBase64String(retVal);
        }

        /// <summary>
        /// Null gives an empty array; otherwise each pair of characters at even offsets is parsed
        /// in base 16, so "0aFF" gives {0x0A, 0xFF}. An odd length makes the last Substring throw,
        /// and a non-hex pair makes Convert.ToByte throw.
        /// </summary>
        public static byte[] HexStringToByteArray(string hex)
        {
            if (hex is null)
            {
                return new byte[0];
            }

            return Enumerable.Range(0, hex.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
        }
    }
}
