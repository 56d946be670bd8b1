namespace Act.Outlook.API.Services.Integration
{
    /// <summary>
    /// The account folder tree that a mail item sits in.
    /// </summary>
    public enum MailItemRootFolder
    {
        Unknown,
        Inbox,
        Sent
    }
}
