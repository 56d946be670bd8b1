/*
 * Connects Outlook's COM object model to a contact database. It tracks explorer and inspector
 * windows in static wrapper lists and reacts to Outlook events: new mail, items added to folders,
 * selection changes, window open and close, and quit. Sent and received messages are wrapped in
 * MailItemData, matched to contacts by email address using the field names from EmailFields, and
 * passed to the activity service's AddHistory. A process-wide MemoryCache of entry IDs lets
 * NewMailEx and ItemAdd skip a message the other handler has already seen within the last minute.
 * The Application, Session, Explorers, Inspectors and wrapper-list fields are static and shared,
 * and the handlers dereference them directly; Quit clears the lists and releases the COM
 * references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Runtime.InteropServices;   // For Marshal
using Outlook = Microsoft.Office.Interop.Outlook;

using Act.WebAPI;
using Act.Outlook.API;
using Act.Outlook.API.Services;
using Act.Outlook.API.Services.Integration;
using Act.Outlook.API.Services.Activities;
using Act.Outlook.API.Services.Preferences;
using Act.Outlook.UI.Dialogs;
using Act.Outlook.UI.ViewModels;
using ActOutlookAddIn.Services;

using ActOutlookAddIn;
using System.Runtime.Caching;

namespace ActOutlookAddIn
{
    public partial class OutlookApplication : IOutlookApplication
    {
        /// <summary>
        /// Resolved once, when the type is first initialized, so the service container must already
        /// hold an ILogSupport by then.
        /// </summary>
        private static readonly Act.WebAPI.ILogSupport Log = ServiceContainer.Current.Get<ILogSupport>();
        private const string TypeName = nameof(OutlookApplication);

        /// <summary>
        /// Static COM references and window lists are shared by every OutlookApplication instance;
        /// the handlers below use them without null checks.
        /// </summary>
        internal static Outlook.Application m_Application;
        internal static Outlook.NameSpace m_Session;
        internal static Outlook.Explorers m_Explorers;
        /// <summary>
        /// One wrapper per open explorer window. FindOutlookExplorer keeps entries unique, and the
        /// wrapper's Close event removes them.
        /// </summary>
        internal static List<OutlookExplorer> m_ExplorerWindows;
        internal static Outlook.Inspectors m_Inspectors;
        internal static List<OutlookInspector> m_InspectorWindows;

        /// <summary>
        /// Per-instance cache of contact email field names. It is filled by the first EmailFields
        /// call that returns a non-empty list.
        /// </summary>
        private List<string> _fields = null;

        public Outlook.Application Application
        {
            get { return m_Application; }
        }

        public Outlook.NameSpace Session
        {
            get { return m_Session; }
        }

        public static List<OutlookExplorer> ExplorerWindows
        {
            get
            {
                return m_ExplorerWindows;
            }
        }

        public static List<OutlookInspector> InspectorWindows
        {
            get
            {
                return m_InspectorWindows;
            }
        }

        /// <summary>
        /// Calls Outlook on every read rather than caching the explorer; UpdateOutlookBar checks
        /// the result for null.
        /// </summary>
        public static Outlook.Explorer ActiveExplorer
        {
            get
            {
                return m_Application.ActiveExplorer();
            }
        }

        /// <summary>
        /// Return a list of valid email contact fields to use for a contact lookup
        /// </summary>
        public async Task<List<string>> EmailFields()
        {
            Log.BeginMethod(TypeName, nameof(EmailFields));

            // An empty cached list counts as not loaded, so the server is queried again on the
            // next call.
            if (_fields != null && _fields.Count > 0)
                return _fields;

            var db = ServiceContainer.Current.Get<IActDatabaseService>().PrimaryDatabase;
            try
            {
                // A failed refresh is only logged; the field query below still runs.
                // ConfigureAwait(false) lets the continuations run off Outlook's calling thread.
                await db.RefreshServerCache().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.LogError(e, nameof(EmailFields));
            }

            var dbFields = await db.Contacts.GetContactEmailFields(db.CancellationToken).ConfigureAwait(false);
            // Only the field names are kept; these are the fields later passed to
            // GetContactsFromEmail and GetContactFromEmail.
            _fields = dbFields.Select(f => f.name).ToList();

            Log.EndMethod(TypeName, nameof(EmailFields));
            return _fields;
        }

        #region ToggleSidebar
        private void OutLookEventService_OnToggleSidebar(object sender, EventArgs e)
        {

        }
        #endregion

        /// <summary>
        /// An open inspector takes priority over the explorer selection. Outlook collections are
        /// 1-based, so Selection[1] is the first selected item. If the chosen item is not a
        /// MailItem, e.EmailTemplate is left unchanged.
        /// </summary>
        private void OutlookApplication_OnGetEmailTemplateCreate(object sender, OutlookEmailTemplateEventArgs e)
        {
            if (this.Application.ActiveInspector() == null)
            {
                if (ActiveExplorer.Selection.Count > 0)
                {
                    Outlook.MailItem mail = ActiveExplorer.Selection[1] as Outlook.MailItem;
                    if (mail != null)
                    {
                        e.EmailTemplate = mail.HTMLBody;
                    }
                }
            }
            else
            {
                if (this.Application.ActiveInspector().CurrentItem != null)
                {
                    Outlook.MailItem mail = this.Application.ActiveInspector().CurrentItem as Outlook.MailItem;
                    if (mail != null)
                    {
                        e.EmailTemplate = mail.HTMLBody;
                    }
                }
            }
        }

        private void OutlookApplication_OnEmailCreate(object sender, OutlookCreateEmailEventArgs e)
        {
            Outlook.MailItem mail = null;

            try
            {
                // CreateItem returns an untyped object, so it is cast to MailItem. The address
                // from the event becomes the sole To value, and Display opens the compose window.
                mail = (Outlook.MailItem)this.Application.CreateItem(Outlook.OlItemType.olMailItem);
                mail.To = e.EmailAddress;
                mail.Importance = Outlook.OlImportance.olImportanceLow;

                mail.Display();
            }
            catch (Exception ex)
            {
                Log.LogError(ex, nameof(OutlookApplication_OnEmailCreate));
            }
            finally
            {
                if (mail != null)
                {
                    // Runs even when Display throws, so this method never keeps its reference to
                    // the new item.
                    Marshal.ReleaseComObject(mail);
                }
            }
        }

        /// <summary>
        /// Scans for deleted appointments while Application is still live, then empties both
        /// wrapper lists. The finally block releases account objects, Inspectors, Explorers and
        /// Application in that order, even after an error. It then forces a collection and waits
        /// for finalizers so that remaining runtime-callable wrappers release their COM references.
        /// </summary>
        private void OutlookApplication_Quit()
        {
            try
            {
                Log.LogDebug(">>OutlookApplication_Quit");
                var watcher = ServiceContainer.Current.Get<IAppointmentWatcher>();
                watcher?.ScanForDeletes(this.Application);

                m_InspectorWindows.Clear();
                m_ExplorerWindows.Clear();
                Log.LogDebug("<<OutlookApplication_Quit");
            }
            catch (Exception e)
            {
                Log.LogError(e, nameof(OutlookApplication_Quit));
            }
            finally
            {
                // Release account specific COM objects
                foreach (var account in EmailAccounts)
                {
                    account.Release();
                }

                _ReleaseComObject(m_Inspectors);
                _ReleaseComObject(m_Explorers);
                _ReleaseComObject(m_Application);

                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Invalidating the ribbon makes it query its control state again for the new window. An
        /// explorer that is already wrapped is not added again, so repeated events give no
        /// duplicate entries or handlers.
        /// </summary>
        private void OutlookApplication_NewExplorer(Microsoft.Office.Interop.Outlook.Explorer explorer)
        {
            OutlookExplorer outlookExplorer = null;

            try
            {
                Log.LogDebug(">>OutlookApplication_NewExplorer");
                Globals.Ribbons.ActRibbon?.RibbonUI?.Invalidate();
                if ((outlookExplorer = FindOutlookExplorer(explorer)) == null)
                {
                    outlookExplorer = new OutlookExplorer(explorer);
                    Log.LogDebug($"OutlookApplication_NewExplorer: {outlookExplorer.Explorer.GetHashCode()}");
                    m_ExplorerWindows.Add(outlookExplorer);
                    outlookExplorer.Close += new EventHandler(OutlookApplication_ExplorerClose);
                }
                Log.LogDebug($"<<OutlookApplication_NewExplorer");
            }
            catch (Exception e)
            {
                Log.LogError(e, nameof(OutlookApplication_NewExplorer));
            }
            finally
            {
                outlookExplorer = null;
            }
        }

        private void OutlookApplication_ExplorerClose(object sender, EventArgs e)
        {
            OutlookExplorer outlookExplorer = null;

            try
            {
                Log.LogDebug(">>OutlookApplication_ExplorerClose");
                outlookExplorer = (OutlookExplorer)sender;
                Log.LogDebug($"OutlookApplication_ExplorerClose({outlookExplorer.Explorer.GetHashCode()})");
                // Removing a freshly constructed delegate still works, because delegate equality
                // compares the target and the method.
                outlookExplorer.Close -= new EventHandler(OutlookApplication_ExplorerClose);
                m_ExplorerWindows.Remove(outlookExplorer);
                Log.LogDebug($"<<OutlookApplication_ExplorerClose({outlookExplorer.Explorer.GetHashCode()})");
            }
            catch (Exception ex)
            {
                Log.LogError(ex, nameof(OutlookApplication_ExplorerClose));
            }
            finally
            {
                outlookExplorer = null;
            }
        }

        /// <summary>
        /// Mirrors OutlookApplication_NewExplorer for inspector (item) windows: invalidate the
        /// ribbon, wrap the inspector once, and subscribe to its Close.
        /// </summary>
        private void OutlookApplication_NewInspector(Microsoft.Office.Interop.Outlook.Inspector inspector)
        {
            OutlookInspector outlookInspector = null;

            try
            {
                Log.LogDebug(">>OutlookApplication_NewInspector");
                Globals.Ribbons.ActRibbon?.RibbonUI?.Invalidate();
                if ((outlookInspector = FindOutlookInspector(inspector)) == null)
                {
                    outlookInspector = new OutlookInspector(inspector);
                    Log.LogDebug($"OutlookApplication_NewInspector({outlookInspector.Inspector.GetHashCode()})");
                    m_InspectorWindows.Add(outlookInspector);
                    outlookInspector.Close += new EventHandler(OutlookApplication_InspectorClose);
                }
                // outlookInspector is non-null here whether it was found or just created.
                Log.LogDebug($"<<OutlookApplication_NewInspector({outlookInspector.Inspector.GetHashCode()})");
            }
            catch (Exception e)
            {
                Log.LogError(e, nameof(OutlookApplication_NewInspector));
            }
            finally
            {
                outlookInspector = null;
            }
        }

        /// <summary>
        /// Any sender that is not an OutlookInspector makes the cast throw; the error is logged and
        /// the list is left unchanged.
        /// </summary>
        private void OutlookApplication_InspectorClose(object sender, EventArgs e)
        {
            OutlookInspector outlookInspector = null;
            try
            {
                Log.LogDebug(">>OutlookApplication_InspectorClose");
                outlookInspector = (OutlookInspector)sender;

                Log.LogDebug($"OutlookApplication_InspectorClose({outlookInspector.Inspector.GetHashCode()})");
                outlookInspector.Close -= new EventHandler(OutlookApplication_InspectorClose);
                m_InspectorWindows.Remove(outlookInspector);
                Log.LogDebug($"<<OutlookApplication_InspectorClose({outlookInspector.Inspector.GetHashCode()})");
            }
            catch (Exception ex)
            {
                Log.LogError(ex, nameof(OutlookApplication_InspectorClose));
            }
            finally
            {
                outlookInspector = null;
            }
        }

        private void OutlookApplication_MAPILogonComplete()
        {
            try
            {
                Log.LogDebug($">>OutlookApplication_MAPILogonComplete({m_Application.GetHashCode()})");
                // The item and folder handlers in this file are hooked only after MAPI logon
                // completes.
                HookEvents();
                Log.LogDebug($"<<OutlookApplication_MAPILogonComplete({m_Application.GetHashCode()})");
            }
            catch (Exception e)
            {
                Log.LogError(e, nameof(OutlookApplication_MAPILogonComplete));
            }
        }

        /// <summary>
        /// Handles an item added to a folder hooked for sent mail. Non-mail items are ignored. When
        /// history recording is None, SetRecordingOptions is still called before returning.
        /// </summary>
        private void SentItems_Add(object item)
        {
            try
            {
                Log.LogDebug($">>OutlookApplication_ItemSend({m_Application.GetHashCode()}, {item.GetHashCode()}");
                Outlook.MailItem mail = item as Outlook.MailItem;
                if (mail == null)
                {
                    Log.LogDebug("OutlookApplication_ItemSend: not Outlook.MailItem");
                    return;
                }
                var preferences = ServiceContainer.Current.Get<IActDatabaseService>().PrimaryDatabase.Preferences;
                // HistoryRecordOption is an int, so the enum is cast for the comparison.
                if (preferences.HistoryRecordOption == (int)HistoryEmailRecordingOption.None)
                {
                    preferences.SetRecordingOptions();
                    Log.LogDebug("OutlookApplication_ItemSend: AASentHistoryType = None");
                    return;
                }

                // The wrapper is built and history is written synchronously on the event thread.
                // The handler returns only after AddHistory completes and any unmatched-contacts
                // dialog has been closed.
                MailItemData mailItemData = new MailItemData(this, mail);
                Log.LogDebug($"OutlookApplication_ItemSend: {mailItemData.SentOn} {mailItemData.Subject}, {mailItemData.Originator.EmailAddress}");

                AddSentEmailToHistory(mailItemData);
                Log.LogDebug($"<<OutlookApplication_ItemSend({m_Application.GetHashCode()}, {item.GetHashCode()}");
            }
            catch (Exception e)
            {
                Log.LogError(e, nameof(SentItems_Add));
            }
        }


        private void OutlookApplication_NewMailEx(string entryId)
        {
            try
            {
                Log.LogDebug(string.Format(">>OutlookApplication_NewMailEx({0}): entryID = {1}", m_Application.GetHashCode(), entryId));
                // Looks up the new message by entry ID. Items that are not MailItem, such as
                // meeting requests, fall out through the as-cast.
                Outlook.MailItem mailItem = m_Session.GetItemFromID(entryId) as Outlook.MailItem;
                if (mailItem == null) return;
                Log.LogDebug(string.Format("OutlookApplication_NewMailEx(item {0})", mailItem.GetHashCode()));

                // The cache check comes before the preference check, so the entry ID is recorded
                // even when received history is off. The same message reaching
                // OutlookItems_ItemAdd within the expiry window is then skipped.
                if (MailItemIsCached(mailItem))
                    return;

                if (OptionsWrapper.GetPrimaryPreferences().ReceivedEmailHistoryType ==
                    HistoryEmailRecordingOption.None)
                {
                    Log.LogDebug("OutlookApplication_NewMailEx: AARcvdHistoryType = None");
                    return;
                }

                // MailItemData is constructed here, on the thread that raised the event, and only
                // that object is handed to the background task.
                MailItemData mailItemData = new MailItemData(this, mailItem);
                Log.LogDebug($"OutlookApplication_NewMailEx: {mailItemData.ReceivedTime} {mailItemData.Subject}, {mailItemData.Originator.EmailAddress}");

                // History recording runs on the thread pool, so this handler returns at once.
                // Exceptions inside the task are not caught by the catch below; they are logged
                // when the task fails.
                Task.Run(() => AddReceivedEmailToHistory(mailItemData))
                    .ContinueWith(t => Log.LogError(t.Exception.InnerException, nameof(OutlookApplication_NewMailEx)), TaskContinuationOptions.OnlyOnFaulted);

                Log.LogDebug($"<<OutlookApplication_NewMailEx({m_Application.GetHashCode()})");
            }
            catch (Exception e)
            {
                Log.LogError(e, nameof(OutlookApplication_NewMailEx));
            }
        }

        /// <summary>
        /// Mail items follow the received-mail path: cache check, then wrapper, then preference,
        /// then background recording. Appointment items go to AddInsertedAppointmentToActivity, and
        /// any other item type is ignored.
        /// </summary>
        private void OutlookItems_ItemAdd(object item)
        {
            try
            {
                Log.LogDebug($">>OutlookItems_ItemAdd({m_Application.GetHashCode()}, {item.GetHashCode()})");
                Outlook.MailItem mailItem = item as Outlook.MailItem;
                if (mailItem != null)
                {
                    if (MailItemIsCached(mailItem))
                        return;

                    MailItemData mailItemData = new MailItemData(this, mailItem);
                    Log.LogDebug($"OutlookItems_ItemAdd: {mailItemData.ReceivedTime} {mailItemData.Subject}, {mailItemData.Originator.EmailAddress}");
                    if (OptionsWrapper.GetPrimaryPreferences().ReceivedEmailHistoryType ==
                        HistoryEmailRecordingOption.None)
                    {
                        Log.LogDebug("OutlookItems_ItemAdd: AARcvdHistoryType = None");
                        return;
                    }
                    Task.Run(() => AddReceivedEmailToHistory(mailItemData))
                        .ContinueWith(t => Log.LogError(t.Exception.InnerException, nameof(OutlookItems_ItemAdd)), TaskContinuationOptions.OnlyOnFaulted);
                    // The mail path returns here, so the closing debug line below is logged only
                    // for non-mail items.
                    return;
                }
                else
                {
                    Outlook.AppointmentItem appt = item as Outlook.AppointmentItem;
                    if (appt != null)
                    {
                        AddInsertedAppointmentToActivity(appt);
                    }
                }
                Log.LogDebug($"<<OutlookItems_ItemAdd({m_Application.GetHashCode()}, {item.GetHashCode()})");
            }
            catch (Exception e)
            {
                Log.LogError(e, nameof(OutlookItems_ItemAdd));
            }
        }

        /// <summary>
        /// Returns false if the item's parent is not a Folder or if no account's StoreId matches
        /// the folder's store. Returns true when the organizer is the account's own active email.
        /// Otherwise it returns true only when a response was requested, the item is accepted, and
        /// CreateActivity succeeds. For example, an accepted invitation from another organizer that
        /// asked for a response creates an activity, while one that asked for no response returns
        /// false.
        /// </summary>
        private bool AddInsertedAppointmentToActivity(Outlook.AppointmentItem item)
        {
            if (!(item.Parent is Outlook.Folder folder))
                return false;
            string storeId = folder.StoreID;

            var account = EmailAccounts.FirstOrDefault(a => a.StoreId == storeId);
            if (account == null)
                return false;

            Log.BeginMethod(TypeName, nameof(AddInsertedAppointmentToActivity));

            // Compared by ordinal, case-sensitive string equality against ActiveEmail.
            string emailAddress = item.GetOrganizer().Address;
            // Skip items that the authenticated user has put on his calendar
            if (emailAddress == account.ActiveEmail)
                return true;

            bool ok = false;
            if (item.ResponseRequested && item.ResponseStatus == Outlook.OlResponseStatus.olResponseAccepted)
            {
                var service = ServiceContainer.Current.Get<IActDatabaseService>().PrimaryDatabase.Activities;
                ok = service.CreateActivity(item, OptionsWrapper.GetPrimaryPreferences());
            }
            Log.EndMethod(TypeName, nameof(AddInsertedAppointmentToActivity));
            return ok;
        }

        private void ActiveExplorer_selectionChange()
        {
            UpdateOutlookBar();
        }

        /// <summary>
        /// Publishes the first selected item to the event service when it is a mail item. An empty
        /// selection, a missing explorer or a non-mail first item leaves the previously published
        /// item in place.
        /// </summary>
        private void UpdateOutlookBar()
        {
            var explorer = ActiveExplorer;
            if (explorer == null || explorer.Selection == null) return;
            if (explorer.Selection.Count <= 0) return;

            Outlook.MailItem selected = explorer.Selection[1] as Outlook.MailItem;
            if (selected != null)
            {
                MailItemData mailItemData = new MailItemData(this, selected);
                var eventService = ServiceContainer.Current.Get<IOutLookEventService>();
                eventService.SetActiveMailItem(mailItemData);
            }
        }

        /// <summary>
        /// Add any contact-specific Outlook email
        /// </summary>
        private bool AddSentEmailToHistory(MailItemData mailItemData)
        {
            // Matches every sent-message party except the user to contacts and records one history
            // against all matches. It then optionally shows a dialog for addresses with no
            // contact. The method returns true on every path that returns normally.
            var dbService = ServiceContainer.Current.Get<IActDatabaseService>();
            var database = dbService.PrimaryDatabase;
            IActivityService activityService = database.Activities;
            var prefs = new OptionsWrapper(database);
            Log.LogDebug(">>AddSentEmailToHistory");

            IPreferenceService preferences = database.Preferences;
            // Stored as an int and cast here; the same value is passed to AddHistory as the
            // recording option.
            var historyRecordingOption = (HistoryEmailRecordingOption)preferences.HistoryRecordOption;
            if (historyRecordingOption == HistoryEmailRecordingOption.None)
            {
                return true;
            }

            // Later additions and removals act on the list returned by mailItemData.All.
            List<RecipientInfo> allRecipients = mailItemData.All;
            RecipientInfo currentUser = new RecipientInfo();
            try
            {
                // GetCurrentOutlookUserEmail throws if the address entry yields no recipients.
                // That failure is logged, and currentUser stays the RecipientInfo constructed
                // above.
                currentUser = this.GetCurrentOutlookUserEmail(Log);
            }
            catch(System.Exception ex)
            {
                Log.LogDebug("Error GetCurrentOutlookUserEmail(): "+ex.Message+ex.StackTrace);
            }

            if (mailItemData.Originator != null)
            {
                if (string.Compare(currentUser.EmailAddress, mailItemData.Originator.EmailAddress, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    allRecipients.Add(mailItemData.Originator);
                }
            }

            bool sentExcludeMyRecord = prefs.SentExcludeMyRecord;
            // The user is removed only when the preference asks for it and the user's address is
            // known.
            if (currentUser.EmailAddress != null && sentExcludeMyRecord)
            {
                Log.LogDebug($"AddSentEmailToHistory: Removing {currentUser.EmailAddress}");
                // Remove the current user from those to be examined for contacts
                allRecipients.RemoveAll(ri => string.Compare(ri.EmailAddress, currentUser.EmailAddress, StringComparison.OrdinalIgnoreCase) == 0);
            }
            List<string> emails = allRecipients.Select(c => c.EmailAddress).ToList();
            // Blocks on the async lookups with .Result, so this thread waits for the field query
            // and the contact query.
            var fields = EmailFields().Result;
            // Match as many of the addresses as possible to contacts
            List<Act.WebAPI.Contracts.Contact> contacts = database.Contacts.GetContactsFromEmail(emails, fields).Result;
            List<Act.WebAPI.Contracts.Contact> unmatchedContacts = new List<Act.WebAPI.Contracts.Contact>();
            // Collect all the unmatched email addresses
            foreach (string email in emails)
            {
                // An address with no contact whose EmailAddress matches it, ignoring case in the
                // invariant culture, becomes a bare unmatched Contact. For emails [a@x, b@x] with
                // only a@x matched, the unmatched list holds b@x. An address that appears twice
                // gives two unmatched entries.
                var contact = contacts.FirstOrDefault(c => string.Compare(c.EmailAddress, email, StringComparison.InvariantCultureIgnoreCase) == 0);
                if (contact == null)
                    unmatchedContacts.Add(new Act.WebAPI.Contracts.Contact() { EmailAddress = email });
            }

            // History is written only if at least one address matched. IsHistoryPrivate is read
            // before SetRecordingOptions runs.
            if (contacts.Count > 0)
            {
                Log.LogDebug($"AddSentEmailToHistory * contacts {emails.Count}");

                bool isPrivate = preferences.IsHistoryPrivate;

                preferences.SetRecordingOptions();

                // Filter for 'user account' contacts if user to user histories are not allowed
                if (!prefs.AllowUserToUserHistoryAttachments)
                {
                    // User-account contacts are dropped after the unmatched list was built, so
                    // they appear in neither list.
                    contacts.RemoveAll(c => c.IsUser.GetValueOrDefault());
                }

                // The sent path passes false as the last AddHistory argument, where the received
                // path passes true.
                string historyId = activityService.AddHistory(EmailOrigination.Sent, contacts, mailItemData,
                    historyRecordingOption, prefs.AdminAllowEmailAttachments, isPrivate, false).Result;

                Log.LogDebug(historyId != null, $"AddSentEmailToHistory * historyId: {historyId}");
            }
            else
            {
                Log.LogDebug("AddSentEmailToHistory * No contacts matched");
            }

            // The dialog is shown only when the preference is on and at least one address had no
            // contact. It receives an empty action list.
            if (prefs.NotifyNonExistingContacts && unmatchedContacts.Count > 0)
            {
                List<CreateAction> mailActions = new List<CreateAction>();
                ProcessUnmatched(contacts, unmatchedContacts, mailItemData, mailActions);
            }
            Log.LogDebug("<<AddSentEmailToHistory");
            return true;
        }

        /// <summary>
        /// Fills the dialog's view model with matched and unmatched contacts plus the history
        /// preferences. The CloseRequested subscription lets the view model close the dialog.
        /// ShowDialog is modal and blocks the calling thread until the dialog closes.
        /// </summary>
        private void ProcessUnmatched(List<Act.WebAPI.Contracts.Contact> contacts,
            List<Act.WebAPI.Contracts.Contact> unmatchedContacts, MailItemData mailItemData,
            List<CreateAction> mailActions)
        {
            var db = ServiceContainer.Current.Get<IActDatabaseService>().PrimaryDatabase;
            var prefs = new OptionsWrapper(db);
            Log.LogDebug("QuickAttachToContacts_Click * Process Unmatched");

            AttachResultDialog dialog = new AttachResultDialog(db);
            AttachResultsDialogViewModel vm = dialog.ViewModel;
            vm.CloseRequested += (object o, EventArgs args) => { dialog.Close(); };
            // Populate the lists from the attach results
            foreach (var c in contacts) vm.ExistingContacts.Add(c);
            foreach (var c in unmatchedContacts) vm.UnmatchedContacts.Add(c);
            vm.MailData = mailItemData;
            vm.HistoryRecordingOption = prefs.HistoryType;
            vm.IsPrivate = prefs.HistoryAttachIsPrivate;
            vm.Subject = mailItemData.Subject;
            vm.Actions = mailActions;
            // Show if result of the dialog is ok.  This will cause the attachments to be applied
            var response = dialog.ShowDialog();
            if (response.GetValueOrDefault())
            {
            }
        }

        /// <summary>
        /// Runs on the thread pool through Task.Run, and faults surface in the ContinueWith
        /// logging. Only the sender's address is matched, in a single lookup.
        /// </summary>
        private async Task<bool> AddReceivedEmailToHistory(MailItemData mailItemData)
        {
            Log.LogDebug(">>AddReceivedEmailToHistory");

            var database = ServiceContainer.Current.Get<IActDatabaseService>().PrimaryDatabase;
            var prefs = new OptionsWrapper(database);

            IActivityService activityService = database.Activities;
            // Re-checks the preference, since it may have changed after the event handler queued
            // this task.
            if (prefs.ReceivedEmailHistoryType == HistoryEmailRecordingOption.None)
            {
                Log.LogDebug("OutlookApplication_NewMailEx: AARcvdHistoryType = None");
                return true;
            }

            string senderEmailAddress = mailItemData.Originator.EmailAddress;
            var fields = await EmailFields();
            var contact = await database.Contacts.GetContactFromEmail(senderEmailAddress, fields);
            if (contact != null)
            {
                DateTime sentFixed = MailItemData.GetDateValue(mailItemData.SentOn);
                // Messages sent before the initial preference setup time are skipped. With setup
                // at 12:00 and SentOn at 09:00 the same day, nothing is recorded.
                if (prefs.InitialPrefSetupdate > sentFixed)
                {
                    Log.LogDebug(string.Format("AddReceivedEmailToHistory * Received time{0:u}< initialPrefSetupDate", sentFixed) + prefs.InitialPrefSetupdate);
                    return true;
                }
                // Filter for 'user account' contacts if user to user histories are not allowed
                if (!prefs.AllowUserToUserHistoryAttachments)
                {
                    // Removes user-account contacts from the lookup result before AddHistory, as
                    // on the sent path.
                    contact.RemoveAll(c => c.IsUser.GetValueOrDefault());
                }
                string historyId = await activityService.AddHistory(EmailOrigination.Received, contact, mailItemData,
                    prefs.ReceivedEmailHistoryType,
                    prefs.AdminAllowEmailAttachments, prefs.ReceivedHistoryIsPrivate, true);
            }
            else
            {
                Log.LogDebug("AddReceivedEmailToHistory * No contacts matched");
            }

            Log.LogDebug("<<AddReceivedEmailToHistory");
            return true;
        }

        /// <summary>
        /// Matches by reference equality, because the parameter is typed object. Any exception
        /// during the search yields null, which callers treat as "not tracked".
        /// </summary>
        internal static OutlookExplorer FindOutlookExplorer(object explorer)
        {
            OutlookExplorer outlookExplorer;
            try
            {
                outlookExplorer = m_ExplorerWindows.Find(e => e.Explorer == explorer);
            }
            catch
            {
                outlookExplorer = null;
            }
            return outlookExplorer;
        }

        /// <summary>
        /// Same lookup as FindOutlookExplorer, applied to the inspector list.
        /// </summary>
        internal static OutlookInspector FindOutlookInspector(object inspector)
        {
            OutlookInspector outlookInspector;
            try
            {
                outlookInspector = m_InspectorWindows.Find(i => i.Inspector == inspector);
            }
            catch
            {
                outlookInspector = null;
            }
            return outlookInspector;
        }

        /// <summary>
        /// Returns an empty list when the root's default item type differs from olItemType.
        /// Otherwise it returns the root's entry ID followed by descendant mail folders in
        /// depth-first order.
        /// </summary>
        List<string> GetEntryIdsForFolderTree(Outlook.Folder folder, Outlook.OlItemType olItemType)
        {
            List<string> folderIds = new List<string>();

            if (folder.DefaultItemType != olItemType)
                return folderIds;

            folderIds.Add(folder.EntryID);

            EnumerateFolders(folder.Folders, folderIds);

            return folderIds;
        }

        /// <summary>
        /// Only mail folders are added or descended into, whatever type the root was checked
        /// against. For Inbox &gt; Projects &gt; Archive plus Inbox &gt; Notes (not mail) &gt; Sub
        /// (mail), the result is Projects, Archive; Sub is not reached.
        /// </summary>
        void EnumerateFolders(Outlook.Folders folders, List<string> folderIds)
        {
            foreach (Outlook.MAPIFolder childFolder in folders)
            {
                if (childFolder.DefaultItemType == Outlook.OlItemType.olMailItem)
                {
                    folderIds.Add(childFolder.EntryID);
                    if (0 < childFolder.Folders.Count)
                        EnumerateFolders(childFolder.Folders, folderIds);
                }
            }
        }
        
        /// <summary>
        /// Search the cache for the email EntryId of the passed Outlook mail item.  If
        /// found out cache, return true.  If not found, return false so that it can
        /// be processed as a received email.
        /// </summary>
        bool MailItemIsCached(Outlook.MailItem mailItem)
        {
            // AddOrGetExisting returns null when the key was newly inserted and the existing value
            // when present. The first call for an entry ID stores a weak Outlook reference and
            // returns false; a later call while the entry has not expired returns true.
            bool success = false;
            lock (EmailEntryIdCache)
            {
                string entryId = mailItem.EntryID;
                if (EmailEntryIdCache.AddOrGetExisting(entryId,
                    this.Application.GetObjectReference(mailItem, Outlook.OlReferenceType.olWeak),
                    EmailEntryIdCacheEvictionPolicy) != null)
                {
                    // Logs up to the first 30 characters of the HTML body to identify the message.
                    Log.LogDebug($"MailItemCached * {entryId} {mailItem.Subject} {new string(mailItem.HTMLBody.Take(30).ToArray())} ({mailItem.Size}) already cached");
                    success = true;
                }
            }
            return success;
        }
        #region Utility methods
        /// <summary>
        /// Decrements the wrapper's COM reference count once; a null argument is ignored.
        /// </summary>
        public static void _ReleaseComObject(object o)
        {
            if (o != null)
            {
                Marshal.ReleaseComObject(o);
                o = null;
            }
        }

        /// <summary>
        /// First() throws when DeconstructAddressEntry yields no entries, and AddSentEmailToHistory
        /// catches that.
        /// </summary>
        public RecipientInfo GetCurrentOutlookUserEmail(ILogSupport log)
        {
            return OutlookSupportMethods.DeconstructAddressEntry(m_Session.CurrentUser.AddressEntry, log).First();
        }
        #endregion
        /// <summary>
        /// One shared policy: each cached entry expires after one minute without access.
        /// </summary>
        static readonly CacheItemPolicy EmailEntryIdCacheEvictionPolicy = new CacheItemPolicy() { SlidingExpiration = TimeSpan.FromMinutes(1) };
        // This cache stores the EntryId of processed emails
        static readonly MemoryCache EmailEntryIdCache = new MemoryCache("HandledMailItemEntryIds");
        /// <summary>
        /// Resolves an address through the shared Session, which must be set before this is called.
        /// </summary>
        public Outlook.Recipient CreateRecipient(string emailAddress)
        {
            return m_Session.CreateRecipient(emailAddress);
        }
    }
}
