/*
 * Outcome of a cloud connection test: Success and Error hold the overall result, which starts as
 * failed, and AccessRights starts with one entry each for Write, Read and Delete.
 * ChangeRightStatus sets the status of the single entry whose right equals the given value
 * exactly; no match or several matches throw, so a combined flag value or a duplicate added to the
 * list causes an exception.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;

namespace TELLERA.Clouds.Engine.Core.Classes
{
    public class CloudTestResult
    {
        public CloudTestResult()
        {
            this.Success = false;
            this.AccessRights = new List<CloudAccessRights>
            {
                new() {Name = FileSystemRights.Write},
                new() {Name = FileSystemRights.Read},
                new() {Name = FileSystemRights.Delete}
            };
        }

        public bool Success { get; set; }
        public string Error { get; set; }

        public List<CloudAccessRights> AccessRights { get; }

        public void ChangeRightStatus(FileSystemRights rightsName, AccessControlType rightsStatus)
        {
            var findedRights = AccessRights.Where(item => item.Name == rightsName).ToList();

            if (findedRights.Count == 0)
            {
                throw new System.Exception($"Cannot find element with type of {rightsName}");
            }

            if (findedRights.Count > 1)
            {
                throw new System.Exception($"Multiple elements with type of {rightsName}");
            }

            findedRights.First().Status = rightsStatus;
        }
    }
}
