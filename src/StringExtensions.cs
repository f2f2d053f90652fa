namespace Calranex.Utility
{
    public static class StringExtensions
    {
        /// <summary>
        /// The number the text holds, or 0 when it holds none (an empty string included).
        /// </summary>
        public static int ToInt(this string pText)
        {
            int oValue;
            return int.TryParse(pText, out oValue) ? oValue : 0;
        }

        /// <summary>
        /// True for "1", "t" and "true" in any case (database flags come back as 1/0 or t/f), false otherwise.
        /// </summary>
        public static bool ToBool(this string pText)
        {
            var oText = (pText ?? "").Trim().ToLowerInvariant();
            return oText == "1" || oText == "t" || oText == "true";
        }
    }
}
