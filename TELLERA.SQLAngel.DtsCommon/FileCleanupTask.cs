/*
 * File cleanup step settings, grouped into folder scan, single file, and age filter choices.
 */
using System;

namespace TELLERA.SQLAngel.DtsCommon
{
    [Serializable]
    public class FileCleanupTask : MaintenanceTask
    {
        public DtsFileType FileTypeSelected;
        public string FolderPath;
        public string FileExtension;
        public bool CleanSubFolders;

        public bool DeleteSpecificFile;
        public string FilePath;

        /// <summary>
        /// Age is a count paired with a unit, for example 4 and Week.
        /// </summary>
        public bool AgeBased;
        public DtsTimeUnitType OlderThanTimeUnitType;
        public int OlderThanTimeUnits;
    }
}
