using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Act.Outlook.API.Services.Activities;
using Act.Outlook.API.Services.Database;
using Act.Outlook.API.Services.Integration;
using Act.Outlook.API.Services.Preferences;
using Act.WebAPI.Contracts;

namespace Act.Outlook.UI.ViewModels
{
    /// <summary>
    /// The attach-results dialog's state and logic: the contacts that a sent mail was recorded on,
    /// the addresses that matched none, and the new contacts that the user chooses to add.
    /// </summary>
    public class AttachResultsDialogViewModel
    {
        private readonly ActDatabase _database;

        public AttachResultsDialogViewModel(ActDatabase database)
        {
            _database = database;
        }

        public event EventHandler CloseRequested;

        public List<Contact> ExistingContacts { get; } = new List<Contact>();
        public List<Contact> UnmatchedContacts { get; } = new List<Contact>();
        public MailItemData MailData { get; set; }
        public HistoryEmailRecordingOption HistoryRecordingOption { get; set; }
        public bool IsPrivate { get; set; }
        public string Subject { get; set; }
        public List<CreateAction> Actions { get; set; } = new List<CreateAction>();

        /// <summary>
        /// True once the user closed the dialog with OK.
        /// </summary>
        public bool Accepted { get; private set; }

        /// <summary>
        /// Chooses whether an unmatched address becomes a new contact.
        /// </summary>
        public void SetCreateContact(Contact unmatched, bool create)
        {
            Actions.RemoveAll(a => a.EmailAddress == unmatched.EmailAddress);
            if (create)
                Actions.Add(new CreateAction { EmailAddress = unmatched.EmailAddress });
        }

        /// <summary>
        /// Adds a contact for each chosen address and records the mail as history on them, with
        /// the dialog's recording option and privacy.
        /// </summary>
        public async Task Ok()
        {
            var created = new List<Contact>();
            foreach (var action in Actions)
                created.Add(await _database.Contacts.CreateContact(new Contact { EmailAddress = action.EmailAddress }));

            if (created.Count > 0)
                await _database.Activities.AddHistory(EmailOrigination.Sent, created, MailData, HistoryRecordingOption,
                    new OptionsWrapper(_database).AdminAllowEmailAttachments, IsPrivate, false);
            Close(true);
        }

        public void Cancel()
        {
            Close(false);
        }

        private void Close(bool accepted)
        {
            Accepted = accepted;
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
