namespace Lorvobex.Language
{
	public interface ILanguageService
	{
		/// <summary>
		/// Get the current language of the system
		/// </summary>
		Language GetCurrentLanguage();

		/// <summary>
		/// Save the language on the local settings on this device.
		/// </summary>
		/// <param name="language">New language</param>
		void ChangeLanguage(Language language);
	}
}
