namespace Act.Outlook.API.Services.Activities
{
    /// <summary>
    /// How an e-mail is recorded as history. Invalid stands for a stored option that could not be
    /// read.
    /// </summary>
    public enum HistoryEmailRecordingOption
    {
        Invalid = -1,
        None = 0,
        MessageOnly = 1,
        MessageAndAttachments = 2
    }

    /// <summary>
    /// Which of a mail's addresses are attached to contacts.
    /// </summary>
    public enum HistoryContactsOption
    {
        From,
        To,
        CarbonCopy,
        All
    }

    /// <summary>
    /// Whether accepted meeting invitations become activities.
    /// </summary>
    public enum AppointmentEditCreateOption
    {
        None = 0,
        Create = 1,
        EditAndCreate = 2
    }

    public enum EmailOrigination
    {
        Sent,
        Received
    }

    /// <summary>
    /// An unmatched address that the user chose to add as a new contact.
    /// </summary>
    public class CreateAction
    {
        public string EmailAddress { get; set; }
    }
}
