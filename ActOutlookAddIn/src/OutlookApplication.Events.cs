using System.Collections.Generic;
using Outlook = Microsoft.Office.Interop.Outlook;

using Act.Outlook.API.Services;
using Act.Outlook.API.Services.Integration;

namespace ActOutlookAddIn
{
    /// <summary>
    /// Joins the add-in to Outlook: the constructor waits for the logon, then HookEvents joins
    /// every handler and collects the accounts.
    /// </summary>
    public partial class OutlookApplication
    {
        public OutlookApplication(Outlook.Application application)
        {
            m_Application = application;
            m_Session = application.Session;
            // Held in fields so the COM wrappers live on. If they were collected, their events
            // would stop firing.
            m_Explorers = application.Explorers;
            m_Inspectors = application.Inspectors;
            m_ExplorerWindows = new List<OutlookExplorer>();
            m_InspectorWindows = new List<OutlookInspector>();
            ((Outlook.ApplicationEvents_11_Event)m_Application).MAPILogonComplete += OutlookApplication_MAPILogonComplete;
        }

        public List<EmailAccount> EmailAccounts { get; } = new List<EmailAccount>();

        /// <summary>
        /// Handlers are added and never removed here, so a second call would join each one twice
        /// and add every account again.
        /// </summary>
        private void HookEvents()
        {
            Log.BeginMethod(TypeName, nameof(HookEvents));
            var applicationEvents = (Outlook.ApplicationEvents_11_Event)m_Application;
            applicationEvents.NewMailEx += OutlookApplication_NewMailEx;
            applicationEvents.Quit += OutlookApplication_Quit;
            m_Explorers.NewExplorer += OutlookApplication_NewExplorer;
            m_Inspectors.NewInspector += OutlookApplication_NewInspector;
            var explorer = ActiveExplorer;
            if (explorer != null)
            {
                // Only the explorer active at this moment is joined here.
                explorer.SelectionChange += ActiveExplorer_selectionChange;
            }

            foreach (Outlook.Account account in m_Session.Accounts)
            {
                // Account objects are enumerated once, so accounts added later in the session are
                // not collected here.
                EmailAccounts.Add(CreateEmailAccount(account));
            }

            // Get returns null when nothing is registered, so the event service must be registered
            // before this runs.
            var eventService = ServiceContainer.Current.Get<IOutLookEventService>();
            eventService.OnEmailCreate += OutlookApplication_OnEmailCreate;
            eventService.OnGetEmailTemplateCreate += OutlookApplication_OnGetEmailTemplateCreate;
            eventService.OnToggleSidebar += OutLookEventService_OnToggleSidebar;
            Log.EndMethod(TypeName, nameof(HookEvents));
        }

        /// <summary>
        /// The account's folders and the Items collections whose events record its mail; the
        /// collections are kept in the account so that their events keep coming.
        /// </summary>
        private EmailAccount CreateEmailAccount(Outlook.Account account)
        {
            Outlook.Store store = account.DeliveryStore;
            Outlook.Folder inbox = store.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox);
            Outlook.Folder sent = store.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderSentMail);
            // The folder-tree ids are collected once, so folders created later are not in them.
            var emailAccount = new EmailAccount
            {
                StoreId = store.StoreID,
                ActiveEmail = account.SmtpAddress,
                EntryId = inbox.EntryID,
                InboxFolderItems = inbox.Items,
                SentFolderItems = sent.Items,
                CalendarItems = store.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar).Items,
                InboxFolderTreeIds = GetEntryIdsForFolderTree(inbox, Outlook.OlItemType.olMailItem),
                SentFolderTreeIds = GetEntryIdsForFolderTree(sent, Outlook.OlItemType.olMailItem),
                OutboxFolderId = store.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderOutbox).EntryID
            };
            emailAccount.InboxFolderItems.ItemAdd += OutlookItems_ItemAdd;
            // Inbox and calendar share one handler, which must tell mail from calendar items. Sent
            // mail has its own handler.
            emailAccount.CalendarItems.ItemAdd += OutlookItems_ItemAdd;
            emailAccount.SentFolderItems.ItemAdd += SentItems_Add;
            Log.LogDebug($"CreateEmailAccount: {emailAccount.ActiveEmail} {emailAccount.StoreId}");
            return emailAccount;
        }
    }
}
