using Act.Outlook.API.Services.Database;

namespace Act.Outlook.API.Services
{
    public interface IActDatabaseService
    {
        /// <summary>
        /// In ActDatabaseService this is null until Connect has been called.
        /// </summary>
        ActDatabase PrimaryDatabase { get; }
    }
}
