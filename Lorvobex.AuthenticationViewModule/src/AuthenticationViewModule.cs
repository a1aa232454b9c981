namespace Lorvobex.AuthenticationViewModule
{
    /// <summary>
    /// Start-up of the sign-in module, run before the app registers its own views.
    /// </summary>
    public static class AuthenticationViewModule
    {
        /// <summary>
        /// Registers the module's views and view models. This app shows its own sign-in, register
        /// and forgot-password pages (registered by the app right after this call) and uses no
        /// other page of the module, so the module has nothing of its own to register.
        /// </summary>
        public static void Initialize()
        {
        }
    }
}
