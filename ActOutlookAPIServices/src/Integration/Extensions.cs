/*
 * Extension helpers for the Outlook interop layer: resolving an address entry to an SMTP address,
 * shortening strings and string lists, and checking that a selection holds only mail items. The
 * methods are independent and share no state.
 */
using Microsoft.Office.Interop.Outlook;
using System.Collections.Generic;
using System.Linq;
using Exception = System.Exception;

namespace Act.Outlook.API.Services.Integration
{
    public static class Extensions
    {
        /// <summary>
        /// MAPI property path read through PropertyAccessor as the second fallback in
        /// GetEmailAddress.
        /// </summary>
        private const string SmtpProperty = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";
        /// <summary>
        /// Resolves an SMTP address. Order: the Exchange user's primary address, then the property
        /// named by SmtpProperty, then the raw Address. A null entry gives an empty string.
        /// </summary>
        public static string GetEmailAddress(this AddressEntry sender)
        {
            if (sender == null)
            {
                return string.Empty;
            }

            var emailAddress = "";
            if (sender.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry || sender.AddressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry)
            {
                try
                {
                    var exchangeUser = sender.GetExchangeUser();
                    if (exchangeUser != null)
                    {
                        return exchangeUser.PrimarySmtpAddress;
                    }
                }
                catch
                {
                    // A failed Exchange lookup is swallowed so resolution continues with the
                    // property and Address fallbacks.
                    emailAddress = "";
                }
            }
            if (!string.IsNullOrEmpty(emailAddress))
            {
                return emailAddress;
            }
            try
            {
                // The as cast gives null for a non-string value, which then falls through to the
                // raw Address.
                emailAddress = sender.PropertyAccessor.GetProperty(SmtpProperty) as string;
            }
            catch
            {

            }

            if (string.IsNullOrEmpty(emailAddress))
            {
                emailAddress = sender.Address;
            }

            return emailAddress;
        }

        /// <summary>
        /// Cuts s to length characters, trims trailing whitespace and appends an ellipsis; e.g.
        /// "Hello world, this is" with the default 15 becomes "Hello world, th...". A string no
        /// longer than length comes back unchanged; s must not be null.
        /// </summary>
        public static string TruncateString(this string s, int length = 15)
        {
            if (length >= s.Length)
            {
                return s;
            }

            return $"{s.Substring(0, length).TrimEnd()}...";
        }

        public static List<string> TruncateList(this List<string> l, int length = 10)
        {
            // Take and ToList build a new list, leaving the caller's list untouched; e.g. 12 items
            // with the default 10 give 10 items plus "<2 more>", 11 entries in all.
            var originalCount = l.Count;
            var truncated = length < originalCount;
            l = l.Take(length).ToList();

            if (truncated)
            {
                l.Add($"<{originalCount - length} more>");
            }

            return l;
        }

        public static bool EnsureMainItems(this Selection selection)
        {
            if (selection.Count == 0)
            {
                return false;
            }

            var ret = true;

            // Selection indexes from 1, so the loop runs 1 through Count; the result is true only
            // when every item is a MailItem, and an empty selection gives false.
            for (var i = 1; i < selection.Count + 1; i++)
            {
                if (!(selection[i] is MailItem))
                {
                    ret = false;
                }
            }

            return ret;
        }
    }
}
