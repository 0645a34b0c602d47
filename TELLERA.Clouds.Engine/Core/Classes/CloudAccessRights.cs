using System.Security.AccessControl;

namespace TELLERA.Clouds.Engine.Core.Classes
{
    /// <summary>
    /// Cloud access rights
    /// </summary>
    public class CloudAccessRights
    {
        /// <summary>
        /// Rights name
        /// </summary>
        public FileSystemRights Name { get; set; }

        /// <summary>
        /// Rights status
        /// </summary>
        public AccessControlType Status { get; set; }

        /// <summary>
        /// Create
        /// </summary>
        public CloudAccessRights()
        {
            // A new instance means Allow until Status is set.
            Status = AccessControlType.Allow;
        }
    }
}
