using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;

namespace TELLERA.Clouds.Engine.CloudContexts.Cifs
{
    /// <summary>
    /// A network share as a backup destination: the server, the share, a folder in it and the
    /// account that signs in; paths in the share are separated by "\".
    /// </summary>
    public class CifsCloudConfig : ICloudConfig
    {
        public CifsCloudConfig()
        {
            PartLength = 10485760;
            RemotePath = "";
        }

        public int PartLength { get; set; }

        public string Server { get; set; }

        public string Share { get; set; }

        public string RemotePath { get; set; }

        public string Domain { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string Separator => "\\";

        /// <summary>
        /// A description for the log, with the password hidden.
        /// </summary>
        public override string ToString()
        {
            var password = string.IsNullOrEmpty(Password) ? "" : ":******";
            return $@"CIFS:\\{Server}\{Share}\{RemotePath} as {Domain}\{UserName}{password}";
        }
    }
}
