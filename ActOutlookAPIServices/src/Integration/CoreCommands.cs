/*
 * Holds three lowercase command-name string constants.
 */
namespace Act.Outlook.API.Services.Integration
{
    public class CoreCommands
    {
        public const string AddressBook = "addressbook";
        public const string QuickAttach = "quickattach";
        public const string CreateActivity = "createactivity";
    }
}
