/*
 * Holds app-wide settings as constants: file size limits, service endpoints, retry count, sign-in
 * identifiers, per-platform font names, page size and timing values. The static fields, unlike the
 * consts, can be reassigned while the app runs.
 */
namespace QuabeDex.Common {
    using System;

    public static class Constant {
        public const string AppName = "OptiCare";
        /// <summary>
        /// Equals 2,097,152 bytes, computed at compile time and well within int range.
        /// </summary>
        public const int MaxFileSize = 2 * 1024 * 1024; // 2MB
        /// <summary>
        /// Declared long, unlike MaxFileSize; 5 * 1024 * 1024 gives 5,242,880 bytes.
        /// </summary>
        public const long SpeculativeLimit = 5 * 1024 * 1024; // 5 MB
        public const string BaseEndpointProd = "https://trans-api.opticare.example";
        public const string BaseEndpointDev = "https://development.opticare.example";
        public const string ApiEndpoint      = "https://trans-api.opticare.example/api";
        public const string StorageEndpoint  = "https://trans-api.opticare.example/storage";
        public const int MaxRetries = 3;

        public const string FacebookAppId = "YOUR_FACEBOOK_APP_ID";

        public const int     GoogleRequestCode = 99;
        public const string  GoogleAppId       = "YOUR_GOOGLE_APP_ID";

        public const string FatalErrorLogName = "opticare_fatal.log";

        /// <summary>
        /// Android entries pair a font file path with the family name after '#', while the iOS
        /// entries give the family name alone.
        /// </summary>
        public const string FontUbuntuRAndroid      = "Fonts/Ubuntu-R.ttf#Ubuntu";
        public const string FontUbuntuRiOS          = "Ubuntu";
        public const string FontAwesomeRAndroid     = "Fonts/FA5-Free-R.otf#Font Awesome 5 Free";
        public const string FontAwesomeRiOS         = "Font Awesome 5 Free";
        public const string FontAwesomeSAndroid     = "Fonts/FA5-Free-S.otf#Font Awesome 5 Free Solid";
        public const string FontAwesomeSiOS         = "Font Awesome 5 Free";

        public const int ITEMS_PER_PAGE = 10;

        /// <summary>
        /// These static fields are read at runtime, so a new value reaches callers without
        /// rebuilding them, whereas const values are copied into each caller when it is compiled.
        /// </summary>
        public static TimeSpan ApiTimeout = TimeSpan.FromMinutes(3);
        public static string FaCheckCircle = "\uF058";
        public static string FaTimesCircle = "\uF057";
        public static TimeSpan BannerDelay = TimeSpan.FromSeconds(3);
        public static TimeSpan SearchDelay = TimeSpan.FromMilliseconds(300);
        public static bool HideOnboarding = true;
    }
}
