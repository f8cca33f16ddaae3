/*
 * Keeps a chosen language code in the default shared preferences and returns a context whose
 * resources use it. OnAttach reads the stored code, falling back to the current default language
 * or a given one, and hands it to SetLocale. SetLocale saves the code again, sets the process-wide
 * default locale and builds the localized context: a new configuration context on API 24 and up,
 * the existing resources updated in place below that.
 */
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Preferences;
using Java.Util;

namespace Wordpress.Helpers
{
    public static class LocaleHelper
    {
        /// <summary>
        /// Preference key under which the language code is stored; reads and writes must use the
        /// same key.
        /// </summary>
        private static readonly string SELECTED_LANGUAGE = "Locale.Helper.Selected.Language";

        public static Context OnAttach(Context context)
        {
            // Nothing stored yet means the current default locale's language is used and then
            // persisted.
            var lang = GetPersistedData(context, Locale.Default.Language);
            return SetLocale(context, lang);
        }

        public static Context OnAttach(Context context, string defaultLanguage)
        {
            var lang = GetPersistedData(context, defaultLanguage);
            return SetLocale(context, lang);
        }

        public static string GetLanguage(Context context)
        {
            return GetPersistedData(context, Locale.Default.Language);
        }

        public static Context SetLocale(Context context, string language)
        {
            // Saving before applying means the next OnAttach restores this language without being
            // told.
            Persist(context, language);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                return UpdateResources(context, language);
            }

            return UpdateResourcesLegacy(context, language);
        }

        private static string GetPersistedData(Context context, string defaultLanguage)
        {
            return PreferenceManager.GetDefaultSharedPreferences(context)?.GetString(SELECTED_LANGUAGE, defaultLanguage);
        }

        private static void Persist(Context context, string language)
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(context);
            var editor = preferences?.Edit();
            editor?.PutString(SELECTED_LANGUAGE, language);
            editor?.Apply();
        }

        private static Context UpdateResources(Context context, string language)
        {
            var locale = new Locale(language);
            // Locale.Default is process-wide, so this affects every later locale-sensitive call,
            // not only this context.
            Locale.Default = locale;

            var resources = context.Resources;
            var configuration = resources?.Configuration;
            configuration?.SetLocale(locale);
            configuration?.SetLayoutDirection(locale);
            // The localized resources live in the returned context, so callers must use it instead
            // of the one passed in.
            return context.CreateConfigurationContext(configuration);
        }

        private static Context UpdateResourcesLegacy(Context context, string language)
        {
            var locale = new Locale(language);
            Locale.Default = locale;

            var resources = context.Resources;
            var configuration = resources?.Configuration;
            if (configuration != null)
            {
                configuration.Locale = locale;
                // Layout direction is only set from API 17 on; older devices get the locale alone.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBeanMr1)
                {
                    configuration.SetLayoutDirection(locale);
                }

                resources.UpdateConfiguration(configuration, resources.DisplayMetrics);
            }

            // The same context comes back because its resources were changed in place.
            return context;
        }
    }
}
