using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Exceptions;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.Clouds.Engine.Properties;

namespace TELLERA.Clouds.Engine.CloudContexts.Common.Classes
{
    /// <summary>
    /// What the storage contexts share: the logger, the break flag, the attempt list, the
    /// connection-attempt event, the group calls, the tokens of streamed reads, and the copying,
    /// reading and permission test that several contexts do alike.
    /// </summary>
    public abstract class CloudBase
    {
        private readonly Dictionary<int, string> _readers = new Dictionary<int, string>();
        private int _lastToken;

        protected CloudBase(ICloudLogger logger)
        {
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public ICloudLogger Logger { get; }

        /// <summary>
        /// Set by Break; long operations check it between their steps.
        /// </summary>
        protected bool BreakVar { get; set; }

        protected int[] Attempts { get; set; } = CloudConsts.Attempts;

        public event Action<Exception> ConnectionAttempt;

        protected void OnConnectionAttempt(Exception exception)
        {
            ConnectionAttempt?.Invoke(exception);
        }

        /// <summary>
        /// Starts a group of operations; false when one is already open.
        /// </summary>
        public virtual bool BeginGroup()
        {
            if (InGroup)
            {
                return false;
            }

            InGroup = true;
            return true;
        }

        public virtual void EndGroup()
        {
            InGroup = false;
        }

        public bool InGroup { get; private set; }

        public virtual string JoinPath(string path1, string path2)
        {
            return CloudFunx.Join(path1, path2, "/");
        }

        public byte[] ReadBytesFromFile(CloudItemInfo fileInfo, long offset, int length)
        {
            return ReadBytesFromFile(JoinPath(fileInfo.Path, fileInfo.Name), offset, length);
        }

        public virtual byte[] ReadBytesFromFile(string remoteFileName, long offset, int length)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A token for the streamed reads of a file, named as the context reaches it.
        /// </summary>
        protected int OpenToken(string file)
        {
            _readers[++_lastToken] = file;
            return _lastToken;
        }

        protected string TokenFile(int token)
        {
            return _readers.TryGetValue(token, out var file) ? file : throw new UnknownTokenCloudException(token);
        }

        public void Close(int token)
        {
            if (!_readers.Remove(token))
            {
                throw new UnknownTokenCloudException(token);
            }
        }

        /// <summary>
        /// Copies a file between a local and a remote stream in buffer-sized pieces, reporting each
        /// piece to the progress; a break stops it between pieces.
        /// </summary>
        protected static void Copy(Stream from, Stream to, ICloudProgressCalculator progress, Func<bool> isBreak)
        {
            var buffer = new byte[CloudConsts.BufferSize];
            int read;
            while ((read = from.Read(buffer, 0, buffer.Length)) > 0)
            {
                if (isBreak())
                {
                    throw new AbortCloudException();
                }

                to.Write(buffer, 0, read);
                progress?.ReduceFile(read);
            }
        }

        /// <summary>
        /// Reads length bytes from where the stream stands; fewer bytes is an error.
        /// </summary>
        protected static byte[] ReadBytes(Stream stream, int length)
        {
            var bytes = new byte[length];
            var total = 0;
            int read;
            while (total < length && (read = stream.Read(bytes, total, length - total)) > 0)
            {
                total += read;
            }

            if (total != length)
            {
                throw new CloudException(string.Format(Resources.Read__0__bytes_instead__1_, total, length));
            }

            return bytes;
        }

        /// <summary>
        /// Uploads, downloads and deletes a test file through the provider's handlers, recording
        /// each right as Allow or Deny, as the other contexts' Test methods do.
        /// </summary>
        protected CloudTestResult RunTest(Action<CloudTestEventArgs> testUpload, Action<CloudTestEventArgs> testDownload, Action<string> deleteFile)
        {
            var testFile = CloudFunx.CreateTestFileInTmp(Logger);
            var remote = Path.GetFileName(testFile);
            var result = new CloudTestResult();
            try
            {
                try
                {
                    testUpload(new CloudTestEventArgs(testFile, null));
                    result.ChangeRightStatus(FileSystemRights.Write, AccessControlType.Allow);
                }
                catch (AccessDeniedCloudException)
                {
                    result.ChangeRightStatus(FileSystemRights.Write, AccessControlType.Deny);
                    throw;
                }
                try
                {
                    try
                    {
                        CloudFunx.Split(testFile, out var path, out _);
                        File.Delete(testFile);
                        testDownload(new CloudTestEventArgs(remote, path));
                        result.ChangeRightStatus(FileSystemRights.Read, AccessControlType.Allow);
                    }
                    catch (AccessDeniedCloudException)
                    {
                        result.ChangeRightStatus(FileSystemRights.Read, AccessControlType.Deny);
                        throw;
                    }
                }
                finally
                {
                    try
                    {
                        deleteFile(remote);
                        result.ChangeRightStatus(FileSystemRights.Delete, AccessControlType.Allow);
                    }
                    catch (AccessDeniedCloudException)
                    {
                        result.ChangeRightStatus(FileSystemRights.Delete, AccessControlType.Deny);
                        throw;
                    }
                }
            }
            catch (AccessDeniedCloudException ex)
            {
                result.Error = "Error: " + ex.Message;
            }
            catch (Exception ex)
            {
                result.Error = "Error: " + ex.Message;
                return result;
            }
            finally
            {
                CloudFunx.DeleteTestTmpFile(Logger, testFile);
            }

            result.Success = true;
            return result;
        }
    }
}
