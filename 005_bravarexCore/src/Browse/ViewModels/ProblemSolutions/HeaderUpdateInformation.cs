namespace bravarex.Core.Browse.ViewModels.ProblemSolutions
{
    /// <summary>
    /// Header of the problem panel: text, subtext, icon and whether a spinner shows.
    /// </summary>
    public class HeaderUpdateInformation
    {
        public static readonly HeaderUpdateInformation Empty = new HeaderUpdateInformation(string.Empty, string.Empty, string.Empty, false);

        public HeaderUpdateInformation(string header, string subtext, string problemIcon, bool showSpinner)
        {
            Header = header;
            Subtext = subtext;
            ProblemIcon = problemIcon;
            ShowSpinner = showSpinner;
        }

        public string Header { get; }
        public string Subtext { get; }
        public string ProblemIcon { get; }
        public bool ShowSpinner { get; }
    }
}
