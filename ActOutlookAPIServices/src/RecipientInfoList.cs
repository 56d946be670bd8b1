/*
 * Builds the list of recipients an email is attached to. The contacts option selects the sender,
 * the To list, the CC list, or all of them plus the sender. When excludeMyRecordForContacts is
 * set, every entry equal to the current Outlook user's own address is then removed. The
 * parameterless constructor gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Outlook.API.Services.Activities;
using Act.Outlook.API.Services.Integration;
using Act.WebAPI;

namespace Act.Outlook.API.Services
{
    public class RecipientInfoList : List<ActOutlookAddIn.RecipientInfo>
    {
        public
            RecipientInfoList()
        { }

        public
            RecipientInfoList(IOutlookApplication application, MailItemData mailItemData, HistoryContactsOption contactsToBeAttachedType, bool excludeMyRecordForContacts)
        {
            switch (contactsToBeAttachedType)
            {
                case HistoryContactsOption.From:
                    // For a sent item with exclusion on, the user is notified and the constructor
                    // returns with an empty list, skipping the removal step below.
                    if (excludeMyRecordForContacts && mailItemData.MailItemRootFolder == MailItemRootFolder.Sent)
                    {
                        ServiceContainer.Notifications
                            .ShowNotification("Attach to Contact", Properties.Resources.ActRibbon_SenderExcluded);
                        return;
                    }
                    Add(mailItemData.Originator);
                    break;
                case HistoryContactsOption.To:
                    AddRange(mailItemData.To);
                    break;
                case HistoryContactsOption.CarbonCopy:
                    AddRange(mailItemData.CC);
                    break;
                // The originator is appended after the combined recipient list, so the sender is
                // included as well.
                case HistoryContactsOption.All:
                    AddRange(mailItemData.All);
                    Add(mailItemData.Originator);
                    break;
            }
            // A contacts option not handled above leaves the list empty, but removal still runs
            // when exclusion is on.
            if (!excludeMyRecordForContacts) return;
            
            var logger = ServiceContainer.Current.Get<ILogSupport>();
            var myRecord = application.GetCurrentOutlookUserEmail(logger);
            logger.LogDebug($"OutlookApplication_ItemSend: Removing {myRecord.EmailAddress}");
            // RemoveAll compares with RecipientInfo.Equals, so every matching entry goes,
            // duplicates included.
            RemoveAll(ri => ri.Equals(myRecord));
        }
    }
}
