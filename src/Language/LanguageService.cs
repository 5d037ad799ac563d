using System;
using System.Collections.Generic;
using System.IO;

namespace PELDEBEX.Client.Language
{
    public delegate void LanguageChangedDlg(object sender, string newLanguage);

    /// <summary>
    /// The UI strings of the current language, read from Language/&lt;name&gt;.txt beside the program:
    /// one key=value a line.
    /// </summary>
    public static class LanguageService
    {
        private static Dictionary<string, string> s_strings = new Dictionary<string, string>();

        public static event LanguageChangedDlg OnLanguageChanged;

        public static string Language { get; private set; }

        /// <summary>
        /// Switches to the language, English when there is no file for it.
        /// </summary>
        public static void SetLanguage(string language)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language");
            if (!File.Exists(Path.Combine(folder, language + ".txt"))) language = "en";
            Dictionary<string, string> strings = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(Path.Combine(folder, language + ".txt")))
            {
                int split = line.IndexOf('=');
                if (split > 0) strings[line.Substring(0, split)] = line.Substring(split + 1);
            }
            s_strings = strings;
            Language = language;
            if (OnLanguageChanged != null) OnLanguageChanged(null, language);
        }

        /// <summary>
        /// The string of the key, or the key itself when the language has none.
        /// </summary>
        public static string GetString(string key)
        {
            string value;
            return s_strings.TryGetValue(key, out value) ? value : key;
        }
    }
}
