/*
 * Relays calls to subscribers: each public method builds the matching event args and raises one
 * event synchronously, doing nothing when no handler is attached. It also keeps the last
 * MailItemData passed to SetActiveMailItem, exposed as ActiveMailItem. GetActiveEmailTemplate runs
 * the other way, letting a handler fill in the template string that the method then returns.
 */
using System;
using ActOutlookAddIn;

namespace Act.Outlook.API.Services.Integration
{
    public class OutLookEventService : IOutLookEventService
    {
        private MailItemData _activeMailItem;
        public MailItemData ActiveMailItem => _activeMailItem;

        public void SetActiveMailItem(MailItemData mailItemData)
        {
            // The field is updated before the event fires, so handlers reading ActiveMailItem see
            // the new item; the previous item is replaced without being disposed.
            _activeMailItem = mailItemData;

            if (OnEmailSelected != null)
            {
                OnEmailSelected(this, new OutlookEmailEventArgs(_activeMailItem));
            }
        }

        public event EventHandler<OutlookEmailEventArgs> OnEmailSelected;

        public event EventHandler<OutlookCreateEmailEventArgs> OnEmailCreate;

        public event EventHandler<OutlookEmailTemplateEventArgs> OnGetEmailTemplateCreate;

        public event EventHandler<ContactSelectedEventArgs> OnContactSelected;

        public event EventHandler<System.EventArgs> OnToggleSidebar;

        public void RaiseSelectedContactChanged(string id)
        {
            if (OnContactSelected != null)
            {
                OnContactSelected(this, new ContactSelectedEventArgs(id));
            }
        }

        public void CreateEmail(string email)
        {
            if (OnEmailCreate != null)
            {
                OnEmailCreate(this, new OutlookCreateEmailEventArgs(email));
            }
        }

        public void ToggleSidebar()
        {
            if (OnToggleSidebar != null)
            {
                OnToggleSidebar(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handlers answer by setting EmailTemplate on the shared args; with several handlers the
        /// last one to write wins, and with none the result is null.
        /// </summary>
        public string GetActiveEmailTemplate()
        {
            var args = new OutlookEmailTemplateEventArgs();

            if (OnGetEmailTemplateCreate != null)
            {
                OnGetEmailTemplateCreate(this, args);
            }

            return args.EmailTemplate;

        }
    }

    /// <summary>
    /// Carries the address passed to CreateEmail; the parameterless constructor leaves it null.
    /// </summary>
    public class OutlookCreateEmailEventArgs : System.EventArgs
    {
        private string emailAddress;

        public OutlookCreateEmailEventArgs() { }

        public OutlookCreateEmailEventArgs(string emailAddress)
        {
            this.emailAddress = emailAddress;
        }

        public string EmailAddress
        {
            get { return emailAddress; }
            set { this.emailAddress = value; }
        }
    }

    public class ContactSelectedEventArgs : System.EventArgs
    {
        public string Id { get; set; }

        public ContactSelectedEventArgs() { }

        public ContactSelectedEventArgs(string id)
        {
            Id = id;
        }
    }

    public class OutlookEmailTemplateEventArgs : System.EventArgs
    {
        public string EmailTemplate { get; set; }
        public OutlookEmailTemplateEventArgs() { }
    }

    public class OutlookEmailEventArgs : System.EventArgs
    {
        public OutlookEmailEventArgs(MailItemData mailItemData)
        {
            MailItemData = mailItemData;
        }

        public MailItemData MailItemData { get; set; }
    }
}
