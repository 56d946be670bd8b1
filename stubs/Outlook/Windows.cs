// Stand-in for Outlook's object model (Outlook can't run here): explorer and inspector windows.
// An open window is the active one until a later one opens or it closes.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);
    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();
    public delegate void ExplorerEvents_10_CloseEventHandler();
    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);
    public delegate void InspectorEvents_10_CloseEventHandler();

    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        event ExplorerEvents_10_CloseEventHandler Close;
    }

    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_CloseEventHandler Close;
    }

    public class Explorers : ComObject, IEnumerable
    {
        static Explorers() { ExtensibleClassFactory.RegisterObjectCreationCallback(Unknown.Create); }

        private readonly List<Explorer> _open = new List<Explorer>();

        public event ExplorersEvents_NewExplorerEventHandler NewExplorer;

        /// <summary>
        /// Opens a new explorer window.
        /// </summary>
        public Explorer Add()
        {
            // Outlook's Explorers.Add takes the folder to show and a display mode. This stub's Add
            // takes no arguments and puts the window on the open list at once.
            var explorer = new Explorer(_open);
            _open.Add(explorer);
            NewExplorer?.Invoke(explorer);
            return explorer;
        }

        public IEnumerator GetEnumerator()
        {
            return _open.GetEnumerator();
        }
    }

    public class Explorer : ComObject, ExplorerEvents_10_Event
    {
        static Explorer() { ExtensibleClassFactory.RegisterObjectCreationCallback(Unknown.Create); }

        private readonly List<Explorer> _open;
        private ExplorerEvents_10_CloseEventHandler _close;

        internal Explorer(List<Explorer> open)
        {
            _open = open;
            Selection = new Selection();
        }

        public Selection Selection { get; }

        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;

        event ExplorerEvents_10_CloseEventHandler ExplorerEvents_10_Event.Close
        {
            add { _close += value; }
            remove { _close -= value; }
        }

        public void AddToSelection(object Item)
        {
            Selection.Items.Add(Item);
            SelectionChange?.Invoke();
        }

        public void ClearSelection()
        {
            Selection.Items.Clear();
            SelectionChange?.Invoke();
        }

        public void Close()
        {
            _open.Remove(this);
            _close?.Invoke();
        }
    }

    public class Selection : ComObject
    {
        static Selection() { ExtensibleClassFactory.RegisterObjectCreationCallback(Unknown.Create); }

        internal List<object> Items { get; } = new List<object>();

        public int Count => Items.Count;

        public object this[int index] => Items[index - 1];
    }

    public class Inspectors : ComObject, IEnumerable
    {
        static Inspectors() { ExtensibleClassFactory.RegisterObjectCreationCallback(Unknown.Create); }

        private readonly List<Inspector> _open = new List<Inspector>();

        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        /// <summary>
        /// Opens a new inspector window on the item.
        /// </summary>
        public Inspector Add(object Item)
        {
            var inspector = new Inspector(_open, Item);
            _open.Add(inspector);
            NewInspector?.Invoke(inspector);
            return inspector;
        }

        public IEnumerator GetEnumerator()
        {
            return _open.GetEnumerator();
        }
    }

    public class Inspector : ComObject, InspectorEvents_10_Event
    {
        static Inspector() { ExtensibleClassFactory.RegisterObjectCreationCallback(Unknown.Create); }

        private readonly List<Inspector> _open;
        private InspectorEvents_10_CloseEventHandler _close;

        internal Inspector(List<Inspector> open, object currentItem)
        {
            _open = open;
            CurrentItem = currentItem;
        }

        public object CurrentItem { get; }

        event InspectorEvents_10_CloseEventHandler InspectorEvents_10_Event.Close
        {
            add { _close += value; }
            remove { _close -= value; }
        }

        public void Close()
        {
            _open.Remove(this);
            _close?.Invoke();
        }
    }
}
