namespace bravarex.ViewUtil
{
    // Content shown in a dialog that draws its own header, so the dialog hides its header bar.
    internal interface IDialogDisplayedContentWithNoHeader
    {
    }
}
