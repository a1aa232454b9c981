using Xamarin.Essentials;

namespace QuabeDex.Commons
{
    public interface ISettings
    {
        /// <summary>
        /// Whether a user is signed in; set on login and cleared on logout.
        /// </summary>
        bool IsLogin { get; set; }
    }

    /// <summary>
    /// The app's settings, kept in the device preferences so they outlive a restart.
    /// </summary>
    public class Settings : ISettings
    {
        private const string IS_LOGIN_KEY = "isLogin";

        public bool IsLogin
        {
            get => Preferences.Get(IS_LOGIN_KEY, false);
            set => Preferences.Set(IS_LOGIN_KEY, value);
        }
    }
}
