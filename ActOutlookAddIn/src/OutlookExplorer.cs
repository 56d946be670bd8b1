using System;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ActOutlookAddIn
{
    /// <summary>
    /// Follows one Outlook explorer window and raises Close, with itself as sender, when Outlook
    /// closes it.
    /// </summary>
    public class OutlookExplorer
    {
        public OutlookExplorer(Outlook.Explorer explorer)
        {
            Explorer = explorer;
            ((Outlook.ExplorerEvents_10_Event)explorer).Close += Explorer_Close;
        }

        public Outlook.Explorer Explorer { get; }

        public event EventHandler Close;

        private void Explorer_Close()
        {
            ((Outlook.ExplorerEvents_10_Event)Explorer).Close -= Explorer_Close;
            Close?.Invoke(this, EventArgs.Empty);
        }
    }
}
