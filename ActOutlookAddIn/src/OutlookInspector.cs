using System;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ActOutlookAddIn
{
    /// <summary>
    /// Follows one Outlook inspector window and raises Close, with itself as sender, when Outlook
    /// closes it.
    /// </summary>
    public class OutlookInspector
    {
        public OutlookInspector(Outlook.Inspector inspector)
        {
            Inspector = inspector;
            ((Outlook.InspectorEvents_10_Event)inspector).Close += Inspector_Close;
        }

        public Outlook.Inspector Inspector { get; }

        public event EventHandler Close;

        private void Inspector_Close()
        {
            ((Outlook.InspectorEvents_10_Event)Inspector).Close -= Inspector_Close;
            Close?.Invoke(this, EventArgs.Empty);
        }
    }
}
