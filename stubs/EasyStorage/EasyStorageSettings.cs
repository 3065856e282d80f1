// Stand-in for the EasyStorage save-device library (not served): its settings and languages.
namespace EasyStorage
{
    /// <summary>
    /// Languages of the device messages.
    /// </summary>
    public enum Language
    {
        English,
        French,
    }

    /// <summary>
    /// Settings of the save devices.
    /// </summary>
    public static class EasyStorageSettings
    {
        private static Language[] m_supportedLanguages = { Language.English };

        /// <summary>
        /// Sets the languages the device messages may be shown in. A PC shows no device messages,
        /// so the list is only kept.
        /// </summary>
        public static void SetSupportedLanguages(params Language[] _languages)
        {
            m_supportedLanguages = _languages;
        }
    }
}
