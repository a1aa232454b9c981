using System.Text.RegularExpressions;

namespace Lorvobex.Validations
{
    /// <summary>
    /// Checks of form input; null or blank text is never valid.
    /// </summary>
    public static class ValidationHelper
    {
        static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s\.]+$", RegexOptions.Compiled);

        /// <summary>
        /// A leading plus is allowed; spaces and dashes between the digits are ignored.
        /// </summary>
        static readonly Regex PhoneNumberRegex = new Regex(@"^\+?[0-9]{8,15}$", RegexOptions.Compiled);

        /// <summary>
        /// One @, no spaces, and a dot in the domain, as in name@example.com.
        /// </summary>
        public static bool IsEmailValid(this string email) =>
            !string.IsNullOrWhiteSpace(email) && EmailRegex.IsMatch(email.Trim());

        /// <summary>
        /// 8 to 15 digits, as 081234567890 or +6281234567890.
        /// </summary>
        public static bool IsPhoneNumberValid(this string phoneNumber) =>
            !string.IsNullOrWhiteSpace(phoneNumber) && PhoneNumberRegex.IsMatch(phoneNumber.Trim().Replace(" ", string.Empty).Replace("-", string.Empty));
    }
}
