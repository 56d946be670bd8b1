using Microsoft.Office.Core;

namespace ActOutlookAddIn
{
    /// <summary>
    /// The add-in's ribbon. The host hands over its IRibbonUI when it loads the ribbon.
    /// </summary>
    public class ActRibbon
    {
        public IRibbonUI RibbonUI { get; private set; }

        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            RibbonUI = ribbonUI;
        }
    }

    internal static class Globals
    {
        internal static RibbonCollection Ribbons { get; } = new RibbonCollection();
    }

    internal class RibbonCollection
    {
        internal ActRibbon ActRibbon { get; set; }
    }
}
