// Stand-in for Outlook's object model (Outlook can't run here): the application, its session,
// the accounts and their stores. The host (a test or the example) builds the accounts and raises
// Outlook's events through the members Outlook itself has (Logon, Quit, moving items).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ApplicationEvents_11_NewMailExEventHandler(string EntryIDCollection);
    public delegate void ApplicationEvents_11_MAPILogonCompleteEventHandler();
    public delegate void ApplicationEvents_11_QuitEventHandler();

    public interface ApplicationEvents_11_Event
    {
        event ApplicationEvents_11_NewMailExEventHandler NewMailEx;
        event ApplicationEvents_11_MAPILogonCompleteEventHandler MAPILogonComplete;
        event ApplicationEvents_11_QuitEventHandler Quit;
    }

    public class Application : ComObject, ApplicationEvents_11_Event
    {
        static Application() { ExtensibleClassFactory.RegisterObjectCreationCallback(Unknown.Create); }

        private ApplicationEvents_11_QuitEventHandler _quit;

        public Application()
        {
            Session = new NameSpace(this);
            Explorers = new Explorers();
            Inspectors = new Inspectors();
        }

        public NameSpace Session { get; }
        public Explorers Explorers { get; }
        public Inspectors Inspectors { get; }

        public event ApplicationEvents_11_NewMailExEventHandler NewMailEx;
        public event ApplicationEvents_11_MAPILogonCompleteEventHandler MAPILogonComplete;

        event ApplicationEvents_11_QuitEventHandler ApplicationEvents_11_Event.Quit
        {
            add { _quit += value; }
            remove { _quit -= value; }
        }

        public Explorer ActiveExplorer()
        {
            // The explorer added last counts as active, where Outlook gives the one in front; with
            // none, this gives null.
            return Explorers.Cast<Explorer>().LastOrDefault();
        }

        public Inspector ActiveInspector()
        {
            return Inspectors.Cast<Inspector>().LastOrDefault();
        }

        public object CreateItem(OlItemType ItemType)
        {
            if (ItemType == OlItemType.olAppointmentItem)
                return new AppointmentItem();
            return new MailItem(this);
        }

        public object GetObjectReference(object Item, OlReferenceType ReferenceType)
        {
            return ReferenceType == OlReferenceType.olWeak ? new WeakReference(Item) : Item;
        }

        public void Quit()
        {
            // This only raises the Quit event; unlike Outlook, it closes nothing and the objects
            // stay as they were.
            _quit?.Invoke();
        }

        internal void OnMAPILogonComplete()
        {
            MAPILogonComplete?.Invoke();
        }

        internal void OnNewMailEx(string entryId)
        {
            NewMailEx?.Invoke(entryId);
        }
    }

    public class NameSpace : ComObject
    {
        static NameSpace() { ExtensibleClassFactory.RegisterObjectCreationCallback(Unknown.Create); }

        private readonly Application _application;

        internal NameSpace(Application application)
        {
            _application = application;
            Accounts = new Accounts(application);
        }

        public Accounts Accounts { get; }

        /// <summary>
        /// The user of the first account, as Outlook gives the primary account's user.
        /// </summary>
        public Recipient CurrentUser
        {
            get { return Accounts.Count == 0 ? null : CreateRecipient(Accounts[1].SmtpAddress); }
        }

        public Recipient CreateRecipient(string RecipientName)
        {
            // As with Recipients.Add, the name becomes an SMTP address at once, where Outlook
            // leaves the recipient unresolved.
            return new Recipient(new AddressEntry(RecipientName, RecipientName, OlAddressEntryUserType.olSmtpAddressEntry));
        }

        /// <summary>
        /// Looks through every folder of every store; null when no item has that id.
        /// </summary>
        public object GetItemFromID(string EntryIDItem)
        {
            return Accounts.Cast<Account>().Select(a => a.DeliveryStore.RootFolder.Find(EntryIDItem)).FirstOrDefault(i => i != null);
        }

        public void Logon()
        {
            // Each call raises MAPILogonComplete at once, within the call, where Outlook raises it
            // once at startup; handlers added afterwards never see it.
            _application.OnMAPILogonComplete();
        }
    }

    public class Accounts : ComObject, IEnumerable
    {
        static Accounts() { ExtensibleClassFactory.RegisterObjectCreationCallback(Unknown.Create); }

        private readonly Application _application;
        private readonly List<Account> _accounts = new List<Account>();

        internal Accounts(Application application)
        {
            _application = application;
        }

        public int Count => _accounts.Count;

        public Account this[int index] => _accounts[index - 1];

        /// <summary>
        /// Adds an account with a new store of its own, as setting up an account in Outlook does.
        /// </summary>
        public Account Add(string smtpAddress)
        {
            var account = new Account(smtpAddress, new Store(_application));
            _accounts.Add(account);
            return account;
        }

        public IEnumerator GetEnumerator()
        {
            return _accounts.GetEnumerator();
        }
    }

    public class Account : ComObject
    {
        static Account() { ExtensibleClassFactory.RegisterObjectCreationCallback(Unknown.Create); }

        internal Account(string smtpAddress, Store deliveryStore)
        {
            SmtpAddress = smtpAddress;
            DeliveryStore = deliveryStore;
        }

        public string SmtpAddress { get; }
        public Store DeliveryStore { get; }
    }

    /// <summary>
    /// A store with Outlook's default folders under its root. Mail that lands in its Inbox is
    /// reported through the application's NewMailEx, after the Inbox's own ItemAdd.
    /// </summary>
    public class Store : ComObject
    {
        static Store() { ExtensibleClassFactory.RegisterObjectCreationCallback(Unknown.Create); }

        private readonly Dictionary<OlDefaultFolders, Folder> _defaultFolders = new Dictionary<OlDefaultFolders, Folder>();

        internal Store(Application application)
        {
            Application = application;
            StoreID = Guid.NewGuid().ToString("N").ToUpperInvariant();
            RootFolder = new Folder(this, "Root", OlItemType.olMailItem);
            AddDefaultFolder(OlDefaultFolders.olFolderInbox, "Inbox", OlItemType.olMailItem);
            AddDefaultFolder(OlDefaultFolders.olFolderSentMail, "Sent Items", OlItemType.olMailItem);
            AddDefaultFolder(OlDefaultFolders.olFolderCalendar, "Calendar", OlItemType.olAppointmentItem);
            AddDefaultFolder(OlDefaultFolders.olFolderOutbox, "Outbox", OlItemType.olMailItem);
            AddDefaultFolder(OlDefaultFolders.olFolderDeletedItems, "Deleted Items", OlItemType.olMailItem);
        }

        internal Application Application { get; }
        internal Folder RootFolder { get; }

        public string StoreID { get; }

        public Folder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            return _defaultFolders[FolderType];
        }

        private void AddDefaultFolder(OlDefaultFolders folderType, string name, OlItemType itemType)
        {
            _defaultFolders[folderType] = RootFolder.Folders.Add(name, itemType);
        }
    }
}
