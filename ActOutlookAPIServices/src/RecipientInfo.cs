using System;

namespace ActOutlookAddIn
{
    /// <summary>
    /// An e-mail address and its display name. Two records are equal when their addresses are,
    /// ignoring case.
    /// </summary>
    public class RecipientInfo
    {
        public RecipientInfo()
        {
        }

        public RecipientInfo(string emailAddress, string name)
        {
            EmailAddress = emailAddress;
            Name = name;
        }

        public string EmailAddress { get; set; }
        public string Name { get; set; }

        public override bool Equals(object obj)
        {
            return obj is RecipientInfo other && string.Equals(EmailAddress, other.EmailAddress, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(EmailAddress ?? string.Empty);
        }
    }
}
