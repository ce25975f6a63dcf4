namespace RenroLor.launcher
{
    /// <summary>
    /// Receives the progress of an install. Reports may come from worker threads.
    /// </summary>
    public interface InstallProgress
    {
        void ReportProgress(string status, int percent);
        void ReportProgressTitle(string title, int percent);
        void InstallFinished();
    }
}
