namespace ArmsDealer.Utils
{
    public static class ADUtils
    {
        /// <summary>True when the text is a whole number that fits an int.</summary>
        public static bool IsInteger(string text)
        {
            return int.TryParse(text, out _);
        }
    }
}
