using System;
using System.IO;
using System.Security.AccessControl;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Exceptions;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.Clouds.Engine.Properties;

namespace TELLERA.Clouds.Engine.CloudContexts.Common.Classes
{
    /// <summary>
    /// A context that works through a session; a group keeps the session connected between its
    /// operations.
    /// </summary>
    public abstract class SessionCloudBase : CloudBase
    {
        protected SessionCloudBase(ICloudSession session, ICloudLogger logger)
            : base(logger)
        {
            Session = session ?? throw new ArgumentNullException(nameof(session));
        }

        protected ICloudSession Session { get; }

        public override bool BeginGroup()
        {
            return base.BeginGroup() && Session.Connect();
        }

        public override void EndGroup()
        {
            if (InGroup && Session.IsConnected)
            {
                Session.Disconnect();
            }

            base.EndGroup();
        }

        /// <summary>
        /// Connects the session for an open remote file, unless it is connected already.
        /// </summary>
        protected void EnsureConnected()
        {
            if (!Session.IsConnected && !Session.Connect())
            {
                throw new CloudException(Resources.Cannot_open_cloud_storage);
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
