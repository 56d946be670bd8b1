using System;

namespace Act.Outlook.API.Services.Integration
{
    public interface IOutLookEventService
    {
        MailItemData ActiveMailItem { get; }

        event EventHandler<OutlookEmailEventArgs> OnEmailSelected;
        event EventHandler<OutlookCreateEmailEventArgs> OnEmailCreate;
        event EventHandler<OutlookEmailTemplateEventArgs> OnGetEmailTemplateCreate;
        event EventHandler<ContactSelectedEventArgs> OnContactSelected;
        event EventHandler<EventArgs> OnToggleSidebar;

        void SetActiveMailItem(MailItemData mailItemData);
        void RaiseSelectedContactChanged(string id);
        void CreateEmail(string email);
        void ToggleSidebar();
        string GetActiveEmailTemplate();
    }
}
