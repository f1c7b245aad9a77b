/*
 * Pads a string with spaces on both sides so that it sits centred in a fixed width, for the
 * console banner lines.
 */
namespace JALNOTIA.Tools.LargeFileSplitter
{
    internal static class Extensions
    {
        /// <summary>
        /// The left padding is half the spare width, rounded down, and the rest goes on the right.
        /// For "End" in a width of 70, PadLeft to 36 adds 33 spaces and PadRight adds 34. A string
        /// longer than totalLength comes back unchanged.
        /// </summary>
        internal static string CenterString(this string stringToCenter, int totalLength)
        {
            return stringToCenter.PadLeft(
                        ((totalLength - stringToCenter.Length) / 2) + stringToCenter.Length)
                        .PadRight(totalLength);
        }
    }
}
