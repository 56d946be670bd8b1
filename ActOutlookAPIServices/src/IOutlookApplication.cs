using System.Collections.Generic;
using Act.Outlook.API.Services.Integration;
using Act.WebAPI;
using ActOutlookAddIn;
using Microsoft.Office.Interop.Outlook;

namespace Act.Outlook.API
{
    /// <summary>
    /// What the services need of the add-in's Outlook application.
    /// </summary>
    public interface IOutlookApplication
    {
        List<EmailAccount> EmailAccounts { get; }

        Recipient CreateRecipient(string emailAddress);

        RecipientInfo GetCurrentOutlookUserEmail(ILogSupport log);
    }
}
