/*
 * Reads one user's Outlook history settings from a database's preference store and turns the
 * stored strings into booleans, enums or a date. Most keys are built by prefixing the current
 * user's id, upper-cased, so each user of a shared database gets separate values. A few keys carry
 * no prefix and are read the same for everyone. Each typed property reads the store again on every
 * access through one of the private As* helpers. Each helper returns a default when the key is
 * missing, the text does not parse, or reading throws.
 */
using System;
using Act.Outlook.API.Services.Activities;
using Act.Outlook.API.Services.Database;
using Act.WebAPI;

namespace Act.Outlook.API.Services.Preferences
{
    /// <summary>
    /// Smart POD model that wraps all Options with computed properties to provide default values when stored options have not been initialized
    /// Has Properties for Save Email supporting display IsNone, IsPrivate, AttachmentsOption (Only Attachments or None),   
    ///       Contacts (From, To, CC, All)
    /// </summary>
    public class OptionsWrapper
    {
        /// <summary>
        /// Supplies both the user id used to build keys and the preference store the values are
        /// read from.
        /// </summary>
        private readonly ActDatabase _database;

        // Need to append the current User Id to the desired preference ID
        public string HistoryOptionKey => $"{CurrentUserId}_EMAIL/ACTEMAIL/HISTORYOPTION";
        /// <summary>
        /// For a user id "ab1", this yields "AB1_EMAIL/ACTEMAIL/HISTORYPRIVATE".
        /// </summary>
        public string SentHistoryIsPrivateKey => $"{CurrentUserId}_EMAIL/ACTEMAIL/HISTORYPRIVATE";

        /// <summary>
        /// These two keys have no user prefix, so every user of the database reads the same value.
        /// </summary>
        public string AllowUserAttachmentsKey => "ALLOW_USER_EMAIL_ATTACHMENTS";
        public string AllowEmailAttachmentKey => "ALLOW_EMAIL_ATTACHMENTS";

        public string SentHistoryExcludeMyRecordKey =>  $"{CurrentUserId}_EMAIL/ACTEMAIL/HISTORYSENDEXCLUDEMYRECORD";
        // Need to append the current User Id to the desired preference ID
        public string HistoryIncomingOptionKey => $"{CurrentUserId}_EMAIL/ACTEMAIL/HISTORYINCOMINGOPTION";
        public string HistoryRecievedPrivateKey => $"{CurrentUserId}_EMAIL/ACTEMAIL/HISTORYRECEIVEPRIVATE";

        // Determines in prefs have been initialized
        public string InitialOutlookSetupKey => $"{CurrentUserId}_EMAIL/ACTEMAIL/INITIALOUTLOOKSETUPDATE";
        /// <summary>
        /// Static, so the date cached by the first successful read is shared by every wrapper
        /// instance and every database in the process. MaxValue means it has not been read yet.
        /// </summary>
        private static DateTime _prefsInitialDate = DateTime.MaxValue;


        // History options for mail item attachments
        public string HistoryAttachOptionKey => $"{CurrentUserId}_EMAIL/ACTEMAIL/HISTORYATTACHOPTION";
        public string HistoryAttachPrivateKey => $"{CurrentUserId}_EMAIL/ACTEMAIL/HISTORYATTACHPRIVATE";
        public string HistoryAttachContactTypeKey => $"{CurrentUserId}_EMAIL/ACTEMAIL/HISTORYATTACHCONTACTTYPE";
        public string HistoryCreateContactsKey => $"{CurrentUserId}_EMAIL/ACTEMAIL/HISTORYATTACHCREATECONTACTS";
        public string HistoryAttachMyRecordKey => $"{CurrentUserId}_EMAIL/ACTEMAIL/HISTORYATTACHADDMYRECORD";

        //invitation preferences
        public string InvitationCreateActivityKey => $"{CurrentUserId}_EMAIL/ACTEMAIL/INVITATIONCREATEACTIVITY";

        //notify unmatched contacts
        public string NotifyUnmatchedContactsKey => $"{CurrentUserId}_EMAIL/ACTEMAIL/HISTORYNOTIFYOFUNMATCHEDCONTACTS";

        /// <summary>
        /// Uses the same suffix as HistoryOptionKey but without the user prefix, so it reads a
        /// database-wide entry rather than the per-user one.
        /// </summary>
        public string AttachUserEmailsKey => "EMAIL/ACTEMAIL/HISTORYOPTION";

        /// <summary>
        /// Resolved once from the service container when the type is first used, then shared by all
        /// instances.
        /// </summary>
        private static ILogSupport _log = ServiceContainer.Current.Get<ILogSupport>();

        public OptionsWrapper(ActDatabase database)
        {
            _database = database;
        }

        /// <summary>
        /// The options of the primary database.
        /// </summary>
        public static OptionsWrapper GetPrimaryPreferences()
        {
            // Builds a new wrapper on each call; nothing is cached, so values always reflect the
            // store at the time a property is read.
            return new OptionsWrapper(ServiceContainer.Current.Get<IActDatabaseService>().PrimaryDatabase);
        }

        /// <summary>
        /// Like every AsBool property, this is true only when the stored text equals "true" in any
        /// letter case.
        /// </summary>
        public bool AllowUserToUserHistoryAttachments => AsBool(AttachUserEmailsKey);

        public bool AdminAllowAttachUsers => AsBool(AllowUserAttachmentsKey);

        public bool AdminAllowEmailAttachments => AsBool(AllowEmailAttachmentKey);



        // Need to append the current User Id to the desired preference ID
        public AppointmentEditCreateOption AppointmentEditCreateOptions => AsActivityRecordOptions(InvitationCreateActivityKey);

        /// <summary>
        /// Returns Invalid only when reading the store throws; a missing or unparsable value yields
        /// the enum's zero value.
        /// </summary>
        public HistoryEmailRecordingOption SentHistoryType => AsHistoryEmailRecordingOption(HistoryOptionKey);

        public bool SentHistoryIsPrivate => AsBool(SentHistoryIsPrivateKey);
        public bool SentExcludeMyRecord => AsBool(SentHistoryExcludeMyRecordKey);

        // Need to append the current User Id to the desired preference ID
        public HistoryEmailRecordingOption ReceivedEmailHistoryType => AsHistoryEmailRecordingOption(HistoryIncomingOptionKey);

        public bool ReceivedHistoryIsPrivate => AsBool(HistoryRecievedPrivateKey);

        /// <summary>
        /// Once a date has been cached, later reads return it without consulting the store, even
        /// through another wrapper or database.
        /// </summary>
        public DateTime InitialPrefSetupdate => AsHistoryPrefsInitalDate(InitialOutlookSetupKey);


        public HistoryEmailRecordingOption HistoryType => AsHistoryEmailRecordingOption(HistoryAttachOptionKey);

        public bool HistoryAttachIsPrivate => AsBool(HistoryAttachPrivateKey);

        /// <summary>
        /// Falls back to From when the key is absent; see AsHistoryContactsOption.
        /// </summary>
        public HistoryContactsOption ContactsToBeAttachedType => AsHistoryContactsOption(HistoryAttachContactTypeKey);

        public bool CreateMissingContacts => AsBool(HistoryCreateContactsKey);

        public bool ExcludeMyRecordForContacts => AsBool(HistoryAttachMyRecordKey);

        public bool NotifyNonExistingContacts => AsBool(NotifyUnmatchedContactsKey);


        /// <summary>
        /// Upper-cases the id so keys come out the same whatever case the user record holds. With
        /// no user info it returns empty, and keys then begin with a bare underscore, for example
        /// "_EMAIL/ACTEMAIL/HISTORYOPTION".
        /// </summary>
        private string CurrentUserId
        {
            get
            {
                // The null-conditional chain makes a missing user list or current user give null
                // instead of throwing.
                var userId = _database.Users?.CurrentUserInfo?.Id;
                if (!String.IsNullOrEmpty(userId))
                {
                    return userId.ToUpper();
                }
                _log.LogDebug("CurrentUserId Accessed while null or empty.");
                return String.Empty;
            }
        }

        /// <summary>
        /// Reads the store only while the cache still holds MaxValue. If the stored text fails to
        /// parse, TryParse writes DateTime.MinValue, which is cached and returned from then on. The
        /// existence check uses InitialOutlookSetupKey; the only caller passes that same key.
        /// </summary>
        private DateTime AsHistoryPrefsInitalDate(string optionKey)
        {
            var preferenceService = _database.Preferences;
            _log.LogDebug($"AsHistoryPrefsInitalDate * {optionKey}");
            try
            {
                if (_prefsInitialDate == DateTime.MaxValue && preferenceService.Preferences.ContainsKey(InitialOutlookSetupKey))
                {
                    // DateTime.TryParse reads the text using the current culture's date format.
                    DateTime.TryParse(preferenceService.Preferences[optionKey].Value.ToString(), out _prefsInitialDate);
                }
            }
            catch(Exception ex)
            {
                _log.LogDebug($"AsHistoryPrefsInitalDate * failed {ex.Message}");
            }

            return _prefsInitialDate;
        }

        /// <summary>
        /// Has no try/catch, so an exception from the preference store reaches the caller.
        /// </summary>
        private AppointmentEditCreateOption AsActivityRecordOptions(string optionKey)
        {
            _log.BeginMethod("HistoryRecordingOptions", "AsActivityRecordOptions");

            var preferenceService = _database.Preferences;
            
            AppointmentEditCreateOption opt = AppointmentEditCreateOption.EditAndCreate;
            // With no stored value, the text "1" is parsed. Enum.TryParse accepts numeric text, so
            // the result is the member whose value is 1.
            var temp = "1";
            if (preferenceService.Preferences.ContainsKey(optionKey))
            {
                temp = preferenceService.Preferences[optionKey].Value.ToString();
            }
            // TryParse always assigns opt. Text that is neither a member name nor a number leaves
            // opt at the enum's zero value.
            Enum.TryParse(temp, true, out opt);
            _log.EndMethod("HistoryRecordingOptions", "AsActivityRecordOptions");
            return opt;
        }
        private HistoryEmailRecordingOption AsHistoryEmailRecordingOption(string optionKey)
        {
            var preferenceService = _database.Preferences;
            _log.LogDebug($"AsHistoryEmailRecordingOption * {optionKey}");
            // Invalid survives only if reading the store throws before TryParse runs.
            var option = HistoryEmailRecordingOption.Invalid;
            try
            {
                var temp = String.Empty;
                if (preferenceService.Preferences.ContainsKey(optionKey))
                {
                    temp = preferenceService.Preferences[optionKey].Value.ToString();
                }
                // A missing key leaves temp empty. Parsing fails, and option becomes the enum's
                // zero value.
                Enum.TryParse(temp, true, out option);
                _log.LogDebug($"AsHistoryEmailRecordingOption * result {option.ToString()}");
            }
            catch(Exception ex) 
            {
                _log.LogDebug($"AsHistoryEmailRecordingOption * failed {ex.Message}");
            }
            return option;
        }
        private HistoryContactsOption AsHistoryContactsOption(string optionKey)
        {
            var preferencesService = _database.Preferences;
            _log.LogDebug($"AsHistoryContactsOption * {optionKey}");

            // Here TryParse runs only when the key exists, so a missing key keeps From. A present
            // but unparsable value gives the enum's zero value.
            var contactsOption = HistoryContactsOption.From;
            try
            {
                if (preferencesService.Preferences.ContainsKey(optionKey))
                    Enum.TryParse(preferencesService.Preferences[optionKey].Value.ToString(), true, out contactsOption);

                _log.LogDebug($"AsHistoryContactsOption * result {contactsOption.ToString()}");
            }
            catch(Exception ex)
            {
                _log.LogDebug($"AsHistoryContactsOption * failed {ex.Message}");
            }

            return contactsOption;
        }

        private bool AsBool(string optionKey)
        {
            _log.LogDebug($"AsBool * {optionKey}");
            var preferenceService = _database.Preferences;
            var result = false;
            try
            {
                if (preferenceService.Preferences.ContainsKey(optionKey))
                {
                    // The text is upper-cased before comparing, so "True" and "TRUE" give true
                    // while "1" or "yes" give false. A null Value throws at ToString, is caught,
                    // and the method returns false.
                    result = preferenceService.Preferences[optionKey].Value.ToString().ToUpper() == "TRUE";
                }
                _log.LogDebug($"AsBool * result {result.ToString().ToUpper()}");
            }
            catch(Exception ex)
            {
                _log.LogDebug($"AsBool * failed {ex.Message}");

            }
            return result;
        }
    }
}
