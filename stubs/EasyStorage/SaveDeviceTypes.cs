// Replacement for the EasyStorage library's settings, event arguments and delegates.
using System;
using System.IO;

namespace EasyStorage
{
    /// <summary>
    /// Languages the storage prompts may use.
    /// </summary>
    public enum Language
    {
        English
    }

    /// <summary>
    /// Library-wide settings.
    /// </summary>
    public static class EasyStorageSettings
    {
        /// <summary>
        /// The languages the game supports, as last set.
        /// </summary>
        internal static Language[] SupportedLanguages { get; private set; }

        public static void SetSupportedLanguages(params Language[] languages)
        {
            SupportedLanguages = languages;
        }
    }

    /// <summary>
    /// The work a save or load does with the opened file.
    /// </summary>
    public delegate void FileAction(Stream stream);

    public delegate void SaveCompletedEventHandler(object sender, FileActionCompletedEventArgs args);

    public delegate void LoadCompletedEventHandler(object sender, FileActionCompletedEventArgs args);

    /// <summary>
    /// Raised when a save or load has finished; Error is what the file work threw, or null.
    /// </summary>
    public class FileActionCompletedEventArgs : EventArgs
    {
        public Exception Error { get; private set; }

        public FileActionCompletedEventArgs(Exception error)
        {
            Error = error;
        }
    }

    /// <summary>
    /// How the game answers a cancelled device selection or a lost device.
    /// </summary>
    public enum SaveDeviceEventResponse
    {
        Nothing,
        Force
    }

    public class SaveDeviceEventArgs : EventArgs
    {
        public SaveDeviceEventResponse Response { get; set; }
    }
}
