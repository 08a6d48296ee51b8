namespace QUAREFEN.LogReader.Models
{
    /// <summary>
    /// The weight of a summary item, valued as SummarizeEntry's weight constants.
    /// </summary>
    public enum SummarizeWeight
    {
        Error = SummarizeEntry.ErrorWeight,
        Warning = SummarizeEntry.WarningWeight,
        Info = SummarizeEntry.InfoWeight,
        Success = SummarizeEntry.SuccessWeight,
        Hint = SummarizeEntry.HintWeight
    }
}
