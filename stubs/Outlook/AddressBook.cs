// Stand-in for Outlook's object model (Outlook can't run here): recipients and address entries.
// The host builds each entry with its type; Exchange users and lists answer from that entry.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public class Recipients : ComObject, IEnumerable
    {
        static Recipients() { ExtensibleClassFactory.RegisterObjectCreationCallback(Unknown.Create); }

        private readonly List<Recipient> _recipients = new List<Recipient>();

        /// <summary>
        /// Adds an SMTP recipient of type To; set its Type for CC or BCC.
        /// </summary>
        public Recipient Add(string Name)
        {
            // Outlook adds an unresolved recipient. Here the name given at once becomes both the
            // name and the address of an SMTP entry, so there is nothing to resolve.
            var recipient = new Recipient(new AddressEntry(Name, Name, OlAddressEntryUserType.olSmtpAddressEntry));
            _recipients.Add(recipient);
            return recipient;
        }

        public IEnumerator GetEnumerator()
        {
            return _recipients.ToList().GetEnumerator();
        }

        internal IEnumerable<Recipient> OfType(OlMailRecipientType type)
        {
            return _recipients.Where(r => r.Type == (int)type);
        }

        internal void RemoveType(OlMailRecipientType type)
        {
            _recipients.RemoveAll(r => r.Type == (int)type);
        }
    }

    public class Recipient : ComObject
    {
        static Recipient() { ExtensibleClassFactory.RegisterObjectCreationCallback(Unknown.Create); }

        internal Recipient(AddressEntry addressEntry)
        {
            AddressEntry = addressEntry;
        }

        public AddressEntry AddressEntry { get; }
        public int Type { get; set; } = (int)OlMailRecipientType.olTo;
    }

    public class AddressEntry : ComObject
    {
        static AddressEntry() { ExtensibleClassFactory.RegisterObjectCreationCallback(Unknown.Create); }

        private const string PR_SMTP_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";

        public AddressEntry(string name, string address, OlAddressEntryUserType addressEntryUserType)
        {
            Name = name;
            Address = address;
            AddressEntryUserType = addressEntryUserType;
        }

        public string Name { get; }
        public string Address { get; }
        public OlAddressEntryUserType AddressEntryUserType { get; }
        public AddressEntries Members { get; } = new AddressEntries();
        public PropertyAccessor PropertyAccessor { get; } = new PropertyAccessor();

        /// <summary>
        /// For an Exchange user, the user behind the entry: its primary SMTP address is the entry's
        /// PR_SMTP_ADDRESS property. Null for any other entry.
        /// </summary>
        public ExchangeUser GetExchangeUser()
        {
            if (AddressEntryUserType != OlAddressEntryUserType.olExchangeUserAddressEntry &&
                AddressEntryUserType != OlAddressEntryUserType.olExchangeRemoteUserAddressEntry)
                return null;
            // Outlook takes the user from the directory. Here the host must have set the entry's
            // PR_SMTP_ADDRESS property, or GetProperty throws KeyNotFoundException.
            return new ExchangeUser(Name, (string)PropertyAccessor.GetProperty(PR_SMTP_ADDRESS));
        }

        public ExchangeDistributionList GetExchangeDistributionList()
        {
            if (AddressEntryUserType != OlAddressEntryUserType.olExchangeDistributionListAddressEntry)
                return null;
            return new ExchangeDistributionList(Members);
        }
    }

    public class AddressEntries : ComObject, IEnumerable
    {
        static AddressEntries() { ExtensibleClassFactory.RegisterObjectCreationCallback(Unknown.Create); }

        private readonly List<AddressEntry> _entries = new List<AddressEntry>();

        public int Count => _entries.Count;

        public AddressEntry Add(AddressEntry entry)
        {
            _entries.Add(entry);
            return entry;
        }

        public IEnumerator GetEnumerator()
        {
            return _entries.GetEnumerator();
        }
    }

    public class ExchangeUser : ComObject
    {
        static ExchangeUser() { ExtensibleClassFactory.RegisterObjectCreationCallback(Unknown.Create); }

        internal ExchangeUser(string name, string primarySmtpAddress)
        {
            Name = name;
            PrimarySmtpAddress = primarySmtpAddress;
        }

        public string Name { get; }
        public string PrimarySmtpAddress { get; }
    }

    public class ExchangeDistributionList : ComObject
    {
        static ExchangeDistributionList() { ExtensibleClassFactory.RegisterObjectCreationCallback(Unknown.Create); }

        internal ExchangeDistributionList(AddressEntries members)
        {
            Members = members;
        }

        public AddressEntries Members { get; }
    }
}
