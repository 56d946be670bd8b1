// Stand-in for Office's ribbon interface (Office can't run here). The host implements it and
// hands it to the add-in's ribbon when the ribbon loads.
namespace Microsoft.Office.Core
{
    public interface IRibbonUI
    {
        /// <summary>
        /// Asks the host to query every control of the ribbon again.
        /// </summary>
        void Invalidate();
    }
}
