/*
 * Builds a flat text message for derived helpers: a message type followed by each value, with
 * every value preceded by Constants.DataSeparator.
 */
namespace Solnotec.PSES.Common
{
    #region Usings

    #endregion


    public abstract class MessageHelperBase
    {
        #region Easy human readable build message

        /// <summary>
        /// Builds the message.
        /// </summary>
        /// <param name="messageType">Type of the message.</param>
        /// <param name="messageValues">The message values.</param>
        /// <returns>a generic delimited string</returns>
        protected string BuildMessage(string messageType, params object[] messageValues)
        {
            if (messageValues == null)
            {
                throw new System.ArgumentNullException("messageValues");
            }

            // The type goes first with no separator, so type "T" with values 5 and "a" gives T,
            // separator, 5, separator, a; an empty values array returns just the type.
            System.Text.StringBuilder builder = new System.Text.StringBuilder(messageType);

            foreach (object value in messageValues)
            {
                // The invariant culture keeps numbers and dates the same on every machine's
                // locale.
                builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}", Constants.DataSeparator, value);
            }

            return builder.ToString();
        }

        #endregion
    }
}
