/*
 * Exercises the add-in's services one at a time: settings and templates kept in files, the theme
 * read from the Office registry key, users loaded from a test database, command and event relays,
 * the debug logger, and the recipient lists used for quick attach. Several tests touch state
 * outside the test itself, such as the registry, the settings file and the static
 * ServiceContainer.Notifications. Each test therefore writes what it reads before asserting and
 * puts the notification service back afterwards. The logger cases run their writing step in a
 * separate application domain, so each one reads its own configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Act.Outlook.API.Services;
using Act.Outlook.API.Services.Activities;
using Act.Outlook.API.Services.Integration;
using Act.Outlook.API.Services.Logging;
using Act.Outlook.API.Services.Templates;
using Act.Outlook.API.Services.Users;
using Act.WebAPI;
using Act.WebAPI.Repository;
using ActOutlookAddIn;
using Microsoft.Win32;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ActOutlook.Tests
{
    public class ServicesTests
    {
        [Fact]
        public void SettingsAreWrittenWithDefaultsAndReadBack()
        {
            // Deleting the file first makes the constructor create it again from defaults, which
            // is what the next assert reads.
            var file = Path.Combine(PathProvider.RootFolder(), "Act.Outlook.Settings.xml");
            File.Delete(file);
            var settings = new SettingsService();
            Assert.Contains("tel:{0}", File.ReadAllText(file));

            int changes = 0;
            settings.SettingsChanged += (s, e) => changes++;
            settings.Set("PanelWidth", 320);
            settings.SaveSettings();

            var reread = new SettingsService();
            // Exactly one change event is raised for one Set followed by SaveSettings;
            // constructing a second service does not add to the count on the first.
            Assert.Equal(1, changes);
            Assert.Equal(320, reread.Get("PanelWidth", 0));
            Assert.Equal("tel:{0}", reread.Get("CallLinkFormat", ""));
            // A key that is not stored returns the caller's default, here "none".
            Assert.Equal("none", reread.Get("Missing", "none"));
        }

        [Fact]
        public void TemplateIsSavedListedAndRead()
        {
            var id = Guid.NewGuid().ToString();
            // Each template is saved through its own service instance, so the listing below can
            // only see them through what was written to storage.
            new TemplateService().Save(new TemplateDescription { Id = id, Name = "Welcome" }, "<p>Hello</p>");
            new TemplateService().Save(new TemplateDescription { Id = Guid.NewGuid().ToString(), Name = "Reminder" }, "<p>Soon</p>");

            var templates = new TemplateService();
            Assert.Equal("Welcome", templates.GetTemplates().Single(t => t.Id == id).Name);
            Assert.Equal("<p>Hello</p>", templates.GetTemplateBody(id));
            // An unknown id gives an empty body, not null or an exception.
            Assert.Equal(string.Empty, templates.GetTemplateBody("unknown"));
        }

        [Fact]
        public void ThemeChangeIsRaisedOnTheNextTick()
        {
            const string key = @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Office\16.0\Common";
            // A stored value of 3 reads as "DarkGray" and 4 as "Black", as the asserts below show.
            Registry.SetValue(key, "UI Theme", 3, RegistryValueKind.DWord);
            using (var themes = new ThemeService())
            {
                Assert.Equal("DarkGray", themes.CurrentTheme);
                ThemeChangedEventArgs change = null;
                themes.ThemeChanged += (s, e) => change = e;
                Registry.SetValue(key, "UI Theme", 4, RegistryValueKind.DWord);
                var until = DateTime.Now.AddSeconds(8);
                // DoEvents processes this thread's pending window messages while the test waits,
                // giving the service's change notice a chance to run; the wait gives up after
                // eight seconds.
                while (change == null && DateTime.Now < until)
                    Application.DoEvents();
                Assert.Equal("DarkGray", change.PriorTheme);
                Assert.Equal("Black", change.CurrentTheme);
            }
        }

        [Fact]
        public void UsersAreLoadedAndTheCurrentOnePickedByRegistryName()
        {
            // The registry holds the name in upper case ("BOB"), yet the current user picked is
            // the one with id "usr-bob".
            TestSupport.SetCrmUser("BOB");
            var log = new LogSupport();
            var users = new UserService(new ApiClient(TestSupport.NewDatabase()), log);
            Assert.True(users.LoadUserInfos("ActTest").Result);
            Assert.Equal(2, users.UserInfos.Count);
            Assert.Equal("usr-bob", users.CurrentUserInfo.Id);

            // A database file that does not exist makes loading report false and leaves no current
            // user.
            var failing = new UserService(new ApiClient("missing.xml"), log);
            Assert.False(failing.LoadUserInfos("ActTest").Result);
            Assert.Null(failing.CurrentUserInfo);
        }

        [Fact]
        public void CommandsAndEventsReachTheirSubscribers()
        {
            var commands = new CoreCommandService();
            var invoked = new List<string>();
            commands.OnInvokeCoreCommand += (s, e) => invoked.Add(e.CommandName);
            // The command arrives at the subscriber as the lower-case name "quickattach".
            commands.InvokeCoreCommand(this, CoreCommands.QuickAttach);
            Assert.Equal(new[] { "quickattach" }, invoked);

            var events = new OutLookEventService();
            // Before any template handler is subscribed, asking for the active template gives
            // null.
            Assert.Null(events.GetActiveEmailTemplate());
            events.OnEmailCreate += (s, e) => invoked.Add(e.EmailAddress);
            events.OnContactSelected += (s, e) => invoked.Add(e.Id);
            events.OnToggleSidebar += (s, e) => invoked.Add("sidebar");
            events.OnGetEmailTemplateCreate += (s, e) => e.EmailTemplate = "<p/>";
            events.CreateEmail("carol@client.com");
            events.RaiseSelectedContactChanged("c-carol");
            events.ToggleSidebar();
            // Handlers run during the calls that raise them, so the entries appear in the order
            // the calls were made, after the earlier command.
            Assert.Equal(new[] { "quickattach", "carol@client.com", "c-carol", "sidebar" }, invoked);
            Assert.Equal("<p/>", events.GetActiveEmailTemplate());
        }

        /// <summary>
        /// Logger reads its settings from the application's configuration, so each case runs in
        /// an application domain of its own configuration.
        /// </summary>
        [Theory]
        [InlineData("Yes", 1)]
        [InlineData("No", 0)]
        public void DebugLogWritesOnlyWhenOn(string debugLog, int files)
        {
            // A fresh folder per case keeps files from an earlier run out of the count.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            var config = Path.Combine(folder, "log.config");
            File.WriteAllText(config, "<configuration><appSettings>" +
                $"<add key='DebugLog' value='{debugLog}'/><add key='DebugIncludeThreads' value='true'/>" +
                $"<add key='LogPath' value='{folder}/logs'/></appSettings></configuration>");
            var domain = AppDomain.CreateDomain("log", null, new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = config
            });
            // DoCallBack runs WriteLogLines inside the new domain, where the configuration above
            // is in force; unloading it afterwards releases that domain before its files are
            // counted.
            domain.DoCallBack(WriteLogLines);
            AppDomain.Unload(domain);

            // With logging off the logs folder may never be created, which counts as zero files.
            var logs = Directory.Exists(folder + "/logs") ? Directory.GetFiles(folder + "/logs") : new string[0];
            Assert.Equal(files, logs.Length);
            if (files > 0)
            {
                var lines = File.ReadAllLines(logs[0]);
                // 400 lines from 400 calls split across two loggers show that both wrote to the
                // same file and none of the concurrent writes were lost.
                Assert.Equal(400, lines.Length);
                // Each line holds a timestamp, the add-in name, the method being entered, and the
                // thread details turned on by DebugIncludeThreads.
                Assert.All(lines, line => Assert.Matches(@"^\d{4}-\d\d-\d\dT[\d:.+-]+, ActOutlookAddin \* >>Type_Method\(\), ManagedThreadId: \d+ \[0x[0-9a-f]{4,}\], IsThreadPoolThread: \w+, IsBackground: \w+, ApartmentState: \w+$", line));
            }
        }

        /// <summary>
        /// Received mail is recorded on the thread pool, so the log is written from several threads
        /// at once; two loggers made in the same second share its file.
        /// </summary>
        private static void WriteLogLines()
        {
            // Waits until the current second is at most half gone, so both loggers below are
            // created within one second. For example, starting at 700 ms it sleeps until the clock
            // passes into the next second.
            while (DateTime.Now.Millisecond > 500)
                System.Threading.Thread.Sleep(10);
            var logs = new[] { new LogSupport(), new LogSupport() };
            // Even indices go to the first logger and odd to the second, 200 calls each, run in
            // parallel.
            System.Threading.Tasks.Parallel.For(0, 400, i => logs[i % 2].BeginMethod("Type", "Method"));
        }

        [Fact]
        public void QuickAttachListsTheChosenRecipients()
        {
            using (var host = new AddInHost())
            {
                var app = host.AddIn.OutlookApplication;
                var mail = host.Mail(Outlook.OlDefaultFolders.olFolderInbox, "carol@client.com", "Plan", TestSupport.Alice, "dave@client.com");
                mail.Recipients.Add("eve@client.com").Type = (int)Outlook.OlMailRecipientType.olCC;
                var data = new MailItemData(app, mail);

                // Joins the addresses of the list built for one option, so both their choice and
                // their order can be compared as text.
                string Addresses(HistoryContactsOption option, bool excludeMe) =>
                    string.Join(",", new RecipientInfoList(app, data, option, excludeMe).Select(r => r.EmailAddress));
                Assert.Equal("carol@client.com", Addresses(HistoryContactsOption.From, true));
                Assert.Equal("dave@client.com", Addresses(HistoryContactsOption.To, true));
                // Without excluding the account's own address, alice appears ahead of dave in the
                // To list.
                Assert.Equal("alice@example.com,dave@client.com", Addresses(HistoryContactsOption.To, false));
                Assert.Equal("eve@client.com", Addresses(HistoryContactsOption.CarbonCopy, true));
                // All gives To recipients first, then CC, then the sender.
                Assert.Equal("dave@client.com,eve@client.com,carol@client.com", Addresses(HistoryContactsOption.All, true));

                var notifications = new List<string>();
                var shown = ServiceContainer.Notifications;
                // The notification service is static, so it is swapped here and restored in the
                // finally block even if an assert fails.
                ServiceContainer.Notifications = new RecordingNotifications(notifications);
                try
                {
                    var sent = new MailItemData(app, host.Mail(Outlook.OlDefaultFolders.olFolderSentMail, TestSupport.Alice, "Offer", "dave@client.com"));
                    // For a mail sent by the account's own address, From with excludeMe gives an
                    // empty list and raises one notification mentioning "own record".
                    Assert.Empty(new RecipientInfoList(app, sent, HistoryContactsOption.From, true));
                    Assert.Contains("own record", Assert.Single(notifications));
                }
                finally
                {
                    ServiceContainer.Notifications = shown;
                }
            }
        }

        /// <summary>
        /// Records only the message of each notification and drops the title, so the test can
        /// assert on what was shown.
        /// </summary>
        private class RecordingNotifications : INotificationService
        {
            private readonly List<string> _messages;

            public RecordingNotifications(List<string> messages)
            {
                _messages = messages;
            }

            public void ShowNotification(string title, string message)
            {
                _messages.Add(message);
            }
        }
    }
}
