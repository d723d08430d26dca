namespace Evmera.Communication
{
    /// <summary>
    /// Turns measured values into the integers the server takes.
    /// </summary>
    internal static class Converter
    {
        /// <summary>
        /// Scales by MULTIPLYING_FACTOR, so 0.25 becomes 2500.
        /// </summary>
        public static int ToRequestInt(float value)
        {
            return (int)(value * Constants.CommunicationManager.MULTIPLYING_FACTOR);
        }

        public static long SecondsToMilliseconds(float seconds)
        {
            return (long)(seconds * 1000);
        }
    }
}
