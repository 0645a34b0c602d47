/*
 * Builds providers from configuration: the cloud context comes from CloudContextFactory, and a
 * context that supports containers gets ContainerableCloudProvider while any other context gets
 * the base CloudProvider. Stream providers are built either around a given stream context or from
 * configuration in the same way.
 */
using TELLERA.Clouds.Engine.CloudContexts;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.CloudProvider.Classes;
using TELLERA.Clouds.Engine.CloudProvider.Interfaces;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.OAuthorization.Interfaces;

// ReSharper disable once CheckNamespace
namespace TELLERA.Clouds.Engine.CloudProvider
{
    public static class CloudProviderFactory
    {
        public static ICloudProvider CreateCloudProvider(ICloudConfig config, ICloudLogger logger, IOAuthorizationCredentials credentials)
        {
            ICloudContext cloudContext = CloudContextFactory.CreateCloudContextByConfig(config, logger, credentials);
	        // The type test alone picks the provider class, so a context implementing
	        // IContainerableCloudContext never gets the base class.
	        if (cloudContext is IContainerableCloudContext containerableCloudContext)
            {
                return new ContainerableCloudProvider(containerableCloudContext, logger);
            }
            return new Classes.CloudProvider(cloudContext, logger);
        }

        public static ICloudStreamProvider CreateCloudStreamProvider(ICloudStreamContext streamCloudContext)
        {
            return new CloudStreamProvider(streamCloudContext); 
        }

        public static ICloudStreamProvider CreateCloudStreamProvider(ICloudConfig config, ICloudLogger logger, IOAuthorizationCredentials credentials)
        {
            return new CloudStreamProvider(CloudContextFactory.CreateCloudStreamContextByConfig(config, logger, credentials));
        }
    }
}
