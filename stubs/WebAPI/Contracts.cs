// Stand-in for the CRM's Web API client library (not to be had here): the records that the
// client and the server exchange. They are also how the stand-in's database file stores them.
using System;
using System.Collections.Generic;

namespace Act.WebAPI.Contracts
{
    public class UserInfo
    {
        public string Id { get; set; }
        public string Username { get; set; }
    }

    public class Contact
    {
        public string Id { get; set; }
        public string EmailAddress { get; set; }
        public string AltEmailAddress { get; set; }

        /// <summary>
        /// True for a CRM user's own record.
        /// </summary>
        public bool? IsUser { get; set; }
    }

    /// <summary>
    /// A contact field that holds e-mail addresses, named as the contact's property.
    /// </summary>
    public class ContactEmailField
    {
        public string name { get; set; }
    }

    public class Preference
    {
        public string Id { get; set; }
        public string Value { get; set; }
    }

    public class History
    {
        public string Id { get; set; }
        public List<string> ContactIds { get; set; } = new List<string>();
        public string Regarding { get; set; }
        public string Details { get; set; }
        public string Origination { get; set; }
        public DateTime StartTime { get; set; }
        public bool IsPrivate { get; set; }

        /// <summary>
        /// Sent: the path of the file to attach. Stored: the attached copy's file name, in the
        /// Attachments folder beside the database.
        /// </summary>
        public string Attachment { get; set; }
    }

    public class Activity
    {
        public string Id { get; set; }
        public string Regarding { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Location { get; set; }

        /// <summary>
        /// The EntryID of the Outlook appointment that the activity was made from.
        /// </summary>
        public string OutlookEntryId { get; set; }
    }
}
