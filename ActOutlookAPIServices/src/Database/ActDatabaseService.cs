using Act.WebAPI.Repository;

namespace Act.Outlook.API.Services.Database
{
    public class ActDatabaseService : IActDatabaseService
    {
        public ActDatabase PrimaryDatabase { get; private set; }

        /// <summary>
        /// Connects the primary database through a Web API client given its address.
        /// </summary>
        public void Connect(string databaseName, string address)
        {
            PrimaryDatabase = new ActDatabase(databaseName, new ApiClient(address));
            PrimaryDatabase.Connect().GetAwaiter().GetResult();
        }
    }
}
