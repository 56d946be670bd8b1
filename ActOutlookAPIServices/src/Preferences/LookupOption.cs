/*
 * Pairs an identifier with display text, and ToString returns the text so anything that shows the
 * object through ToString shows the text, not the id.
 */
using System.Windows;

namespace Act.Outlook.API.Services.Preferences
{
    public class LookupOption
    {
        public string Id { get; set; }
        public string DisplayText { get; set; }
        public LookupOption(string id, string displayText)
        {
            Id = id;
            DisplayText = displayText;
        }

        public override string ToString()
        {
            return DisplayText;
        }
    }
}
