// Stand-in for the CRM's Web API client library and its server (not to be had here): where the
// real client is given the server's address, this one is given the path of an XML file that holds
// the CRM database. It answers every call from that data and writes every change back to the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Act.WebAPI.Contracts;
using Act.WebAPI.Exceptions;

namespace Act.WebAPI.Repository
{
    public class ApiResponse<T>
    {
        public ApiResponse(T result)
        {
            Result = result;
        }

        public T Result { get; }
    }

    public interface IApiClient
    {
        Task<ApiResponse<IEnumerable<UserInfo>>> UsersGetAsync(CancellationToken cancellationToken);
        Task<ApiResponse<IEnumerable<ContactEmailField>>> ContactEmailFieldsGetAsync(CancellationToken cancellationToken);
        Task<ApiResponse<IEnumerable<Contact>>> ContactsGetByEmailAsync(IEnumerable<string> emails, IEnumerable<string> fields, CancellationToken cancellationToken);
        Task<ApiResponse<Contact>> ContactsPostAsync(Contact contact, CancellationToken cancellationToken);
        Task<ApiResponse<History>> HistoriesPostAsync(History history, CancellationToken cancellationToken);
        Task<ApiResponse<IEnumerable<Activity>>> ActivitiesGetAsync(CancellationToken cancellationToken);
        Task<ApiResponse<Activity>> ActivitiesPostAsync(Activity activity, CancellationToken cancellationToken);
        Task<ApiResponse<bool>> ActivitiesDeleteAsync(string id, CancellationToken cancellationToken);
        Task<ApiResponse<IEnumerable<Preference>>> PreferencesGetAsync(CancellationToken cancellationToken);
        Task<ApiResponse<bool>> CacheRefreshAsync(CancellationToken cancellationToken);
    }

    /// <summary>
    /// The database file's contents.
    /// </summary>
    public class CrmDatabase
    {
        public List<ContactEmailField> EmailFields { get; set; } = new List<ContactEmailField>();
        public List<UserInfo> Users { get; set; } = new List<UserInfo>();
        public List<Contact> Contacts { get; set; } = new List<Contact>();
        public List<Preference> Preferences { get; set; } = new List<Preference>();
        public List<History> Histories { get; set; } = new List<History>();
        public List<Activity> Activities { get; set; } = new List<Activity>();
    }

    public class ApiClient : IApiClient
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(CrmDatabase));
        private readonly object _lock = new object();
        private readonly string _databasePath;
        private CrmDatabase _cache;

        public ApiClient(string databasePath)
        {
            _databasePath = Path.GetFullPath(databasePath);
        }

        public Task<ApiResponse<IEnumerable<UserInfo>>> UsersGetAsync(CancellationToken cancellationToken)
        {
            return Read(cancellationToken, db => db.Users.AsEnumerable());
        }

        public Task<ApiResponse<IEnumerable<ContactEmailField>>> ContactEmailFieldsGetAsync(CancellationToken cancellationToken)
        {
            return Read(cancellationToken, db => db.EmailFields.AsEnumerable());
        }

        /// <summary>
        /// The contacts any of whose named fields holds one of the addresses, ignoring case.
        /// </summary>
        public Task<ApiResponse<IEnumerable<Contact>>> ContactsGetByEmailAsync(IEnumerable<string> emails, IEnumerable<string> fields, CancellationToken cancellationToken)
        {
            var wanted = new HashSet<string>(emails.Where(e => e != null), StringComparer.OrdinalIgnoreCase);
            var properties = fields.Select(f => typeof(Contact).GetProperty(f)).Where(p => p != null).ToList();
            return Read(cancellationToken, db => db.Contacts
                .Where(c => properties.Any(p => p.GetValue(c) is string value && wanted.Contains(value)))
                .ToList().AsEnumerable());
        }

        public Task<ApiResponse<Contact>> ContactsPostAsync(Contact contact, CancellationToken cancellationToken)
        {
            return Write(cancellationToken, db =>
            {
                contact.Id = NewId();
                db.Contacts.Add(contact);
                return contact;
            });
        }

        /// <summary>
        /// Records the history; a file named by Attachment is copied into the Attachments folder
        /// beside the database.
        /// </summary>
        public Task<ApiResponse<History>> HistoriesPostAsync(History history, CancellationToken cancellationToken)
        {
            return Write(cancellationToken, db =>
            {
                var unknown = history.ContactIds.FirstOrDefault(id => db.Contacts.All(c => c.Id != id));
                if (unknown != null)
                    throw new WebApiException(HttpStatusCode.NotFound, $"No contact {unknown}");
                history.Id = NewId();
                if (history.Attachment != null)
                {
                    var folder = Path.Combine(Path.GetDirectoryName(_databasePath), "Attachments");
                    Directory.CreateDirectory(folder);
                    var name = history.Id + Path.GetExtension(history.Attachment);
                    File.Copy(history.Attachment, Path.Combine(folder, name));
                    history.Attachment = name;
                }
                db.Histories.Add(history);
                return history;
            });
        }

        public Task<ApiResponse<IEnumerable<Activity>>> ActivitiesGetAsync(CancellationToken cancellationToken)
        {
            return Read(cancellationToken, db => db.Activities.ToList().AsEnumerable());
        }

        public Task<ApiResponse<Activity>> ActivitiesPostAsync(Activity activity, CancellationToken cancellationToken)
        {
            return Write(cancellationToken, db =>
            {
                activity.Id = NewId();
                db.Activities.Add(activity);
                return activity;
            });
        }

        public Task<ApiResponse<bool>> ActivitiesDeleteAsync(string id, CancellationToken cancellationToken)
        {
            return Write(cancellationToken, db =>
            {
                if (db.Activities.RemoveAll(a => a.Id == id) == 0)
                    throw new WebApiException(HttpStatusCode.NotFound, $"No activity {id}");
                return true;
            });
        }

        public Task<ApiResponse<IEnumerable<Preference>>> PreferencesGetAsync(CancellationToken cancellationToken)
        {
            return Read(cancellationToken, db => db.Preferences.ToList().AsEnumerable());
        }

        /// <summary>
        /// Drops what the server holds in memory and reads the database file again.
        /// </summary>
        public Task<ApiResponse<bool>> CacheRefreshAsync(CancellationToken cancellationToken)
        {
            lock (_lock)
            {
                _cache = null;
            }
            return Read(cancellationToken, db => true);
        }

        private Task<ApiResponse<T>> Read<T>(CancellationToken cancellationToken, Func<CrmDatabase, T> query)
        {
            return Answer(cancellationToken, query, false);
        }

        private Task<ApiResponse<T>> Write<T>(CancellationToken cancellationToken, Func<CrmDatabase, T> change)
        {
            return Answer(cancellationToken, change, true);
        }

        /// <summary>
        /// Answers on the thread pool, as the real client's calls complete later, over the network.
        /// </summary>
        private Task<ApiResponse<T>> Answer<T>(CancellationToken cancellationToken, Func<CrmDatabase, T> call, bool changes)
        {
            return Task.Run(() =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                lock (_lock)
                {
                    if (_cache == null)
                    {
                        using (var stream = File.OpenRead(_databasePath))
                            _cache = (CrmDatabase)Serializer.Deserialize(stream);
                    }
                    var result = call(_cache);
                    if (changes)
                    {
                        // Others may be reading the file meanwhile, as the tests do while they wait.
                        using (var stream = new FileStream(_databasePath, FileMode.Create, FileAccess.Write, FileShare.Read))
                            Serializer.Serialize(stream, _cache);
                    }
                    return new ApiResponse<T>(result);
                }
            });
        }

        private static string NewId()
        {
            return Guid.NewGuid().ToString();
        }
    }
}
