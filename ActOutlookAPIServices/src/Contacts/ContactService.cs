using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Act.Outlook.API.Services.Database;
using Act.WebAPI.Contracts;
using Act.WebAPI.Repository;

namespace Act.Outlook.API.Services.Contacts
{
    /// <summary>
    /// Finds CRM contacts by e-mail address and adds new ones.
    /// </summary>
    public class ContactService
    {
        private readonly IApiClient _apiClient;
        private readonly ActDatabase _database;

        public ContactService(IApiClient apiClient, ActDatabase database)
        {
            _apiClient = apiClient;
            _database = database;
        }

        /// <summary>
        /// The contact fields that hold e-mail addresses.
        /// </summary>
        public async Task<List<ContactEmailField>> GetContactEmailFields(CancellationToken cancellationToken)
        {
            var response = await _apiClient.ContactEmailFieldsGetAsync(cancellationToken).ConfigureAwait(false);
            return response.Result.ToList();
        }

        /// <summary>
        /// The contacts any of whose named fields holds one of the addresses, ignoring case.
        /// </summary>
        public async Task<List<Contact>> GetContactsFromEmail(List<string> emails, List<string> fields)
        {
            var response = await _apiClient.ContactsGetByEmailAsync(emails, fields, _database.CancellationToken).ConfigureAwait(false);
            return response.Result.ToList();
        }

        /// <summary>
        /// The contacts for one address; null when none matches.
        /// </summary>
        public async Task<List<Contact>> GetContactFromEmail(string email, List<string> fields)
        {
            var contacts = await GetContactsFromEmail(new List<string> { email }, fields).ConfigureAwait(false);
            return contacts.Count > 0 ? contacts : null;
        }

        public async Task<Contact> CreateContact(Contact contact)
        {
            var response = await _apiClient.ContactsPostAsync(contact, _database.CancellationToken).ConfigureAwait(false);
            return response.Result;
        }
    }
}
