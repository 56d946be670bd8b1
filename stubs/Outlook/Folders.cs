// Stand-in for Outlook's object model (Outlook can't run here): folders, which hold their items
// and their subfolders, and the Items collection that raises ItemAdd when an item is added.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public interface MAPIFolder
    {
        string StoreID { get; }
        string EntryID { get; }
        string Name { get; }
        OlItemType DefaultItemType { get; }
        Folders Folders { get; }
        Items Items { get; }
    }

    public class Folder : ComObject, MAPIFolder
    {
        static Folder() { ExtensibleClassFactory.RegisterObjectCreationCallback(Unknown.Create); }

        internal Folder(Store store, string name, OlItemType defaultItemType)
        {
            Store = store;
            Name = name;
            DefaultItemType = defaultItemType;
            EntryID = Guid.NewGuid().ToString("N").ToUpperInvariant();
            Folders = new Folders(this);
            Items = new Items();
        }

        public Store Store { get; }
        public string StoreID => Store.StoreID;
        public string EntryID { get; }
        public string Name { get; }
        public OlItemType DefaultItemType { get; }
        public Folders Folders { get; }
        public Items Items { get; }

        internal object Find(string entryId)
        {
            return Items.Cast<OutlookItem>().FirstOrDefault(i => i.EntryID == entryId)
                ?? Folders.Cast<Folder>().Select(f => f.Find(entryId)).FirstOrDefault(i => i != null);
        }

        /// <summary>
        /// Any item that enters the Inbox raises NewMailEx here, whatever its type and however it
        /// was moved; Outlook raises it for items delivered to the Inbox.
        /// </summary>
        internal void Add(OutlookItem item)
        {
            Items.Add(item);
            // By id: under Mono, this is not the reference that the store hands out.
            if (EntryID == Store.GetDefaultFolder(OlDefaultFolders.olFolderInbox).EntryID)
                Store.Application.OnNewMailEx(item.EntryID);
        }
    }

    public class Folders : ComObject, IEnumerable
    {
        static Folders() { ExtensibleClassFactory.RegisterObjectCreationCallback(Unknown.Create); }

        private readonly Folder _parent;
        private readonly List<Folder> _folders = new List<Folder>();

        internal Folders(Folder parent)
        {
            _parent = parent;
        }

        public int Count => _folders.Count;

        public Folder Add(string Name, OlItemType Type)
        {
            var folder = new Folder(_parent.Store, Name, Type);
            _folders.Add(folder);
            return folder;
        }

        public IEnumerator GetEnumerator()
        {
            return _folders.GetEnumerator();
        }
    }

    public delegate void ItemsEvents_ItemAddEventHandler(object Item);

    public class Items : ComObject, IEnumerable
    {
        static Items() { ExtensibleClassFactory.RegisterObjectCreationCallback(Unknown.Create); }

        private readonly List<object> _items = new List<object>();

        public event ItemsEvents_ItemAddEventHandler ItemAdd;

        public int Count => _items.Count;

        public object this[int index] => _items[index - 1];

        public IEnumerator GetEnumerator()
        {
            return _items.ToList().GetEnumerator();
        }

        internal void Add(object item)
        {
            _items.Add(item);
            ItemAdd?.Invoke(item);
        }

        /// <summary>
        /// Removal raises no event, while Outlook's Items raise ItemRemove.
        /// </summary>
        internal void Remove(object item)
        {
            _items.Remove(item);
        }
    }
}
