namespace UpdateClient.Utilities
{
    /// <summary>
    /// Where the update steps report their progress (the update form).
    /// </summary>
    public interface IProgress
    {
        void SetStatus(string Status);

        void SetTask(string Task);

        void TaskProgress(double Completed, double OfTotal);

        void OverallProgress(double Completed, double OfTotal);

        void OverallProgress(CompletionStages CompletionStage);
    }
}
