// Stand-in for GTA.UI of the game's .NET script host API (ScriptHookVDotNet v3): what the player
// would see is written to the console, without the colour codes.
using System;
using System.Text.RegularExpressions;

namespace GTA.UI
{
    public static class Notification
    {
        public static void PostTicker(string message, bool isImportant, bool cacheMessage)
        {
            Screen.Write("ticker", message);
        }
    }

    public static class Screen
    {
        static string helpText, shownHelpText;

        public static void ShowSubtitle(string message, int duration)
        {
            Screen.Write("subtitle", message);
        }

        /// <summary>
        /// Scripts show help text on every tick; it is written once a tick ends, if it has changed.
        /// </summary>
        public static void ShowHelpText(string helpText, int duration = -1)
        {
            Screen.helpText = helpText;
        }

        internal static void EndFrame()
        {
            if (helpText != null && helpText != shownHelpText) Write("help", helpText);
            shownHelpText = helpText;
            helpText = null;
        }

        internal static void Clear()
        {
            helpText = shownHelpText = null;
        }

        internal static void Write(string kind, string text)
        {
            Console.WriteLine("[" + kind + "] " + Regex.Replace(text, "~[a-z]~", ""));
        }
    }
}
