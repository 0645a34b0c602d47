using System;
using Autofac;
using TELLERA.OAuthorization.Classes;
using TELLERA.OAuthorization.Interfaces;

namespace TELLERA.OAuthorization
{
    public class OAuthorizationModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<DropBoxOAuthorization2Client>().AsImplementedInterfaces();
            builder.RegisterType<GoogleOAuthorization2Client>().AsImplementedInterfaces();

            builder.Register<Func<byte[], byte[], IDropboxOAuthCredentials>>(context => (id, secret) 
                => new DropboxOAuthCredentials {Id = id, Secret = secret});

            builder.Register<Func<byte[], byte[], IGoogleDriveOAuthCredentials>>(context => (id, secret)
                => new GoogleDriveOAuthCredentials {Id = id, Secret = secret});
        }
    }
}
