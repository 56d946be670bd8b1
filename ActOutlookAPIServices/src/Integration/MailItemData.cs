/*
 * Snapshots an Outlook mail item into plain values and a temporary .msg copy on disk. The
 * constructor saves the copy, reads the parent folder's store and entry IDs, and matches them
 * against the application's EmailAccounts to classify the item as Sent, Inbox or Unknown. It then
 * copies the subject, the HTML body with image tags stripped, the plain body, the resolved sender,
 * and the recipients split by type through OutlookSupportMethods. Disposal, explicit or through
 * the finalizer, deletes the temporary file once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Act.WebAPI;
using ActOutlookAddIn;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;

// ReSharper disable PossibleInvalidOperationException

namespace Act.Outlook.API.Services.Integration
{
    public class MailItemData : IDisposable
    {
        private const string LogSource = "MailItemData";
        private const string PR_MESSAGE_FLAGS = "http://schemas.microsoft.com/mapi/proptag/0x0E070003";
        private const string PR_MSGFLAG_UNSENT = "http://schemas.microsoft.com/mapi/proptag/0x10800003";
        private static readonly ILogSupport _log = ServiceContainer.Current.Get<ILogSupport>();
        /// <summary>
        /// One-element type filters passed to DeconstructRecipients to pick out a single recipient
        /// kind.
        /// </summary>
        public static HashSet<OlMailRecipientType> Originatortype = new HashSet<OlMailRecipientType>
        {
            OlMailRecipientType.olOriginator
        };
        public static HashSet<OlMailRecipientType> Totype = new HashSet<OlMailRecipientType>
        {
            OlMailRecipientType.olTo
        };
        public static HashSet<OlMailRecipientType> Cctype = new HashSet<OlMailRecipientType>
        {
            OlMailRecipientType.olCC
        };
        public static HashSet<OlMailRecipientType> Bcctype = new HashSet<OlMailRecipientType>
        {
            OlMailRecipientType.olBCC
        };

        public MailItemData(IOutlookApplication application, MailItem m)
        {
            All = new List<RecipientInfo>();
            var path = Path.GetTempPath();
            var tempName = Guid.NewGuid();
            // A fresh GUID under the user's temp folder gives a unique path such as
            // <temp>\<guid>.msg, which Dispose later deletes.
            MSGFileName = Path.ChangeExtension(Path.Combine(path, tempName.ToString()), "msg");
            
            Folder itemFolder = m.Parent;
            StoreId = itemFolder.StoreID;
            // For an unsent item the message flags are lowered by 8 while the copy is saved and
            // then set back, so the item in Outlook keeps its original flags.
            if (!m.Sent)
            {
                var propertyAccessor = m.PropertyAccessor;
                try
                {
                    _log.LogDebug("MailItemData set PR_MESSAGE_FLAGS");
                    var flags = (int)propertyAccessor.GetProperty(PR_MESSAGE_FLAGS);
                    _log.LogDebug($"MailItemData flags = {flags}");
                    propertyAccessor.SetProperty(PR_MESSAGE_FLAGS, flags -8);
                    var flagsAfter = (int)propertyAccessor.GetProperty(PR_MESSAGE_FLAGS);
                    _log.LogDebug($"MailItemData flags after = {flagsAfter}");
                    m.SaveAs(MSGFileName);
                    propertyAccessor.SetProperty(PR_MESSAGE_FLAGS, flags);
                } catch(Exception e){
                    _log.LogDebug($"MailItemData * failed setting PR_UNSENT {e.Message}");
                    // The copy is then saved without the flag change.
                    if (!File.Exists(MSGFileName))
                        m.SaveAs(MSGFileName);
                }finally
                {
                    // The accessor is released on both the success and failure paths; the mail
                    // item itself is not released here.
                    _ReleaseComObject(propertyAccessor);
                }
                
            }
            else
            {
                m.SaveAs(MSGFileName);
                
            }
            
            EntryID = m.EntryID;
            // The folder EntryID is copied to a string before the folder COM object is released,
            // because the account lookup below still needs it.
            var parentEntryID = itemFolder.EntryID;
            _log.LogDebug("_parentEntryID ID" + parentEntryID) ;
            _log.LogDebug("m.parent Name" + itemFolder.Name);
            _ReleaseComObject(itemFolder);
            _log.LogDebug($"Root Folder - {MailItemRootFolder}");
            _log.LogDebug("m.ReceivedTime" + m.ReceivedTime.ToShortTimeString());
            _log.LogDebug("m.SentOn" + m.SentOn.ToShortTimeString());
            MailItemRootFolder = MailItemRootFolder.Unknown;
            // Accounts are matched by store; with no match, or a folder in neither tree list, the
            // item stays Unknown. Sent is tested first, so a folder listed in both trees counts as
            // Sent.
            var acct = application.EmailAccounts.FirstOrDefault(a => a.StoreId == this.StoreId);
            if (acct != null)
            {
                if (acct.SentFolderTreeIds.Contains(parentEntryID))
                {

                    MailItemRootFolder = MailItemRootFolder.Sent;
                    // SentOn is assigned only here; items outside the sent tree keep
                    // default(DateTime).
                    SentOn = GetDateValue(m.SentOn);
                }
                else if (acct.InboxFolderTreeIds.Contains(parentEntryID))
                {
                    MailItemRootFolder = MailItemRootFolder.Inbox;
                }
            }

            ReceivedTime = GetDateValue(m.ReceivedTime);
            _log.LogDebug("m.Subject" + m.Subject);
            Subject = m.Subject;
            _log.LogDebug("m.HTMLBody");
            HTMLBody = RemoveAllImageNodes(m.HTMLBody);
            _log.LogDebug("m.PlainTextBody" + m.Body);
            PlainTextBody = m.Body;
            _log.LogDebug("Originator:" + OutlookSupportMethods.GetSenderEmail(application, m, _log));
            Originator = OutlookSupportMethods.GetSenderEmail(application, m, _log);
            _log.LogDebug("Before desconstruct");
            // Each call walks m.Recipients again with one type filter, and ToList forces the lazy
            // iterator so all COM reads happen now. All keeps To, CC and BCC in that order without
            // removing duplicates.
            To = OutlookSupportMethods.DeconstructRecipients(m.Recipients, _log, Totype).ToList();
            CC = OutlookSupportMethods.DeconstructRecipients(m.Recipients, _log, Cctype).ToList();
            BCC = OutlookSupportMethods.DeconstructRecipients(m.Recipients, _log, Bcctype).ToList();
            All.AddRange(To);
            All.AddRange(CC);
            All.AddRange(BCC);
            manualAttach = false;
            _log.LogDebug("<<MailItemData");
        }

        /// <summary>
        /// Accepts only dates whose year is after 2020 and not after the current year; anything
        /// else, including DateTime.MinValue, is replaced by the current local time.
        /// </summary>
        public static DateTime GetDateValue(DateTime dateValue)
        {
            if (dateValue.Year > 2020 && dateValue.Year <= DateTime.Now.Year)
            {
                return dateValue;
            }
            else
            {
                return DateTime.Now;
            }
        }

        /// <summary>
        /// Removes each &lt;img ...&gt; tag, ignoring case, plus a directly following &lt;/img&gt;;
        /// e.g. &lt;p&gt;a&lt;IMG src="x"&gt;&lt;/img&gt;b&lt;/p&gt; becomes &lt;p&gt;ab&lt;/p&gt;.
        /// A bare &lt;img&gt; with no whitespace is not matched, and null input makes Regex.Replace
        /// throw, which is logged before the null is returned.
        /// </summary>
        public static string RemoveAllImageNodes(string html)
        {

            try
            {
                html = Regex.Replace(html, "<img\\s[^>]*>(?:\\s*?</img>)?", "", RegexOptions.IgnoreCase);
            }
            catch(Exception e)
            {
                _log.LogDebug("MailItemData.RemoveAllImageNotes error: " + e.Message);
            }
            return html;
        }
        public MailItemRootFolder MailItemRootFolder { get; }

        public string EntryID { get; }

        public string StoreId { get; set; }

        public DateTime SentOn { get; }
        public DateTime ReceivedTime { get; }

        public string Subject { get; }

        public string HTMLBody { get; }

        public string PlainTextBody { get; }

        public RecipientInfo Originator { get; }

        public List<RecipientInfo> To { get; }

        public List<RecipientInfo> CC { get; }

        public List<RecipientInfo> BCC { get; }

        public List<RecipientInfo> All { get; }

        public string MSGFileName { get; }

        public bool manualAttach { get; set; }

        /// <summary>
        /// Guards Dispose so the file delete runs once, whether reached from IDisposable.Dispose or
        /// the finalizer.
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// The temp file is deleted on both the disposing and the finalizer paths, because it holds
        /// no managed object.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                try
                {
                    File.Delete(MSGFileName);
                }
                catch (Exception)
                {
                    //there may have been a race condition
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Release access to the base Outlook object
        /// </summary>
        /// <param name="o">Object you want to release</param>
        public static void _ReleaseComObject(object o)
        {
            if (o != null)
            {
                Marshal.ReleaseComObject(o);
                o = null;
            }
        }

        ~MailItemData()
        {
            Dispose(false);
        }

        /// <summary>
        /// Implemented explicitly, so callers must go through IDisposable, for example a using
        /// block; suppressing finalization stops the finalizer from repeating the delete.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}
