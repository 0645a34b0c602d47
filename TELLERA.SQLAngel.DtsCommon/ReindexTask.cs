/*
 * Index rebuild settings: a fill amount choice with a percentage, plus online and tempdb sort
 * options.
 */
using System;

namespace TELLERA.SQLAngel.DtsCommon
{
    [Serializable]
    public class ReindexTask : MaintenanceTask
    {
        public bool ReindexWithOriginalAmount;
        public int ReindexPercentage;
        public bool AdvKeepOnline;
        public bool AdvSortInTempdb; 
    }
}
