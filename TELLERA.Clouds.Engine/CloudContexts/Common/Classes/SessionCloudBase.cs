using System;
using System.IO;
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
    }
}
