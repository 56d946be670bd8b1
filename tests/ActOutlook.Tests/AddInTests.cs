using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Act.Outlook.API.Services;
using Act.Outlook.API.Services.Activities;
using Act.Outlook.API.Services.Integration;
using Act.Outlook.UI.ViewModels;
using Act.WebAPI.Contracts;
using ActOutlookAddIn;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ActOutlook.Tests
{
    public class AddInTests
    {
        private const Outlook.OlDefaultFolders Inbox = Outlook.OlDefaultFolders.olFolderInbox;
        private const Outlook.OlDefaultFolders SentItems = Outlook.OlDefaultFolders.olFolderSentMail;

        [Fact]
        public void ReceivedMailIsRecordedOnceOnTheSendersContact()
        {
            using (var host = new AddInHost())
            {
                // The sender is given in mixed case, yet the history is expected on c-carol, so
                // the sender must be matched to the contact ignoring case.
                host.Mail(Inbox, "Carol@Client.com", "Question", TestSupport.Alice);
                // The received mail is recorded off the test's thread, so the test polls until the
                // first history appears instead of asserting at once.
                TestSupport.WaitFor(() => host.Database.Histories.Count > 0);
                // Gives a second, duplicate recording of the same mail time to arrive, so that
                // Assert.Single below can catch it; without the pause a late duplicate would go
                // unnoticed.
                Thread.Sleep(200);
                var history = Assert.Single(host.Database.Histories);
                Assert.Equal(new[] { "c-carol" }, history.ContactIds);
                // Under the host's default options, received mail is expected to be recorded as
                // private and without an attachment.
                Assert.Equal(("Received", "Question", true), (history.Origination, history.Regarding, history.IsPrivate));
                Assert.Null(history.Attachment);
            }
        }

        [Fact]
        public void SentMailIsRecordedOnTheMatchedRecipients()
        {
            using (var host = new AddInHost())
            {
                // Outlook raises the event on its UI thread, which runs what is posted to it only
                // once the handler has returned.
                var uiThread = new Thread(() =>
                {
                    SynchronizationContext.SetSynchronizationContext(new UiThreadContext());
                    host.Mail(SentItems, TestSupport.Alice, "Offer", "carol@client.com", "bob@example.com", TestSupport.Alice, "new@client.com");
                }) { IsBackground = true };
                uiThread.Start();
                // Join returns false after five seconds if the handler is still running, and the
                // test then fails here instead of hanging.
                Assert.True(uiThread.Join(5000));
                // The assertions run right after the thread ends, with nothing posted to
                // UiThreadContext ever run. The history must therefore have been written without
                // relying on a continuation posted back to the UI thread.
                var history = Assert.Single(host.Database.Histories);
                Assert.Equal(new[] { "c-carol" }, history.ContactIds);
                Assert.Equal("Sent", history.Origination);
                Assert.NotNull(history.Attachment);
            }
            // With these two preferences set, the same mail is expected to be recorded on Alice's
            // own record and on bob as well. Each address is still expected to add its contact
            // only once, although Alice appears twice.
            using (var host = new AddInHost(("USR-ALICE_EMAIL/ACTEMAIL/HISTORYSENDEXCLUDEMYRECORD", "false"), ("EMAIL/ACTEMAIL/HISTORYOPTION", "true")))
            {
                host.Mail(SentItems, TestSupport.Alice, "Offer", "carol@client.com", "bob@example.com", TestSupport.Alice);
                Assert.Equal(new[] { "c-alice", "c-bob", "c-carol" }, Assert.Single(host.Database.Histories).ContactIds.OrderBy(id => id));
            }
        }

        /// <summary>
        /// What is posted waits for the thread, which the test holds in the handler to the end.
        /// </summary>
        private class UiThreadContext : SynchronizationContext
        {
            /// <summary>
            /// Discards the callback, so anything the add-in posts back to this context never runs.
            /// Send is not overridden and, as in the base class, runs the callback at once on the
            /// calling thread.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
            }
        }

        [Fact]
        public void AcceptedInvitationBecomesAnActivity()
        {
            using (var host = new AddInHost())
            {
                // Given no response status, the invitation from carol is the one expected to
                // become an activity. Alice's own meeting and the one dave's invitation that was
                // declined both add nothing.
                var invitation = host.Appointment("carol@client.com", "Review");
                host.Appointment(TestSupport.Alice, "Own meeting");
                host.Appointment("dave@client.com", "Declined", Outlook.OlResponseStatus.olResponseDeclined);
                var activity = Assert.Single(host.Database.Activities);
                // The activity keeps the appointment's EntryID, which is how it is tied back to
                // the Outlook item.
                Assert.Equal((invitation.EntryID, "Review"), (activity.OutlookEntryId, activity.Regarding));
            }
        }

        [Fact]
        public void QuitDropsTheActivitiesOfDeletedAppointments()
        {
            using (var host = new AddInHost())
            {
                var deleted = host.Appointment("carol@client.com", "Cancelled");
                var kept = host.Appointment("dave@client.com", "Kept");
                // Moving the appointment into Deleted Items is what marks it as deleted. The other
                // appointment stays open in an inspector, so that the test also checks Quit with a
                // window still open.
                deleted.Move(host.Folder(Outlook.OlDefaultFolders.olFolderDeletedItems));
                host.Application.Inspectors.Add(kept);

                host.Application.Quit();
                // After Quit, only the activity of the appointment that was kept is expected to
                // remain.
                Assert.Equal(kept.EntryID, Assert.Single(host.Database.Activities).OutlookEntryId);
                // InspectorWindows is static, so Quit has to empty it. Otherwise a window left in
                // it would still be there for whatever reads the list later in the process.
                Assert.Empty(OutlookApplication.InspectorWindows);
            }
        }

        [Fact]
        public void WindowsAreFollowedUntilTheyClose()
        {
            using (var host = new AddInHost())
            {
                var explorer = host.Application.Explorers.Add();
                // host.Mail returns the mail item, which becomes the inspector's CurrentItem.
                var inspector = host.Application.Inspectors.Add(host.Mail(Inbox, "carol@client.com", "Open", TestSupport.Alice));
                Assert.Same(explorer, Assert.Single(OutlookApplication.ExplorerWindows).Explorer);
                Assert.Same(inspector, Assert.Single(OutlookApplication.InspectorWindows).Inspector);
                // Two invalidations are expected by this point, after one explorer and one
                // inspector have opened.
                Assert.Equal(2, host.Invalidations);

                // The stub's Close raises the Close event to which the add-in subscribed through
                // the event interface, and each window is expected to drop out of the add-in's
                // list.
                explorer.Close();
                inspector.Close();
                Assert.Empty(OutlookApplication.ExplorerWindows);
                Assert.Empty(OutlookApplication.InspectorWindows);
            }
        }

        [Fact]
        public void SelectedMailIsHandedToTheSidePanel()
        {
            using (var host = new AddInHost())
            {
                MailItemData selected = null;
                ServiceContainer.Current.Get<IOutLookEventService>().OnEmailSelected += (s, e) => selected = e.MailItemData;
                // The assertion follows at once, so OnEmailSelected has to be raised while
                // AddToSelection is running. If it never fires, selected stays null and the next
                // line throws.
                host.Explorer.AddToSelection(host.Mail(Inbox, "carol@client.com", "Pick me", TestSupport.Alice));
                Assert.Equal("Pick me", selected.Subject);
            }
        }

        [Fact]
        public void NewMailOpensAndTheActiveMailGivesTheTemplate()
        {
            using (var host = new AddInHost())
            {
                var events = ServiceContainer.Current.Get<IOutLookEventService>();
                var selected = host.Mail(Inbox, "carol@client.com", "Selected", TestSupport.Alice);
                // Selecting this mail makes it the fallback that GetActiveEmailTemplate is
                // expected to return once the draft's inspector closes.
                host.Explorer.AddToSelection(selected);

                events.CreateEmail("dave@client.com");
                var inspector = host.Application.ActiveInspector();
                var draft = (Outlook.MailItem)inspector.CurrentItem;
                // The new draft is expected to be addressed to dave and to carry low importance.
                Assert.Equal(("dave@client.com", Outlook.OlImportance.olImportanceLow), (draft.To, draft.Importance));
                draft.HTMLBody = "<p>Draft</p>";
                // While the draft's inspector is open, the template is expected to be the draft's
                // HTML body.
                Assert.Equal("<p>Draft</p>", events.GetActiveEmailTemplate());
                inspector.Close();
                Assert.Equal(selected.HTMLBody, events.GetActiveEmailTemplate());
            }
        }

        [Fact]
        public void EmailFieldsAreKeptOnlyOnceFound()
        {
            using (var host = new AddInHost())
            {
                var withoutFields = XDocument.Load(host.DatabasePath);
                // Empties the EmailFields element of the database file, so the server has no
                // e-mail fields to report.
                withoutFields.Root.Element("EmailFields").RemoveNodes();
                withoutFields.Save(host.DatabasePath);
                var app = host.AddIn.OutlookApplication;
                Assert.Empty(app.EmailFields().Result);

                TestSupport.NewDatabase(host.DatabasePath);
                // After the file has been rewritten with its two fields, the next call is expected
                // to return them, so an empty answer is not kept.
                Assert.Equal(new[] { "EmailAddress", "AltEmailAddress" }, app.EmailFields().Result);
                withoutFields.Save(host.DatabasePath);
                // The file has been restored without fields, yet two are still expected, so a list
                // once found is kept and not asked for again.
                Assert.Equal(2, app.EmailFields().Result.Count);
            }
        }

        [Fact]
        public void AttachDialogAddsTheChosenContactsOnOkOnly()
        {
            using (var host = new AddInHost())
            {
                var db = ServiceContainer.Current.Get<IActDatabaseService>().PrimaryDatabase;
                var mail = new MailItemData(host.AddIn.OutlookApplication,
                    host.Mail(Outlook.OlDefaultFolders.olFolderOutbox, TestSupport.Alice, "Intro", "new@client.com", "other@client.com"));
                var chosen = new Contact { EmailAddress = "new@client.com" };
                var dropped = new Contact { EmailAddress = "other@client.com" };
                int closes = 0;

                var cancelled = new AttachResultsDialogViewModel(db) { MailData = mail, HistoryRecordingOption = HistoryEmailRecordingOption.MessageOnly };
                cancelled.CloseRequested += (s, e) => closes++;
                cancelled.SetCreateContact(chosen, true);
                cancelled.Cancel();
                // Cancel is expected to close the dialog once and leave it not accepted. The
                // database keeps its starting four contacts, so the contact chosen before
                // cancelling is not created.
                Assert.Equal((1, false, 4), (closes, cancelled.Accepted, host.Database.Contacts.Count));

                var accepted = new AttachResultsDialogViewModel(db) { MailData = mail, HistoryRecordingOption = HistoryEmailRecordingOption.MessageOnly, IsPrivate = true };
                accepted.CloseRequested += (s, e) => closes++;
                accepted.SetCreateContact(chosen, true);
                accepted.SetCreateContact(dropped, true);
                accepted.SetCreateContact(dropped, false);
                accepted.Ok().Wait();

                // closes counts both dialogs, so 2 means that each of them asked to close exactly
                // once.
                Assert.Equal((2, true), (closes, accepted.Accepted));
                var created = host.Database.Contacts.Single(c => c.EmailAddress == "new@client.com");
                Assert.DoesNotContain(host.Database.Contacts, c => c.EmailAddress == "other@client.com");
                var history = Assert.Single(host.Database.Histories);
                // The history is expected to point only at the newly created contact, to take the
                // mail's subject and to be private because IsPrivate was set on the view model.
                Assert.Equal((created.Id, "Intro", true), (history.ContactIds.Single(), history.Regarding, history.IsPrivate));
            }
        }
    }
}
