// Stand-in for Outlook's object model (Outlook can't run here): mail and appointment items.
// The host fills in their fields and moves them into folders, as Outlook does when mail arrives,
// is sent or is accepted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// What every item of this stand-in has: an id, a subject and the folder that holds it.
    /// </summary>
    public abstract class OutlookItem : ComObject
    {
        public string EntryID { get; } = Guid.NewGuid().ToString("N").ToUpperInvariant();
        public Folder Parent { get; private set; }
        public string Subject { get; set; }

        public object Move(MAPIFolder DestFldr)
        {
            Parent?.Items.Remove(this);
            Parent = (Folder)DestFldr;
            Parent.Add(this);
            return this;
        }
    }

    public class MailItem : OutlookItem
    {
        static MailItem() { ExtensibleClassFactory.RegisterObjectCreationCallback(Unknown.Create); }

        private readonly Application _application;

        internal MailItem(Application application)
        {
            _application = application;
        }

        public string HTMLBody { get; set; } = string.Empty;
        public string Body { get; set; } = string.Empty;
        public OlImportance Importance { get; set; } = OlImportance.olImportanceNormal;
        public bool Sent { get; set; }
        public DateTime SentOn { get; set; }
        public DateTime ReceivedTime { get; set; }
        public string SenderEmailAddress { get; set; }
        public string SenderName { get; set; }
        public string SenderEmailType { get; set; }
        public AddressEntry Sender { get; set; }
        public Recipients Recipients { get; } = new Recipients();
        public PropertyAccessor PropertyAccessor { get; } = new PropertyAccessor();
        public int Size => SaveText().Length;

        /// <summary>
        /// The names of the To recipients; setting it replaces them with the addresses given,
        /// separated by semicolons.
        /// </summary>
        public string To
        {
            get { return string.Join("; ", Recipients.OfType(OlMailRecipientType.olTo).Select(r => r.AddressEntry.Name)); }
            set
            {
                Recipients.RemoveType(OlMailRecipientType.olTo);
                foreach (var address in value.Split(';').Select(a => a.Trim()).Where(a => a.Length > 0))
                    Recipients.Add(address);
            }
        }

        public void Display()
        {
            _application.Inspectors.Add(this);
        }

        public void SaveAs(string Path)
        {
            File.WriteAllText(Path, SaveText());
        }

        private string SaveText()
        {
            var lines = new List<string>
            {
                $"Subject: {Subject}",
                $"From: {SenderName} <{SenderEmailAddress}>",
                $"To: {To}"
            };
            lines.AddRange(PropertyAccessor.Values.Select(p => $"{p.Key}: {p.Value}"));
            lines.Add(string.Empty);
            lines.Add(Body);
            return string.Join(Environment.NewLine, lines);
        }
    }

    public class AppointmentItem : OutlookItem
    {
        static AppointmentItem() { ExtensibleClassFactory.RegisterObjectCreationCallback(Unknown.Create); }

        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Location { get; set; }
        public bool ResponseRequested { get; set; }
        public OlResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// The organizer's SMTP address.
        /// </summary>
        public string Organizer { get; set; }

        public AddressEntry GetOrganizer()
        {
            return new AddressEntry(Organizer, Organizer, OlAddressEntryUserType.olSmtpAddressEntry);
        }
    }

    public class PropertyAccessor : ComObject
    {
        static PropertyAccessor() { ExtensibleClassFactory.RegisterObjectCreationCallback(Unknown.Create); }

        internal Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Throws KeyNotFoundException for a property that was never set, as Outlook throws for a
        /// property the item lacks.
        /// </summary>
        public object GetProperty(string SchemaName)
        {
            return Values[SchemaName];
        }

        public void SetProperty(string SchemaName, object Value)
        {
            Values[SchemaName] = Value;
        }
    }
}
