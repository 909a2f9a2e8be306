/*
 * Supplies the text and flags for a data-transfer summary dialog: a preface, a success flag, the
 * status, transferred and skipped values as strings, an epilogue, and an optional log-file
 * location.
 */
namespace WindowsUI
{
    public interface IDataTransferSummaryManagedModel
    {
        string GetDialogPreface();
        bool IsSuccess();
        string GetStatusValue();
        string GetTransferredValue();
        string GetSkippedValue();
        string GetDialogEpilogue();
        bool HasAssociatedLogFile();
        string GetAssociatedLogFileLocation();
    }
}
