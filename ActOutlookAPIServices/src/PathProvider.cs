/*
 * Resolves the add-in's per-user folder under the roaming application-data folder. It creates the
 * folder on first use, so callers can write into it straight away.
 */
using System;
using System.IO;

namespace Act.Outlook.API.Services
{
    public static class PathProvider
    {
        private const string AppSubFolder = "ActOutlookAddin";

        public static string RootFolder()
        {
            string result = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppSubFolder);
            if (!Directory.Exists(result))
                Directory.CreateDirectory(result);
            return result;
        }
    }
}
