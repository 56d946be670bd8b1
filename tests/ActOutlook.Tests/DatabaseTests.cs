/*
 * Checks the add-in's CRM data services against database files that TestSupport builds, optionally
 * with preferences overridden. Most tests connect straight to such a file, and one goes through an
 * AddInHost and the service container. The tests cover finding contacts by any e-mail field,
 * reading the recording options again only after the server's cache is dropped, and turning raw
 * preference strings into option values and defaults. They also cover recording histories, and
 * adding and deleting activities.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Act.Outlook.API.Services;
using Act.Outlook.API.Services.Activities;
using Act.Outlook.API.Services.Integration;
using Act.Outlook.API.Services.Preferences;
using Act.WebAPI.Exceptions;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ActOutlook.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// TestSupport.Connect with no user gives this key as the sent-mail option key. With the
        /// user "nobody" the same setting's key loses its user part and becomes
        /// "_EMAIL/ACTEMAIL/HISTORYOPTION".
        /// </summary>
        private const string SentOption = "USR-ALICE_EMAIL/ACTEMAIL/HISTORYOPTION";
        private const string ReceivedOption = "USR-ALICE_EMAIL/ACTEMAIL/HISTORYINCOMINGOPTION";

        [Fact]
        public void ContactsAreFoundByAnyEmailFieldIgnoringCase()
        {
            var db = TestSupport.Connect(TestSupport.NewDatabase());
            var fields = db.Contacts.GetContactEmailFields(db.CancellationToken).Result.Select(f => f.name).ToList();
            Assert.Equal(new[] { "EmailAddress", "AltEmailAddress" }, fields);

            // The upper-case home address still finds c-carol through AltEmailAddress, and the
            // unknown address finds nothing. The results are expected in the order in which the
            // contacts appear in the database.
            var found = db.Contacts.GetContactsFromEmail(new List<string> { "CAROL.HOME@mail.com", "dave@client.com", "nobody@client.com" }, fields).Result;
            Assert.Equal(new[] { "c-carol", "c-dave" }, found.Select(c => c.Id));
            // Searching EmailAddress alone misses the home address, so it is held only in
            // AltEmailAddress.
            Assert.Empty(db.Contacts.GetContactsFromEmail(new List<string> { "carol.home@mail.com" }, new List<string> { "EmailAddress" }).Result);
            Assert.Equal("c-dave", db.Contacts.GetContactFromEmail("dave@client.com", fields).Result.Single().Id);
            // A lookup with no match is expected to give null, not an empty collection.
            Assert.Null(db.Contacts.GetContactFromEmail("nobody@client.com", fields).Result);
        }

        [Fact]
        public void RecordingOptionsAreReadAgainAfterTheServerRefreshes()
        {
            var path = TestSupport.NewDatabase();
            var db = TestSupport.Connect(path);
            Assert.Equal((int)HistoryEmailRecordingOption.MessageAndAttachments, db.Preferences.HistoryRecordOption);
            Assert.False(db.Preferences.IsHistoryPrivate);

            TestSupport.NewDatabase(path, (SentOption, "None"), ("USR-ALICE_EMAIL/ACTEMAIL/HISTORYPRIVATE", "True"));
            db.Preferences.SetRecordingOptions();
            Assert.Equal((int)HistoryEmailRecordingOption.MessageAndAttachments, db.Preferences.HistoryRecordOption);
            Assert.True(db.RefreshServerCache().Result);
            db.Preferences.SetRecordingOptions();
            Assert.Equal((int)HistoryEmailRecordingOption.None, db.Preferences.HistoryRecordOption);
            Assert.True(db.Preferences.IsHistoryPrivate);
            // The preference keeps its raw string value as it is stored in the file.
            Assert.Equal("None", db.Preferences.Preferences[SentOption].Value);
        }

        [Fact]
        public void OptionsUseTheUsersKeysAndDefaults()
        {
            // Passing null as the path lets TestSupport choose a new file. The four preferences
            // hold an unreadable value, a lower-case enum name, "yes" and a null value.
            var path = TestSupport.NewDatabase(null,
                ("USR-ALICE_EMAIL/ACTEMAIL/HISTORYATTACHOPTION", "garbage"),
                ("USR-ALICE_EMAIL/ACTEMAIL/HISTORYATTACHCONTACTTYPE", "carboncopy"),
                ("USR-ALICE_EMAIL/ACTEMAIL/HISTORYATTACHPRIVATE", "yes"),
                ("USR-ALICE_EMAIL/ACTEMAIL/INVITATIONCREATEACTIVITY", null));
            var options = new OptionsWrapper(TestSupport.Connect(path));
            Assert.Equal(SentOption, options.HistoryOptionKey);
            Assert.Equal(HistoryEmailRecordingOption.MessageAndAttachments, options.SentHistoryType);
            Assert.Equal(HistoryEmailRecordingOption.MessageOnly, options.ReceivedEmailHistoryType);
            Assert.True(options.ReceivedHistoryIsPrivate);
            // The test expects "yes" to read as false, not as true.
            Assert.False(options.HistoryAttachIsPrivate);
            Assert.False(options.NotifyNonExistingContacts);
            Assert.Equal(HistoryEmailRecordingOption.None, options.HistoryType);
            // The test expects "carboncopy" in lower case to give CarbonCopy, so the name is
            // matched ignoring case.
            Assert.Equal(HistoryContactsOption.CarbonCopy, options.ContactsToBeAttachedType);
            // A null value is expected to fall back to Create.
            Assert.Equal(AppointmentEditCreateOption.Create, options.AppointmentEditCreateOptions);

            var noUser = new OptionsWrapper(TestSupport.Connect(path, "nobody"));
            Assert.Equal("_EMAIL/ACTEMAIL/HISTORYOPTION", noUser.HistoryOptionKey);
            // A user with no key prefix is expected to get None here, unlike the default that the
            // connected user gets above.
            Assert.Equal(HistoryEmailRecordingOption.None, noUser.SentHistoryType);
        }

        [Fact]
        public void HistoryRecordsTheMailOnTheContacts()
        {
            using (var host = new AddInHost((ReceivedOption, "None")))
            {
                var db = ServiceContainer.Current.Get<IActDatabaseService>().PrimaryDatabase;
                var mail = new MailItemData(host.AddIn.OutlookApplication, host.Mail(Outlook.OlDefaultFolders.olFolderInbox, "carol@client.com", "Offer", TestSupport.Alice));
                var carol = db.Contacts.GetContactFromEmail("carol@client.com", new List<string> { "EmailAddress" }).Result;

                // The first call returns the id of the new history. The second call, with option
                // None, is expected to return null and record nothing, which leaves three
                // histories from four calls.
                var id = db.Activities.AddHistory(EmailOrigination.Received, carol, mail, HistoryEmailRecordingOption.MessageAndAttachments, true, true, true).Result;
                Assert.Null(db.Activities.AddHistory(EmailOrigination.Received, carol, mail, HistoryEmailRecordingOption.None, true, true, true).Result);
                // Although the option includes attachments, this call with all three flags false
                // is expected to store no attachment.
                db.Activities.AddHistory(EmailOrigination.Sent, carol, mail, HistoryEmailRecordingOption.MessageAndAttachments, false, false, false).Wait();
                db.Activities.AddHistory(EmailOrigination.Sent, carol, mail, HistoryEmailRecordingOption.MessageOnly, true, false, false).Wait();

                var histories = host.Database.Histories;
                Assert.Equal(3, histories.Count);
                var received = histories[0];
                Assert.Equal(id, received.Id);
                Assert.Equal(new[] { "c-carol" }, received.ContactIds);
                Assert.Equal(("Offer", "Offer body", "Received", true), (received.Regarding, received.Details, received.Origination, received.IsPrivate));
                // A received history is expected to start within a second of the mail's received
                // time, while a sent history takes SentOn exactly.
                Assert.Equal(mail.ReceivedTime, received.StartTime, TimeSpan.FromSeconds(1));
                Assert.Equal(File.ReadAllText(mail.MSGFileName), File.ReadAllText(Path.Combine("Attachments", received.Attachment)));
                Assert.Equal(("Sent", false, mail.SentOn), (histories[1].Origination, histories[1].IsPrivate, histories[1].StartTime));
                Assert.Null(histories[1].Attachment);
                Assert.Null(histories[2].Attachment);
            }
        }

        [Fact]
        public void ActivitiesAreAddedUnlessTurnedOffAndDeletedById()
        {
            var db = TestSupport.Connect(TestSupport.NewDatabase());
            var appointment = (Outlook.AppointmentItem)new Outlook.Application().CreateItem(Outlook.OlItemType.olAppointmentItem);
            appointment.Subject = "Review";
            appointment.Location = "Room 1";
            appointment.Start = DateTime.Today.AddHours(9);
            appointment.End = appointment.Start.AddHours(1);

            // CreateActivity returns true once the activity has been stored, and the stored
            // activity carries the appointment's EntryID, subject, location and times.
            Assert.True(db.Activities.CreateActivity(appointment, new OptionsWrapper(db)));
            var activity = db.Activities.GetActivities().Result.Single();
            Assert.Equal((appointment.EntryID, "Review", "Room 1", appointment.Start, appointment.End),
                (activity.OutlookEntryId, activity.Regarding, activity.Location, activity.StartTime, activity.EndTime));

            // Wait wraps the server's error in an AggregateException. Its inner WebApiException is
            // expected to carry NotFound for an id that does not exist.
            var error = Assert.Throws<AggregateException>(() => db.Activities.DeleteActivity("unknown").Wait());
            Assert.Equal(HttpStatusCode.NotFound, ((WebApiException)error.InnerException).StatusCode);
            db.Activities.DeleteActivity(activity.Id).Wait();
            Assert.Empty(db.Activities.GetActivities().Result);

            var turnedOff = TestSupport.Connect(TestSupport.NewDatabase(null, ("USR-ALICE_EMAIL/ACTEMAIL/INVITATIONCREATEACTIVITY", "None")));
            // With INVITATIONCREATEACTIVITY set to None, CreateActivity is expected to return
            // false and to add nothing.
            Assert.False(turnedOff.Activities.CreateActivity(appointment, new OptionsWrapper(turnedOff)));
            Assert.Empty(turnedOff.Activities.GetActivities().Result);
        }
    }
}
