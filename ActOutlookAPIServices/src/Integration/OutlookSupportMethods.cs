/*
 * Turns Outlook sender and recipient COM objects into RecipientInfo values. GetSenderEmail uses
 * the raw sender when its type is SMTP and otherwise resolves an AddressEntry, while
 * DeconstructRecipients filters recipients by type. Both feed DeconstructAddressEntry, which
 * yields Exchange users, contacts and SMTP entries directly and expands distribution lists through
 * DeconstructAddressEntries, recursing into nested lists. The enumerating methods are lazy
 * iterators, so their COM reads happen only as the caller enumerates.
 */
using Microsoft.Office.Interop.Outlook;
using System.Collections.Generic;
using System.Linq;
using Act.WebAPI;
using ActOutlookAddIn;
using Exception = System.Exception;

namespace Act.Outlook.API.Services.Integration
{
    public static class OutlookSupportMethods
    {

        public static RecipientInfo GetSenderEmail(IOutlookApplication outlookApplication, MailItem m, ILogSupport Log)
        {
            string senderAddress = "";
            string senderName = "";
            RecipientInfo recipientInfo;
            try
            {
                Log.LogDebug("m.SenderEmailAddress: " + m.SenderEmailAddress);
                senderAddress = m.SenderEmailAddress;

                Log.LogDebug("m.SenderName: " + m.SenderName);
                senderName = m.SenderName;

                Log.LogDebug("m.SenderEmailType: " + m.SenderEmailType);
                // SMTP senders are taken as they stand; any other type goes through the address
                // entry so that an SMTP address can be resolved.
                if (m.SenderEmailType == "SMTP")
                {
                    recipientInfo = new RecipientInfo(senderAddress, senderName);
                }
                else
                {

                    AddressEntry addressEntry = null;
                    Log.LogDebug("m.Sender: " + m.Sender);
                    addressEntry = m.Sender;
                    if (addressEntry == null)
                    {
                        Log.LogDebug("addressEntry == null ");
                        // When Sender is null, the address string is resolved through the
                        // application to get an entry.
                        addressEntry = outlookApplication.CreateRecipient(senderAddress).AddressEntry;
                    }

                    // Only the first result is kept, so a distribution-list sender gives its first
                    // member; an empty sequence makes First throw, which the catch turns into an
                    // empty RecipientInfo.
                    recipientInfo = DeconstructAddressEntry(addressEntry, Log).First();

                }
            }
            catch (Exception e)
            {
                Log.LogDebug("GetSenderEmail Fail:" + e.Message + e.StackTrace);
                recipientInfo = new RecipientInfo();
            }
            return recipientInfo;
        }

        /// <summary>
        /// A null recipientTypes lets every recipient through; one matching recipient can yield
        /// several results when its entry is a distribution list.
        /// </summary>
        public static IEnumerable<RecipientInfo> DeconstructRecipients(Recipients recipients, ILogSupport Log, HashSet<OlMailRecipientType> recipientTypes = null)
        {
            foreach (Recipient recipient in recipients)
            {
                if (recipientTypes == null || recipientTypes.Contains((OlMailRecipientType)recipient.Type))
                {
                    foreach (var address in DeconstructAddressEntry(recipient.AddressEntry, Log))
                    {
                        yield return address;
                    }
                }
            }
        }

        /// <summary>
        /// Flattens each entry of the collection, in collection order, through
        /// DeconstructAddressEntry; list members are expanded this way.
        /// </summary>
        public static IEnumerable<RecipientInfo> DeconstructAddressEntries(AddressEntries addressEntries, ILogSupport Log)
        {
            foreach (AddressEntry addressEntry in addressEntries)
            {
                foreach (var address in DeconstructAddressEntry(addressEntry, Log))
                {
                    yield return address;
                }
            }
        }

        public static IEnumerable<RecipientInfo> DeconstructAddressEntry(AddressEntry addressEntry, ILogSupport Log)
        {
            if (addressEntry != null)
            {
                Log.LogDebug("DeconstructAddressEntry: ");

                // If reading the type fails, this default is kept, so the entry is not treated as
                // a list.
                var exchangeUserType = OlAddressEntryUserType.olExchangeUserAddressEntry;
                try
                {
                    exchangeUserType = addressEntry.AddressEntryUserType;
                    Log.LogDebug("AddressEntryUserType: " + exchangeUserType);
                }
                catch (Exception e)
                {
                    Log.LogDebug("DeconstructAddressEntry: error" + e.Message + e.StackTrace);
                }

                //recursive part
                if (exchangeUserType == OlAddressEntryUserType.olExchangeDistributionListAddressEntry ||
                    exchangeUserType == OlAddressEntryUserType.olOutlookDistributionListAddressEntry)
                {
                    AddressEntries members = null;
                    if (exchangeUserType == OlAddressEntryUserType.olExchangeDistributionListAddressEntry)
                    {
                        var exchangeDistributionList = addressEntry.GetExchangeDistributionList();
                        members = exchangeDistributionList.Members;
                        // The list wrapper is released once its Members collection has been taken.
                        _ReleaseComObject(exchangeDistributionList);
                    }
                    else
                    {
                        members = addressEntry.Members;
                    }

                    // A list of 100 or more members yields nothing at all rather than a partial
                    // set.
                    if (members.Count < 100)//crazy number that if there are more additional aggregations might be needeed
                    {
                        foreach (var address in DeconstructAddressEntries(members, Log))
                        {
                            yield return address;
                        }
                    }
                }
                else
                if (addressEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry ||
                    addressEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry)
                {
                    // Exchange users yield their primary SMTP address and their name.
                    var exchangeUser = addressEntry.GetExchangeUser();
                    yield return new RecipientInfo(exchangeUser.PrimarySmtpAddress, exchangeUser.Name);
                    exchangeUser = null;
                }
                else
                if (addressEntry.AddressEntryUserType == OlAddressEntryUserType.olOutlookContactAddressEntry ||

                    addressEntry.AddressEntryUserType == OlAddressEntryUserType.olSmtpAddressEntry)
                {
                    yield return new RecipientInfo(addressEntry.Address, addressEntry.Name);
                }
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
                System.Runtime.InteropServices.Marshal.ReleaseComObject(o);
                o = null;
            }
        }

    }
}
