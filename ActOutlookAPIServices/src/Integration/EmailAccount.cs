/*
 * Groups one Outlook account's folder item collections with the folder and store identifiers used
 * to match mail to that account. The three Items collections are COM objects, and Release, also
 * reached through Dispose, frees each one that is set; the identifier strings and lists need no
 * release. MailItemData finds an account by StoreId and then checks a folder's EntryID against the
 * inbox and sent tree lists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Act.Outlook.API.Services.Integration
{
    public class EmailAccount : IDisposable
    {
        public Microsoft.Office.Interop.Outlook.Items InboxFolderItems { get; set; }
        public Microsoft.Office.Interop.Outlook.Items SentFolderItems { get; set; }
        public Microsoft.Office.Interop.Outlook.Items CalendarItems { get; set; }

        public List<string> InboxFolderTreeIds { get; set; }
        public List<string> SentFolderTreeIds { get; set; }
        public string OutboxFolderId { get; set; }

        public string ActiveEmail { get; set; }
        public string EntryId { get; set; }
        public string StoreId { get; set; }


        public void Release()
        {
            _ReleaseComObject(InboxFolderItems);
            _ReleaseComObject(SentFolderItems);
            _ReleaseComObject(CalendarItems);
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

        public void Dispose()
        {
            this.Release();
        }
    }
}
