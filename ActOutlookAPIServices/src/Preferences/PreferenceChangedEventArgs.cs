/*
 * Carries the key of a changed preference together with its value as text.
 */
namespace Act.Outlook.API.Services.Preferences
{
    public class PreferenceChangedEventArgs : System.EventArgs
    {
        public string PreferenceKey { get; set; }
        public string Value { get; set; }

        public PreferenceChangedEventArgs()
        {

        }
    }
}
