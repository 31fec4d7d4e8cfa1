/*
 * Extension helpers for projects and languages. The two guards show a warning alert and return
 * true when a project is of a type that a feature does not allow. The language getters return the
 * stored font name and size, and fixed values for the HTML language tag and font features.
 */
using System;
using NetLoc;
using Paratext.Data;
using Paratext.Data.Languages;
using PtxUtils;

namespace Paratext
{
    public static class ParatextDataExtensions
    {
        /// <summary>
        /// Returns true after the alert so the caller can stop; false means the project type allows
        /// the feature.
        /// </summary>
        public static bool WarnIfTransliteration(this ScrText scrText)
        {
            if (scrText.Settings.TranslationInfo.Type == ProjectType.TransliterationWithEncoder)
            {
                Alert.Show(Localizer.Str("This is not available in transliteration projects."), Localizer.Str("Paratext"),
                    AlertButtons.OK, AlertLevel.Warning);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same as WarnIfTransliteration, but for resource projects.
        /// </summary>
        public static bool WarnIfResource(this ScrText scrText)
        {
            if (scrText.Settings.TranslationInfo.Type == ProjectType.Resource)
            {
                Alert.Show(Localizer.Str("This is not available in resource projects."), Localizer.Str("Paratext"),
                    AlertButtons.OK, AlertLevel.Warning);
                return true;
            }

            return false;
        }


        /// <summary>Gets the relevant language tag for HTML.</summary>
        public static string GetHtmlLang(this ScrLanguage lang)
        {
            return "";
        }

        /// <summary>
        /// Passes through FontSizeInternal without adjustment.
        /// </summary>
        public static int GetFontSize(this ScrLanguage lang)
        {
            return lang.FontSizeInternal;
        }

        public static string GetFontName(this ScrLanguage lang)
        {
            return lang.FontNameInternal;
        }

        public static string GetFontFeatures(this ScrLanguage lang)
        {
            return "";
        }

        public static bool GetIsDefaultFontOverridden(this ScrText scrText)
        {
            return false;
        }
    }
}
