// Plays Outlook's part for the add-in, with the Outlook stand-in from stubs/: one account, the
// add-in loaded, then typed commands that make mail arrive, mail be sent, invitations be accepted
// and appointments be deleted.
using System;
using System.Configuration;
using System.Linq;
using System.Threading;
using ActOutlookAddIn;
using Microsoft.Office.Core;
using Microsoft.Win32;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// A TO list must not have spaces after its commas, since the line is split on spaces:
        /// "send b@y, c@y Hi" sends to "b@y," with the subject "c@y Hi".
        /// </summary>
        private const string Usage = "usage: receive FROM TO[,TO...] SUBJECT... | send TO[,TO...] SUBJECT... | " +
            "invite ORGANIZER SUBJECT... | delete SUBJECT... | select N | quit";

        public static int Main(string[] args)
        {
            // Any argument count but two prints this usage and exits with 1.
            if (args.Length != 2)
            {
                Console.WriteLine("usage: Example.exe ACCOUNT-ADDRESS CRM-USER");
                return 1;
            }

            var outlook = new Outlook.Application();
            var account = outlook.Session.Accounts.Add(args[0]);
            var explorer = outlook.Explorers.Add();
            // The key ends with the PrimaryDatabase app setting, and it is written before the
            // add-in starts.
            Registry.SetValue($@"HKEY_CURRENT_USER\SOFTWARE\ACT\APFWOutlookAddressBooks\{ConfigurationManager.AppSettings["PrimaryDatabase"]}", "user", args[1]);

            var addIn = new ThisAddIn();
            // Startup comes before Logon, so the add-in already holds the application when Logon
            // raises MAPILogonComplete on it.
            addIn.Startup(outlook);
            outlook.Session.Logon();
            addIn.CreateRibbonExtensibilityObject().Ribbon_Load(new RibbonUI());
            Console.WriteLine(Usage);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Runs of spaces collapse, and a subject is rejoined with single spaces: "send b@y
                // Hello   world" gives the subject "Hello world".
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // "quit" ends the loop only as the whole line; "quit now" goes to Run and prints
                // usage.
                if (words.Length == 1 && words[0] == "quit")
                    break;
                // A blank line gives no words, so Run's switch falls to default and usage is
                // printed.
                if (!Run(outlook, account, explorer, words))
                    Console.WriteLine(Usage);
            }

            // The wait gives thread-pool work started by the commands up to ten seconds before
            // Quit raises the Quit event and the add-in shuts down.
            WaitForThreadPool();
            outlook.Quit();
            addIn.Shutdown();
            return 0;
        }

        private static bool Run(Outlook.Application outlook, Outlook.Account account, Outlook.Explorer explorer, string[] words)
        {
            Outlook.Store store = account.DeliveryStore;
            string Subject(int from) => string.Join(" ", words.Skip(from));
            switch (words.FirstOrDefault())
            {
                case "receive" when words.Length >= 4:
                    // Moving the mail into the Inbox raises the Inbox's ItemAdd and then the
                    // application's NewMailEx with the mail's id.
                    Mail(outlook, words[1], words[2], Subject(3)).Move(store.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox));
                    return true;
                case "send" when words.Length >= 3:
                    // The account's own address is the sender, and Sent Items raises no NewMailEx.
                    Mail(outlook, account.SmtpAddress, words[1], Subject(2)).Move(store.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderSentMail));
                    return true;
                case "invite" when words.Length >= 3:
                    var invitation = (Outlook.AppointmentItem)outlook.CreateItem(Outlook.OlItemType.olAppointmentItem);
                    invitation.Organizer = words[1];
                    invitation.Subject = Subject(2);
                    // The invitation runs from ten to eleven tomorrow, local time, and is already
                    // accepted when it reaches the Calendar.
                    invitation.Start = DateTime.Today.AddDays(1).AddHours(10);
                    invitation.End = invitation.Start.AddHours(1);
                    invitation.ResponseRequested = true;
                    invitation.ResponseStatus = Outlook.OlResponseStatus.olResponseAccepted;
                    invitation.Move(store.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar));
                    return true;
                case "delete" when words.Length >= 2:
                    // Only the first appointment whose subject matches exactly is moved; when none
                    // matches, false makes the caller print usage.
                    var appointment = store.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar).Items
                        .OfType<Outlook.AppointmentItem>().FirstOrDefault(a => a.Subject == Subject(1));
                    appointment?.Move(store.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderDeletedItems));
                    return appointment != null;
                case "select" when words.Length == 2:
                    var inbox = store.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox).Items;
                    // N counts from 1, as the Items indexer does: with three mails, "select 3"
                    // picks the last one added, while "select 4", "select 0" or "select x" print
                    // usage.
                    if (!int.TryParse(words[1], out int n) || n < 1 || n > inbox.Count)
                        return false;
                    explorer.ClearSelection();
                    explorer.AddToSelection(inbox[n]);
                    return true;
                default:
                    return false;
            }
        }

        private static Outlook.MailItem Mail(Outlook.Application outlook, string from, string to, string subject)
        {
            var mail = (Outlook.MailItem)outlook.CreateItem(Outlook.OlItemType.olMailItem);
            mail.SenderEmailAddress = mail.SenderName = from;
            mail.SenderEmailType = "SMTP";
            // Commas become semicolons, the separator the To setter splits on, so "b@y,c@y" gives
            // two To recipients.
            mail.To = to.Replace(',', ';');
            mail.Subject = subject;
            mail.Body = subject;
            mail.HTMLBody = $"<p>{subject}</p>";
            mail.Sent = true;
            mail.SentOn = mail.ReceivedTime = DateTime.Now;
            return mail;
        }

        /// <summary>
        /// The add-in records received mail on the thread pool: waits until the pool has stayed
        /// idle for a fifth of a second (ten seconds at most).
        /// </summary>
        private static void WaitForThreadPool()
        {
            ThreadPool.GetMaxThreads(out int max, out int maxPorts);
            // Each try sleeps 50 ms, and idle counts checks in a row with every worker thread
            // free; a busy check resets it. Four in a row make 200 ms, and 200 tries cap the wait
            // at 10 seconds.
            for (int idle = 0, tries = 0; idle < 4 && tries < 200; tries++)
            {
                Thread.Sleep(50);
                ThreadPool.GetAvailableThreads(out int available, out int availablePorts);
                idle = available == max ? idle + 1 : 0;
            }
        }

        /// <summary>
        /// Outlook's side of the ribbon: the add-in asks it to query the ribbon's controls again.
        /// </summary>
        private class RibbonUI : IRibbonUI
        {
            public void Invalidate()
            {
                // Nothing is queried again; each invalidation only shows as a console line.
                Console.WriteLine("(ribbon refreshed)");
            }
        }
    }
}
