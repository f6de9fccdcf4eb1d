namespace Biometric.Application.Extensions
{
    public static class StringExtensions
    {
        /// <summary>"CheckIn" gives "checkIn"; an empty string stays empty.</summary>
        public static string FirstCharToLowerCase(this string value) =>
            string.IsNullOrEmpty(value) ? value : char.ToLowerInvariant(value[0]) + value[1..];
    }
}
