using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Act.Outlook.API.Services.Database;
using Act.Outlook.API.Services.Integration;
using Act.Outlook.API.Services.Preferences;
using Act.WebAPI;
using Act.WebAPI.Contracts;
using Act.WebAPI.Repository;

namespace Act.Outlook.API.Services.Activities
{
    /// <summary>
    /// Records e-mail as history and accepted meetings as activities in the CRM.
    /// </summary>
    public class ActivityService : IActivityService
    {
        private static readonly ILogSupport Log = ServiceContainer.Current.Get<ILogSupport>();
        private const string TypeName = nameof(ActivityService);

        private readonly IApiClient _apiClient;
        private readonly ActDatabase _database;

        public ActivityService(IApiClient apiClient, ActDatabase database)
        {
            _apiClient = apiClient;
            _database = database;
        }

        /// <summary>
        /// Records one history on the contacts and returns its id; records nothing and returns null
        /// for None. The .msg copy is attached only when the option keeps attachments and
        /// attachments are allowed. useReceivedTime dates the history when the mail was received
        /// instead of when it was sent.
        /// </summary>
        public async Task<string> AddHistory(EmailOrigination origination, List<Contact> contacts, MailItemData mailItemData,
            HistoryEmailRecordingOption option, bool allowAttachments, bool isPrivate, bool useReceivedTime)
        {
            Log.BeginMethod(TypeName, nameof(AddHistory));
            if (option == HistoryEmailRecordingOption.None)
                return null;

            var history = new History
            {
                ContactIds = contacts.Select(c => c.Id).ToList(),
                Regarding = mailItemData.Subject,
                Details = mailItemData.PlainTextBody,
                Origination = origination.ToString(),
                StartTime = useReceivedTime ? mailItemData.ReceivedTime : mailItemData.SentOn,
                IsPrivate = isPrivate,
                Attachment = option == HistoryEmailRecordingOption.MessageAndAttachments && allowAttachments ? mailItemData.MSGFileName : null
            };
            var response = await _apiClient.HistoriesPostAsync(history, _database.CancellationToken).ConfigureAwait(false);
            Log.EndMethod(TypeName, nameof(AddHistory));
            return response.Result.Id;
        }

        /// <summary>
        /// Adds an activity for the appointment, unless the options turn activities off; says
        /// whether it did.
        /// </summary>
        public bool CreateActivity(object appointment, OptionsWrapper options)
        {
            Log.BeginMethod(TypeName, nameof(CreateActivity));
            if (options.AppointmentEditCreateOptions == AppointmentEditCreateOption.None)
                return false;

            var item = (Microsoft.Office.Interop.Outlook.AppointmentItem)appointment;
            var activity = new Activity
            {
                Regarding = item.Subject,
                StartTime = item.Start,
                EndTime = item.End,
                Location = item.Location,
                OutlookEntryId = item.EntryID
            };
            _apiClient.ActivitiesPostAsync(activity, _database.CancellationToken).GetAwaiter().GetResult();
            Log.EndMethod(TypeName, nameof(CreateActivity));
            return true;
        }

        public async Task<List<Activity>> GetActivities()
        {
            var response = await _apiClient.ActivitiesGetAsync(_database.CancellationToken).ConfigureAwait(false);
            return response.Result.ToList();
        }

        public async Task DeleteActivity(string id)
        {
            await _apiClient.ActivitiesDeleteAsync(id, _database.CancellationToken).ConfigureAwait(false);
        }
    }
}
