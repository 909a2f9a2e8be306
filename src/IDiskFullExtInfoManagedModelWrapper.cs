/*
 * Supplies the text pieces of a disk-full dialog: a title, a preamble, the destination, free
 * space, required space and an epilog, each as a ready-made string.
 */
namespace WindowsUI
{
    public interface IDiskFullExtInfoManagedModelWrapper
    {
        string GetDialogTitle();
        string GetDialogPreambleText();
        string GetDestinationText();
        string GetFreeText();
        string GetRequiredText();
        string GetEpilogText();
    }
}
