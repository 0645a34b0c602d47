using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SMBLibrary;
using SMBLibrary.Client;
using FileAttributes = SMBLibrary.FileAttributes;

namespace TELLERA.Clouds.Engine.CloudContexts.Cifs
{
    /// <summary>
    /// The share of a CifsCloudConfig over SMB 2: folders, listings, file streams and deletes.
    /// Paths are relative to the share, with "\" or "/". A refusal by the server becomes
    /// UnauthorizedAccessException, a missing file FileNotFoundException, any other failure
    /// IOException naming the server's status.
    /// </summary>
    public class CifsClient
    {
        private readonly CifsCloudConfig _config;
        private SMB2Client _client = new SMB2Client();
        private ISMBFileStore _share;

        public CifsClient(CifsCloudConfig config)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
        }

        public bool IsConnected => _share != null && _client.IsConnected;

        public void Connect()
        {
            _client = new SMB2Client();
            if (!_client.Connect(_config.Server, SMBTransportType.DirectTCPTransport))
            {
                throw new IOException($"Cannot connect to {_config.Server}");
            }

            try
            {
                var status = _client.Login(_config.Domain ?? "", _config.UserName, _config.Password);
                if (status != NTStatus.STATUS_SUCCESS)
                {
                    throw new IOException($"Cannot sign in to {_config.Server} as {_config.UserName}: {status}");
                }

                var share = _client.TreeConnect(_config.Share, out status);
                Check(status, _config.Share);
                _share = share;
            }
            catch
            {
                _client.Disconnect();
                throw;
            }
        }

        public void Disconnect()
        {
            _share?.Disconnect();
            _share = null;
            _client.Logoff();
            _client.Disconnect();
        }

        public void CreateDirectory(string path)
        {
            _share.CloseFile(Open(path, AccessMask.GENERIC_READ, CreateDisposition.FILE_CREATE, CreateOptions.FILE_DIRECTORY_FILE));
        }

        /// <summary>
        /// The file or folder's standard information, or null when there is none.
        /// </summary>
        public FileStandardInformation GetInfo(string path)
        {
            object handle;
            try
            {
                handle = Open(path, AccessMask.GENERIC_READ, CreateDisposition.FILE_OPEN, 0);
            }
            catch (FileNotFoundException)
            {
                return null;
            }

            try
            {
                Check(_share.GetFileInformation(out var information, handle, FileInformationClass.FileStandardInformation), path);
                return (FileStandardInformation)information;
            }
            finally
            {
                _share.CloseFile(handle);
            }
        }

        public List<FileDirectoryInformation> ListDirectory(string path)
        {
            var handle = Open(path, AccessMask.GENERIC_READ, CreateDisposition.FILE_OPEN, CreateOptions.FILE_DIRECTORY_FILE);
            try
            {
                var status = _share.QueryDirectory(out var items, handle, "*", FileInformationClass.FileDirectoryInformation);
                if (status != NTStatus.STATUS_NO_MORE_FILES)
                {
                    Check(status, path);
                }

                return items.Cast<FileDirectoryInformation>().Where(item => item.FileName != "." && item.FileName != "..").ToList();
            }
            finally
            {
                _share.CloseFile(handle);
            }
        }

        public Stream OpenRead(string path)
        {
            var handle = Open(path, AccessMask.GENERIC_READ, CreateDisposition.FILE_OPEN, CreateOptions.FILE_NON_DIRECTORY_FILE);
            Check(_share.GetFileInformation(out var information, handle, FileInformationClass.FileStandardInformation), path);
            return new CifsFileStream(_share, handle, path, ((FileStandardInformation)information).EndOfFile, false);
        }

        /// <summary>
        /// Creates the file, or empties one that exists.
        /// </summary>
        public Stream OpenWrite(string path)
        {
            var handle = Open(path, AccessMask.GENERIC_WRITE, CreateDisposition.FILE_OVERWRITE_IF, CreateOptions.FILE_NON_DIRECTORY_FILE);
            return new CifsFileStream(_share, handle, path, 0, true);
        }

        public void DeleteFile(string path)
        {
            Delete(path, CreateOptions.FILE_NON_DIRECTORY_FILE);
        }

        public void DeleteDirectory(string path)
        {
            Delete(path, CreateOptions.FILE_DIRECTORY_FILE);
        }

        private void Delete(string path, CreateOptions options)
        {
            var handle = Open(path, AccessMask.DELETE, CreateDisposition.FILE_OPEN, options);
            try
            {
                Check(_share.SetFileInformation(handle, new FileDispositionInformation { DeletePending = true }), path);
            }
            finally
            {
                _share.CloseFile(handle);
            }
        }

        private object Open(string path, AccessMask access, CreateDisposition disposition, CreateOptions options)
        {
            var status = _share.CreateFile(out var handle, out _, ToSharePath(path), access | AccessMask.SYNCHRONIZE, FileAttributes.Normal,
                ShareAccess.Read | ShareAccess.Write | ShareAccess.Delete, disposition, options | CreateOptions.FILE_SYNCHRONOUS_IO_ALERT, null);
            Check(status, path);
            return handle;
        }

        private static string ToSharePath(string path)
        {
            return (path ?? "").Replace('/', '\\').Trim('\\');
        }

        internal static void Check(NTStatus status, string path)
        {
            switch (status)
            {
                case NTStatus.STATUS_SUCCESS:
                    return;
                case NTStatus.STATUS_ACCESS_DENIED:
                    throw new UnauthorizedAccessException($"Access denied: {path}");
                case NTStatus.STATUS_OBJECT_NAME_NOT_FOUND:
                case NTStatus.STATUS_OBJECT_PATH_NOT_FOUND:
                    throw new FileNotFoundException($"Not found: {path}", path);
                default:
                    throw new IOException($"{status}: {path}");
            }
        }

        /// <summary>
        /// A file open on the share, read or written at its position in pieces the server takes.
        /// </summary>
        private class CifsFileStream : Stream
        {
            private readonly ISMBFileStore _share;
            private readonly string _path;
            private readonly bool _write;
            private object _handle;
            private long _length;

            public CifsFileStream(ISMBFileStore share, object handle, string path, long length, bool write)
            {
                _share = share;
                _handle = handle;
                _path = path;
                _length = length;
                _write = write;
            }

            public override bool CanRead => !_write;
            public override bool CanSeek => true;
            public override bool CanWrite => _write;
            public override long Length => _length;
            public override long Position { get; set; }

            public override int Read(byte[] buffer, int offset, int count)
            {
                var status = _share.ReadFile(out var data, _handle, Position, (int)Math.Min(count, _share.MaxReadSize));
                if (status == NTStatus.STATUS_END_OF_FILE)
                {
                    return 0;
                }

                Check(status, _path);
                Array.Copy(data, 0, buffer, offset, data.Length);
                Position += data.Length;
                return data.Length;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                while (count > 0)
                {
                    var piece = new byte[Math.Min(count, (int)_share.MaxWriteSize)];
                    Array.Copy(buffer, offset, piece, 0, piece.Length);
                    Check(_share.WriteFile(out var written, _handle, Position, piece), _path);
                    Position += written;
                    offset += written;
                    count -= written;
                    _length = Math.Max(_length, Position);
                }
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                return Position = origin == SeekOrigin.Begin ? offset : origin == SeekOrigin.Current ? Position + offset : _length + offset;
            }

            public override void Flush()
            {
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            protected override void Dispose(bool disposing)
            {
                if (_handle != null)
                {
                    _share.CloseFile(_handle);
                    _handle = null;
                }

                base.Dispose(disposing);
            }
        }
    }
}
