/*
 * Checks the helpers that turn Outlook address entries, text, lists, selections and mail items
 * into the values the add-in records. Address entries are built by Entry with nested members and
 * read back through GetEmailAddress and DeconstructAddressEntry. Mail items come from an
 * AddInHost, whose store must be shaped before the add-in starts. Each MailItemData snapshot is
 * then checked for the root folder it reports and for the text of the message file it writes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Act.Outlook.API.Services.Integration;
using Act.Outlook.API.Services.Logging;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ActOutlook.Tests
{
    public class OutlookItemTests
    {
        /// <summary>
        /// Setting this property on an entry is what lets GetEmailAddress return an SMTP address
        /// for an entry whose own address is a directory path.
        /// </summary>
        private const string SmtpTag = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";
        /// <summary>
        /// The draft case stores 9 here on the item, then expects the written message file to show
        /// 1 while the item still holds 9.
        /// </summary>
        private const string FlagsTag = "http://schemas.microsoft.com/mapi/proptag/0x0E070003";

        /// <summary>
        /// The display name is the text before the first '@', or the whole string when there is
        /// none, as for "team". Members are added in argument order, which fixes the order of the
        /// expanded addresses.
        /// </summary>
        private static Outlook.AddressEntry Entry(string address, Outlook.OlAddressEntryUserType type, params Outlook.AddressEntry[] members)
        {
            var entry = new Outlook.AddressEntry(address.Split('@')[0], address, type);
            foreach (var member in members)
                entry.Members.Add(member);
            return entry;
        }

        /// <summary>
        /// Expands the entry through the add-in's own deconstruction and joins the resulting
        /// addresses with commas, so an entry that yields nothing compares equal to an empty
        /// string.
        /// </summary>
        private static string Addresses(Outlook.AddressEntry entry)
        {
            return string.Join(",", OutlookSupportMethods.DeconstructAddressEntry(entry, new LogSupport()).Select(r => r.EmailAddress));
        }

        [Fact]
        public void AddressEntriesResolveToSmtpAddresses()
        {
            // Frank's own address is a directory path; only the property set below gives him an
            // SMTP address.
            var frank = Entry("/o=org/cn=frank", Outlook.OlAddressEntryUserType.olExchangeUserAddressEntry);
            frank.PropertyAccessor.SetProperty(SmtpTag, "frank@example.com");
            var gina = Entry("gina@client.com", Outlook.OlAddressEntryUserType.olSmtpAddressEntry);
            var team = Entry("team", Outlook.OlAddressEntryUserType.olOutlookDistributionListAddressEntry, frank, gina);
            var staff = Entry("staff", Outlook.OlAddressEntryUserType.olExchangeDistributionListAddressEntry, team);
            // A list of 100 members, each with a plain SMTP address.
            var everyone = Entry("everyone", Outlook.OlAddressEntryUserType.olExchangeDistributionListAddressEntry,
                Enumerable.Range(0, 100).Select(i => Entry($"m{i}@client.com", Outlook.OlAddressEntryUserType.olSmtpAddressEntry)).ToArray());

            Assert.Equal("frank@example.com", frank.GetEmailAddress());
            Assert.Equal("gina@client.com", gina.GetEmailAddress());
            // A null entry gives an empty string rather than throwing.
            Assert.Equal(string.Empty, ((Outlook.AddressEntry)null).GetEmailAddress());
            Assert.Equal("frank@example.com", Addresses(frank));
            // Staff holds only team, which holds frank and gina, so two levels of nesting flatten
            // to both addresses in member order.
            Assert.Equal("frank@example.com,gina@client.com", Addresses(staff));
            // Although every member has an address, a list of 100 members expands to no addresses
            // at all.
            Assert.Equal(string.Empty, Addresses(everyone));
        }

        [Fact]
        public void TextListsAndSelectionsAreCheckedAndShortened()
        {
            // The 22-character subject keeps its first 15 characters followed by "..."; the
            // five-character "Short" is returned unchanged.
            Assert.Equal("Quarterly repor...", "Quarterly report draft".TruncateString());
            Assert.Equal("Short", "Short".TruncateString());
            var names = Enumerable.Range(1, 13).Select(i => i.ToString()).ToList();
            // With 13 names the last element reads "<3 more>", counting the three names left out;
            // the next assert shows the source list still holds all 13.
            Assert.Equal("<3 more>", names.TruncateList().Last());
            Assert.Equal(13, names.Count);

            var outlook = new Outlook.Application();
            var explorer = outlook.Explorers.Add();
            // An empty selection fails the check, a single mail passes, and adding an appointment
            // to that mail makes it fail again.
            Assert.False(explorer.Selection.EnsureMainItems());
            explorer.AddToSelection(outlook.CreateItem(Outlook.OlItemType.olMailItem));
            Assert.True(explorer.Selection.EnsureMainItems());
            explorer.AddToSelection(outlook.CreateItem(Outlook.OlItemType.olAppointmentItem));
            Assert.False(explorer.Selection.EnsureMainItems());
        }

        /// <summary>
        /// The account's Sent Items tree holds a mail subfolder; the Inbox's holds a calendar whose
        /// mail subfolder is therefore outside it.
        /// </summary>
        [Fact]
        public void MailSnapshotFindsItsFolderAndCopiesTheMessage()
        {
            // The callback runs before logon, so these folders already exist when the add-in first
            // reads the store; the test keeps them to move mail into later.
            Outlook.Folder archive = null, hidden = null;
            using (var host = new AddInHost(store =>
            {
                archive = store.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderSentMail).Folders.Add("Archive", Outlook.OlItemType.olMailItem);
                hidden = store.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox).Folders
                    .Add("Planning", Outlook.OlItemType.olAppointmentItem).Folders.Add("Notes", Outlook.OlItemType.olMailItem);
            }, ("USR-ALICE_EMAIL/ACTEMAIL/HISTORYINCOMINGOPTION", "None")))
            {
                var app = host.AddIn.OutlookApplication;
                var received = new MailItemData(app, host.Mail(Outlook.OlDefaultFolders.olFolderInbox, "carol@client.com", "Hello", TestSupport.Alice));
                Assert.Equal(MailItemRootFolder.Inbox, received.MailItemRootFolder);
                // The host wrote an img tag into this body, and the snapshot's HTML comes back
                // with only the paragraph text.
                Assert.Equal("<p>Hello</p>", received.HTMLBody);
                Assert.Equal("carol@client.com", received.Originator.EmailAddress);
                Assert.Contains("Subject: Hello", File.ReadAllText(received.MSGFileName));

                var archived = host.Mail(Outlook.OlDefaultFolders.olFolderOutbox, TestSupport.Alice, "Old", "dave@client.com");
                archived.Move(archive);
                // A subfolder under Sent Items still counts as Sent.
                Assert.Equal(MailItemRootFolder.Sent, new MailItemData(app, archived).MailItemRootFolder);
                var note = host.Mail(Outlook.OlDefaultFolders.olFolderOutbox, "dave@client.com", "Note", TestSupport.Alice);
                note.Move(hidden);
                // Notes sits below a calendar folder inside the Inbox, and the snapshot reports it
                // as Unknown rather than Inbox.
                Assert.Equal(MailItemRootFolder.Unknown, new MailItemData(app, note).MailItemRootFolder);

                var draft = host.Mail(Outlook.OlDefaultFolders.olFolderOutbox, TestSupport.Alice, "Draft", "dave@client.com");
                draft.Sent = false;
                // An unsent item carrying a flags value of 9 also reports an Unknown root folder.
                draft.PropertyAccessor.SetProperty(FlagsTag, 9);
                var unsent = new MailItemData(app, draft);
                Assert.Equal(MailItemRootFolder.Unknown, unsent.MailItemRootFolder);
                // The written file carries a flags value of 1, while the check after it shows the
                // item itself still holds 9.
                Assert.Contains(FlagsTag + ": 1", File.ReadAllText(unsent.MSGFileName));
                Assert.Equal(9, draft.PropertyAccessor.GetProperty(FlagsTag));
                var flagless = host.Mail(Outlook.OlDefaultFolders.olFolderOutbox, TestSupport.Alice, "Flagless", "dave@client.com");
                flagless.Sent = false;
                // An unsent item with no flags property set is still written out with its subject.
                Assert.Contains("Subject: Flagless", File.ReadAllText(new MailItemData(app, flagless).MSGFileName));
            }
        }

        [Fact]
        public void SenderOfAnotherTypeIsResolvedThroughItsEntry()
        {
            using (var host = new AddInHost())
            {
                // With the type set to "EX" and no sender entry attached, the raw directory path
                // comes back unchanged.
                var mail = host.Mail(Outlook.OlDefaultFolders.olFolderOutbox, "/o=org/cn=frank", "Hi", TestSupport.Alice);
                mail.SenderEmailType = "EX";
                var log = new LogSupport();
                Assert.Equal("/o=org/cn=frank", OutlookSupportMethods.GetSenderEmail(host.AddIn.OutlookApplication, mail, log).EmailAddress);

                var frank = new Outlook.AddressEntry("Frank", "/o=org/cn=frank", Outlook.OlAddressEntryUserType.olExchangeUserAddressEntry);
                frank.PropertyAccessor.SetProperty(SmtpTag, "frank@example.com");
                mail.Sender = frank;
                // Once a sender entry with the SMTP property is attached, that property wins over
                // the raw sender address.
                Assert.Equal("frank@example.com", OutlookSupportMethods.GetSenderEmail(host.AddIn.OutlookApplication, mail, log).EmailAddress);

                mail.Sender = new Outlook.AddressEntry("Nobody", "x", Outlook.OlAddressEntryUserType.olExchangeDistributionListAddressEntry);
                // A distribution-list entry as sender gives a null address, not an empty string.
                Assert.Null(OutlookSupportMethods.GetSenderEmail(host.AddIn.OutlookApplication, mail, log).EmailAddress);
            }
        }
    }
}
