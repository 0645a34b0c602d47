using System;
using System.Collections.Generic;

using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.CloudProvider.Interfaces;

namespace TELLERA.Clouds.Engine.CloudProvider.Classes
{
    /// <summary>
    /// Cloud provider class as a stub around cloud context.
    /// </summary>
    public class ContainerableCloudProvider : CloudProvider, IContainerableCloudProvider
    {
        private readonly IContainerableCloudContext _cloudContext;

        /// <summary>
        /// Both the base provider and this class hold the same context; the typed copy gives access
        /// to the container list.
        /// </summary>
        public ContainerableCloudProvider(IContainerableCloudContext cloudContext, ICloudLogger logger)
            : base (cloudContext, logger)
        {
            //initialize context property
            _cloudContext = cloudContext ?? throw new ArgumentNullException(nameof(cloudContext));
        }

        /// <summary>
        /// Gets the container list.
        /// </summary>
        public List<string> GetContainerList()
        {
            // Passes the call straight to the context, so null or empty results come from the
            // context as they are.
            return _cloudContext.GetContainerList();
        }
    }
}
