using System.Collections.Generic;
using System.Linq;
using Outlook = Microsoft.Office.Interop.Outlook;

using Act.Outlook.API.Services;
using Act.WebAPI;

namespace ActOutlookAddIn.Services
{
    public interface IAppointmentWatcher
    {
        void ScanForDeletes(Outlook.Application application);
    }

    /// <summary>
    /// Drops the activities of appointments that the user deleted.
    /// </summary>
    public class AppointmentWatcher : IAppointmentWatcher
    {
        private static readonly ILogSupport Log = ServiceContainer.Current.Get<ILogSupport>();
        private const string TypeName = nameof(AppointmentWatcher);

        /// <summary>
        /// Deletes each activity made from an appointment that now lies in an account's Deleted
        /// Items folder (an activity records its appointment's EntryID).
        /// </summary>
        public void ScanForDeletes(Outlook.Application application)
        {
            Log.BeginMethod(TypeName, nameof(ScanForDeletes));
            var deletedIds = new HashSet<string>();
            foreach (Outlook.Account account in application.Session.Accounts)
            {
                var deletedItems = account.DeliveryStore.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderDeletedItems);
                foreach (object item in deletedItems.Items)
                {
                    if (item is Outlook.AppointmentItem appointment)
                        deletedIds.Add(appointment.EntryID);
                }
            }
            if (deletedIds.Count == 0)
            {
                Log.EndMethod(TypeName, nameof(ScanForDeletes));
                return;
            }

            var activities = ServiceContainer.Current.Get<IActDatabaseService>().PrimaryDatabase.Activities;
            foreach (var activity in activities.GetActivities().Result.Where(a => deletedIds.Contains(a.OutlookEntryId)))
            {
                Log.LogDebug($"ScanForDeletes: deleting activity {activity.Id} {activity.Regarding}");
                activities.DeleteActivity(activity.Id).Wait();
            }
            Log.EndMethod(TypeName, nameof(ScanForDeletes));
        }
    }
}
