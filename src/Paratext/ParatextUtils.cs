using System;
using NetLoc;
using Paratext.Data;
using PtxUtils;
using PtxUtils.Networking;
using Paratext.Data.Repository;
using SIL.Scripture;
using SIL.WritingSystems;
using PtxUtils.Progress;
using Paratext.Data.Users;

namespace Paratext
{
    /// <summary>
    /// General shared Paratext functionality
    /// </summary>
    public static class ParatextUtils
    {
        internal const string p7SettingsKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\ScrChecks\1.0\Settings_Directory\";

        private const string settingsKey32 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Paratext\8\Settings_Directory";

        // 64 bit applications are stored in Wow6432Node, not in the Paratext 8 folder, so we need a separate key for this. 
        private const string settingsKey64 =
            @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Paratext\8\Settings_Directory";

        /// <summary>
        /// Returns the correct registry settings key for the machines current architecture,
        /// it is also prepped for Linux/Mac even though we don't support those yet.
        /// </summary>
        internal static string SettingsKey
        {
            get
            {
                // Only a 64-bit process on Windows uses the Wow6432Node key. Every other case,
                // including non-Windows, gets the 32-bit key.
                if (Environment.Is64BitProcess && Platform.IsWindows)
                {
                    return settingsKey64;
                }
                else
                {
                    return settingsKey32;
                }
            }
        }

        /// <summary>
        /// Is Paratext v6 or greater installed
        /// </summary>
        public static bool IsParatextInstalled
        {
            get
            {
                // Fixed at true, and no install check is made.
                return true;
            }
        }

        /// <summary>
        /// Is Paratext 7 installed
        /// </summary>
        public static bool IsParatext7Installed
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the text before the " -  " separator in the specified string, as displayed in a combo box
        /// of project names, or an empty string if the separator is not present.
        /// </summary>
        public static string GetNameFromProjectCombo(string displayedText)
        {
            // look for the string that is formatted like "text -  "
            var hyphenPosition = displayedText.IndexOf(" -  ", StringComparison.Ordinal);
            // The separator must be preceded by at least one character. A leading separator or no
            // separator both give "". A null input throws.
            if (hyphenPosition > 0)
                return displayedText.Substring(0, hyphenPosition).Trim();

            return "";
        }

        public static Version SupportedParatextDataVersion => new (8, 0, 63, 1);

        /// <summary>
        /// Picks the largest unit whose rounded total is at least 1. For example, 1.6 days rounds
        /// to 2 and gives "2 days ago", 1.4 days gives "1 day ago", and 0.4 days (9.6 hours) gives
        /// "10 hours ago".
        /// </summary>
        public static string FormatTimeSpan(TimeSpan since)
        {
            int days = (int)Math.Round(since.TotalDays);
            if (days >= 2)
            {
                return string.Format(Localizer.Str("{0} days ago"), days);
            }
            
            if (days == 1)
                return Localizer.Str("1 day ago");

            int hours = (int)Math.Round(since.TotalHours);
            if (hours >= 2)
            {
                return string.Format(Localizer.Str("{0} hours ago"), hours);
            }

            // Reached only when hours rounded to exactly 1, which covers 0.5 up to but not
            // including 1.5 hours.
            if (hours >= 1)
                return Localizer.Str("1 hour ago");

            int minutes = (int)Math.Round(since.TotalMinutes);
            if (minutes >= 2)
            {
                return string.Format(Localizer.Str("{0} minutes ago"), minutes);
            }

            if (minutes >= 1)
                return Localizer.Str("1 minute ago");

            int seconds = (int)Math.Round(since.TotalSeconds);
            if (seconds >= 2)
            {
                return string.Format(Localizer.Str("{0} seconds ago"), seconds);
            }

            // Anything rounding below 2 seconds ends here, including zero and negative spans,
            // since every earlier count is then below 1.
            return Localizer.Str("1 second ago");
        }
    }

    [Serializable]
    public class ProjectDataNotSupportedExeption : Exception
    {
        public ProjectDataNotSupportedExeption(string message) : base(message)
        {
        }
    }
}
