namespace Solnotec.PSES.Common
{


    #region Usings

    using System;
    using System.Text;

    #endregion


    /// <summary>
    /// Base 64 Encoding interface part of PSES
    /// Primary purpose is to obfuscate input and output streams
    /// </summary>
    public static class Base64Encoding
    {
        /// <summary>
        /// Converts the text to base64.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>base 64 encoded string</returns>
        /// <exception cref="ArgumentNullException"><paramref name="text" /> is <c>null</c></exception>
        public static string ToBase64(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            // UTF-8 bytes are encoded, so any string, including non-ASCII text, round-trips
            // through FromBase64. An empty string gives an empty result.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Froms the base64.
        /// </summary>
        /// <param name="base64">The base64.</param>
        /// <returns>the input of the base64 string.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="base64" /> is <c>null</c></exception>
        public static string FromBase64(string base64)
        {
            if (base64 == null)
            {
                throw new ArgumentNullException("base64");
            }

            // Throws FormatException when the input is not valid base64. The decoded bytes are
            // always read as UTF-8, matching ToBase64.
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }
    }
}
