using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using Act.Outlook.API.Services;
using Act.Outlook.API.Services.Database;
using Act.Outlook.API.Services.Logging;
using Act.WebAPI;
using Act.WebAPI.Repository;
using ActOutlookAddIn;
using Microsoft.Office.Core;
using Microsoft.Win32;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

// The add-in keeps its Outlook objects and services in static state, as in Outlook's process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ActOutlook.Tests
{
    internal static class TestSupport
    {
        public const string Alice = "alice@example.com";

        static TestSupport()
        {
            ServiceContainer.Current.Register<ILogSupport>(new LogSupport());
        }

        /// <summary>
        /// A copy of the sample database at path, with the given preferences set (null removes one).
        /// </summary>
        public static string NewDatabase(string path = null, params (string Id, string Value)[] preferences)
        {
            path = path ?? Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            var document = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleDatabase.xml"));
            foreach (var (id, value) in preferences)
            {
                var preferenceList = document.Root.Element("Preferences");
                preferenceList.Elements().Where(p => (string)p.Element("Id") == id).Remove();
                if (value != null)
                    preferenceList.Add(new XElement("Preference", new XElement("Id", id), new XElement("Value", value)));
            }
            document.Save(path);
            return path;
        }

        public static CrmDatabase Read(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return (CrmDatabase)new XmlSerializer(typeof(CrmDatabase)).Deserialize(stream);
        }

        /// <summary>
        /// Registers the CRM user of the test database, as the CRM's address book does.
        /// </summary>
        public static void SetCrmUser(string user)
        {
            Registry.SetValue($@"HKEY_CURRENT_USER\SOFTWARE\ACT\APFWOutlookAddressBooks\{ConfigurationManager.AppSettings["PrimaryDatabase"]}", "user", user);
        }

        public static ActDatabase Connect(string path, string user = "alice")
        {
            SetCrmUser(user);
            var service = new ActDatabaseService();
            service.Connect(ConfigurationManager.AppSettings["PrimaryDatabase"], path);
            return service.PrimaryDatabase;
        }

        /// <summary>
        /// Waits up to five seconds for the condition; one that throws, as reading a database file
        /// that is being written does, counts as not yet met.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            bool Met()
            {
                try
                {
                    return condition();
                }
                catch (Exception)
                {
                    return false;
                }
            }
            for (int i = 0; i < 100 && !Met(); i++)
                Thread.Sleep(50);
            Assert.True(Met());
        }
    }

    /// <summary>
    /// Plays Outlook's part: one account, an open explorer, the add-in started and logged on with
    /// a copy of the sample database at the address the add-in's settings name, in a folder of
    /// the host's own.
    /// </summary>
    internal sealed class AddInHost : IDisposable, IRibbonUI
    {
        public AddInHost(params (string Id, string Value)[] preferences)
            : this(null, preferences)
        {
        }

        /// <summary>
        /// prepare shapes the account's store before the logon, when the add-in reads its folders.
        /// </summary>
        public AddInHost(Action<Outlook.Store> prepare, params (string Id, string Value)[] preferences)
        {
            Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName);
            DatabasePath = TestSupport.NewDatabase(ConfigurationManager.AppSettings["PrimaryDatabaseAddress"], preferences);
            TestSupport.SetCrmUser("alice");
            Application = new Outlook.Application();
            Store = Application.Session.Accounts.Add(TestSupport.Alice).DeliveryStore;
            prepare?.Invoke(Store);
            Explorer = Application.Explorers.Add();
            AddIn = new ThisAddIn();
            AddIn.Startup(Application);
            Application.Session.Logon();
            AddIn.CreateRibbonExtensibilityObject().Ribbon_Load(this);
        }

        public string DatabasePath { get; }
        public Outlook.Application Application { get; }
        public Outlook.Store Store { get; }
        public Outlook.Explorer Explorer { get; }
        public ThisAddIn AddIn { get; }
        public int Invalidations { get; private set; }
        public CrmDatabase Database => TestSupport.Read(DatabasePath);

        public Outlook.Folder Folder(Outlook.OlDefaultFolders folder) => Store.GetDefaultFolder(folder);

        /// <summary>
        /// A sent mail from the sender to the recipients, moved into the folder.
        /// </summary>
        public Outlook.MailItem Mail(Outlook.OlDefaultFolders folder, string from, string subject, params string[] to)
        {
            var mail = (Outlook.MailItem)Application.CreateItem(Outlook.OlItemType.olMailItem);
            mail.Subject = subject;
            mail.Body = subject + " body";
            mail.HTMLBody = $"<p>{subject}<img src=\"x.png\"></p>";
            mail.SenderEmailAddress = from;
            mail.SenderName = from;
            mail.SenderEmailType = "SMTP";
            mail.To = string.Join(";", to);
            mail.Sent = true;
            mail.SentOn = mail.ReceivedTime = DateTime.Now;
            mail.Move(Folder(folder));
            return mail;
        }

        /// <summary>
        /// A meeting from the organizer, answered with the status, landing in the Calendar.
        /// </summary>
        public Outlook.AppointmentItem Appointment(string organizer, string subject,
            Outlook.OlResponseStatus status = Outlook.OlResponseStatus.olResponseAccepted)
        {
            var appointment = (Outlook.AppointmentItem)Application.CreateItem(Outlook.OlItemType.olAppointmentItem);
            appointment.Subject = subject;
            appointment.Organizer = organizer;
            appointment.Start = DateTime.Today.AddDays(1).AddHours(9);
            appointment.End = appointment.Start.AddHours(1);
            appointment.Location = "Room 1";
            appointment.ResponseRequested = true;
            appointment.ResponseStatus = status;
            appointment.Move(Folder(Outlook.OlDefaultFolders.olFolderCalendar));
            return appointment;
        }

        public void Invalidate()
        {
            Invalidations++;
        }

        public void Dispose()
        {
            AddIn.Shutdown();
        }
    }
}
