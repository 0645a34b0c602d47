/*
 * Wraps an SSH.NET SftpClient so that errors the client reports through its ErrorOccurred event
 * are rethrown from the call that was running. Each operation clears the stored error, calls the
 * client, and then throws whatever error the event stored in the meantime. Because of the clear
 * step, an error left over from an earlier call is not raised by a later one.
 */
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;
using System;
using System.Collections.Generic;

namespace TELLERA.Clouds.Engine.CloudContexts.Sftp
{
    public class SftpClientBridge
    {
        private readonly SftpClient _client;
        /// <summary>
        /// Holds only the most recent error from the event, so a newer error overwrites an older
        /// one before ThrowLastError runs.
        /// </summary>
        private Exception _lastError;

        public SftpClientBridge(SftpClient client)
        {
            _client = client;
            _client.ErrorOccurred += ClientOnErrorOccurred;
        }

        private void ClientOnErrorOccurred(object sender, ExceptionEventArgs exceptionEventArgs)
        {
            _lastError = exceptionEventArgs.Exception;
        }

        private void ClearLastError()
        {
            _lastError = null;
        }

        /// <summary>
        /// Throws the stored exception object itself rather than a wrapper, so callers catch the
        /// library's own types, such as SftpPathNotFoundException.
        /// </summary>
        private void ThrowLastError()
        {
            if (_lastError != null)
                throw _lastError;
        }

        public bool IsConnected => _client.IsConnected;

        public void Disconnect()
        {
            ClearLastError();
            // Any stored error is cleared before disconnecting, but errors raised during the
            // disconnect are not checked afterwards.
            _client.Disconnect();
        }

        public void Connect()
        {
            ClearLastError();
            _client.Connect();
            ThrowLastError();
        }

        public SftpFileStream OpenWrite(string path)
        {
            ClearLastError();
            var res = _client.OpenWrite(path);
            ThrowLastError();
            return res;
        }

        public void CreateDirectory(string folder)
        {
            ClearLastError();
            _client.CreateDirectory(folder);
            ThrowLastError();
        }

        public void ChangeDirectory(string folder)
        {
            ClearLastError();
            _client.ChangeDirectory(folder);
            ThrowLastError();
        }

        public bool Exists(string path)
        {
            ClearLastError();
            var res = _client.Exists(path);
            ThrowLastError();
            return res;
        }

        public void DeleteFile(string fileName)
        {
            ClearLastError();
            _client.DeleteFile(fileName);
            ThrowLastError();
        }

        public void DeleteDirectory(string folder)
        {
            ClearLastError();
            _client.DeleteDirectory(folder);
            ThrowLastError();
        }

        public void RenameFile(string fileName, string newFileName)
        {
            ClearLastError();
            _client.RenameFile(fileName, newFileName);
            ThrowLastError();
        }

        public SftpFile Get(string path)
        {
            ClearLastError();
            // Returns the entry's attributes or throws; the existence checks in SftpBaseCloud rely
            // on SftpPathNotFoundException for a missing path.
            var res = _client.Get(path);
            ThrowLastError();
            return res;
        }

        public IEnumerable<SftpFile> ListDirectory(string path)
        {
            ClearLastError();
            var res = _client.ListDirectory(path);
            ThrowLastError();
            return res;
        }
        public SftpFileStream OpenRead(string path)
        {
            ClearLastError();
            // Reconnects first when the client is disconnected. Connect clears and checks the
            // stored error itself, so a connect failure is thrown before the open is attempted.
            if (!IsConnected)
                Connect();
            var res = _client.OpenRead(path);
            ThrowLastError();
            return res;
        }
    }


}
