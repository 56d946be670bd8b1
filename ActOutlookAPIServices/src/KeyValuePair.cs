namespace Act.Outlook.API.Services
{
    /// <summary>
    /// A settable, XML-serialisable key and value, as the settings file stores them.
    /// </summary>
    public class KeyValuePair<TKey, TValue>
    {
        public TKey Key { get; set; }
        public TValue Value { get; set; }
    }
}
