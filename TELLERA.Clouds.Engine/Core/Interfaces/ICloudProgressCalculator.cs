namespace TELLERA.Clouds.Engine.Core.Interfaces
{
    /// <summary>
    /// Turns the bytes transferred of the registered files into a total percentage.
    /// </summary>
    public interface ICloudProgressCalculator
    {
        void RegisterFile(string name, long size);

        void ReduceFile(long bufferLength);

        void TransferredBytes(long transferredBytes);

        void NextFile();

        int GetCurrentPercent(long transferredBytes = 0);

        void Complete();
    }
}
