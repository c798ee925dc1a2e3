namespace Calvirel.VelsaVex.Updater
{
    /// <summary>Notified by updater about download progress</summary>
    public interface IDownloadProgressReporter
    {
        /// <summary>Reporter gets notified when download progress updated</summary>
        /// <param name="min">Minimum value</param>
        /// <param name="max">Maximum value</param>
        /// <param name="current">The current value, within the reported range</param>
        void UpdateProgress(long min, long max, long current);
    }
}
