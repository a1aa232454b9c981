using Xamarin.Essentials;

namespace Lorvobex.Language
{
	public class LanguageService : ILanguageService
	{
		private const string LANGUAGE_SETTINGS_KEY = "language";

		/// <summary>
		/// Change current language to the new language
		/// </summary>
		public void ChangeLanguage(Language language)
		{
			var languageInt = (int)language;
			Preferences.Set(LANGUAGE_SETTINGS_KEY, languageInt);
		}

		/// <summary>
		/// Get the current language of this localization service
		/// </summary>
		public Language GetCurrentLanguage()
		{
			var defaultLanguage = (int)Language.English;
			var languageInt = Preferences.Get(LANGUAGE_SETTINGS_KEY, defaultLanguage);
			return (Language)languageInt;
		}
	}
}
