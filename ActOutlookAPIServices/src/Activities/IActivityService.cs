using System.Collections.Generic;
using System.Threading.Tasks;
using Act.Outlook.API.Services.Integration;
using Act.Outlook.API.Services.Preferences;
using Act.WebAPI.Contracts;

namespace Act.Outlook.API.Services.Activities
{
    public interface IActivityService
    {
        Task<string> AddHistory(EmailOrigination origination, List<Contact> contacts, MailItemData mailItemData,
            HistoryEmailRecordingOption option, bool allowAttachments, bool isPrivate, bool useReceivedTime);

        /// <summary>
        /// appointment is typed as object but must be an Outlook AppointmentItem, because the
        /// implementation casts it.
        /// </summary>
        bool CreateActivity(object appointment, OptionsWrapper options);

        Task<List<Activity>> GetActivities();

        Task DeleteActivity(string id);
    }
}
