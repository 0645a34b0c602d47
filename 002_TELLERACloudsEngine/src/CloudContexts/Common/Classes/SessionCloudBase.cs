using System;
using TELLERA.Clouds.Engine.Core.Interfaces;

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
    }
}
