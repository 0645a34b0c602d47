using System;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Interfaces;

namespace TELLERA.Clouds.Engine.CloudContexts.Common.Classes
{
    /// <summary>
    /// What the storage contexts share: the logger, the break flag, the attempt list, the
    /// connection-attempt event and the group calls.
    /// </summary>
    public abstract class CloudBase
    {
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
    }
}
