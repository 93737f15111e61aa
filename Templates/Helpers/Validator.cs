using System.Linq;

namespace EvveVex.SmartDeployment.Templates.Helpers
{
    /// <summary>
    /// Checks of values the user enters.
    /// </summary>
    public static class Validator
    {
        /// <summary>
        /// The shortest password accepted.
        /// </summary>
        public const int MinimumPasswordLength = 8;

        /// <summary>
        /// Checks that a password meets the Windows complexity rules: at least <see cref="MinimumPasswordLength"/>
        /// characters, from at least three of upper case letters, lower case letters, digits and other characters.
        /// </summary>
        /// <param name="password">The password</param>
        /// <param name="message">Why the password is refused; empty when it is accepted</param>
        /// <returns>True if the password is accepted</returns>
        public static bool CheckPassword(string password, out string message)
        {
            message = string.Empty;
            if (string.IsNullOrEmpty(password) || password.Length < MinimumPasswordLength)
            {
                message = $"The password must be at least {MinimumPasswordLength} characters long.";
                return false;
            }

            var categories = new[]
            {
                password.Any(char.IsUpper),
                password.Any(char.IsLower),
                password.Any(char.IsDigit),
                password.Any(c => !char.IsLetterOrDigit(c))
            }.Count(found => found);

            if (categories < 3)
            {
                message = "The password must contain characters from three of these categories: upper case letters, lower case letters, digits and other characters.";
                return false;
            }

            return true;
        }
    }
}
