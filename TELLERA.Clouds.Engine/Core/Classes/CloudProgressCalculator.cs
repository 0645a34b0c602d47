/*
 * Turns byte counts of a multi-file transfer into whole percentages for an Action<int> callback.
 * Files wait in a queue in registration order with their remaining sizes, and the percent is
 * (total − remaining) / (total / 100). Callers register every file first, then report bytes with
 * ReduceFile or TransferredBytes, call NextFile when the head file is done, and call Complete at
 * the end. Only changed values reach the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELLERA.Clouds.Engine.Core.Interfaces;

namespace TELLERA.Clouds.Engine.Core.Classes
{
    internal class CloudProgressCalculator : ICloudProgressCalculator
    {
        private readonly List<CloudFile> _list;
        private readonly Action<int> _progressEvent;

        private ulong _totalSize;
        private ulong _remainsSize;
        private decimal _onePercentSize;

        private decimal _prevProgress = -1;

        public CloudProgressCalculator(Action<int> progressEvent)
        {
            _progressEvent = progressEvent;
            _list = new List<CloudFile>();

            RaiseProgress(0);
        }

        public void NextFile()
        {
            if (_list.Count <= 0) return;

            _list.RemoveAt(0);
            // Removes the head regardless of name. Files of 100 and 300 bytes give a total of 400
            // and 4 bytes per percent; after the first file 300 remain, so (400 − 300) / 4 = 25.
            _remainsSize = _list.Aggregate((ulong) 0, (s, f) => s + f.Size);

            RaiseProgress(GetCurrentPercent());
        }

        public void RegisterFile(string name, long size)
        {
            _list.Add(new CloudFile {Name = name, Size = (ulong) size});

            _remainsSize = _list.Aggregate((ulong) 0, (s, f) => s + f.Size);
            // Each registration resets the total to the sum still remaining, so registering after
            // bytes were reduced leaves a total smaller than the real one.
            _totalSize = _remainsSize;
            _onePercentSize = Convert.ToDecimal(_totalSize)/100;
        }

        public void ReduceFile(long bufferLength)
        {
            if (bufferLength <= 0) return;

            if (_list.Count <= 0) return;

            // Clamped so the head's size stops at zero.
            if ((ulong) bufferLength > _list[0].Size)
            {
                _list[0].Size = 0;
            }
            else
            {
                _list[0].Size -= (ulong) bufferLength;
            }

            _remainsSize = _list.Aggregate((ulong) 0, (s, f) => s + f.Size);

            RaiseProgress(this.GetCurrentPercent());
        }

        /// <summary>
        /// transferredBytes counts bytes of the current file not yet applied through ReduceFile and
        /// changes no state: total 400, remaining 400 and 200 transferred give 50. A zero total
        /// returns 100, which avoids dividing by a zero percent size.
        /// </summary>
        public int GetCurrentPercent(long transferredBytes = 0)
        {

            if (_totalSize != 0)
            {
                return (int)((_totalSize - (_remainsSize - Convert.ToUInt64(transferredBytes))) / _onePercentSize);
            }
            
            return 100;
        }

        /// <summary>
        /// Starts from -1 so the constructor's 0 is raised; an exception from the callback is
        /// swallowed, so reporting cannot abort a transfer.
        /// </summary>
        private void RaiseProgress(int currentPercents)
        {
            try
            {
                if (_prevProgress == currentPercents) return;
                _prevProgress = currentPercents;
                _progressEvent?.Invoke(currentPercents);
            }
            catch
            {
                // ignored
            }
        }

        public void Complete()
        {
            this.RaiseProgress(100);
        }

        public void TransferredBytes(long transferredBytes)
        {
            this.RaiseProgress(this.GetCurrentPercent(transferredBytes));
        }

        private class CloudFile
        {
            public string Name { get; set; }
            public ulong Size { get; set; }
        }
    }
}
