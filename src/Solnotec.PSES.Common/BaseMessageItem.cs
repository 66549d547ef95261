namespace Solnotec.PSES.Common
{
    #region Usings

    using System.Globalization;
    using System.Text;

    #endregion


    /// <summary>
    /// Exposes ability to serialize a string from implemented classes.
    /// </summary>
    /// <remarks>Primary purpose to serialize a UI grid / PSES CAGT controller</remarks>
    public abstract class BaseMessageItem
    {
        #region Implementation

        /// <summary>
        /// Builds the message item.
        /// </summary>
        /// <returns>serialized classname</returns>
        protected abstract string BuildMessageItem();

        /// <summary>
        /// Gets or sets the separator.
        /// </summary>
        /// <value>The separator.</value>
        protected string Separator { get; set; }

        /// <summary>
        /// Builds the message item.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <returns>serialized classname</returns>
        protected string BuildMessageItem(params object[] values)
        {
            // For example, Separator "|" and values (1, "a", null) give "1|a|". A null value
            // formats as empty text.
            StringBuilder builder = new StringBuilder();

            if (values != null)
            {
                // The first value gets no separator in front, so separators appear only between
                // values.
                string separator = string.Empty;

                foreach (object value in values)
                {
                    // Invariant culture keeps numbers and dates the same on every machine. A null
                    // Separator joins the values with nothing between them.
                    builder.AppendFormat(
                        CultureInfo.InvariantCulture, 
                        "{0}{1}", 
                        separator, 
                        value);
                    separator = this.Separator;
                }
            }

            // Null values give an empty string.
            return builder.ToString();
        }

        #endregion

        #region Interface

        /// <summary>
        /// Gets the message item.
        /// </summary>
        /// <value>The message item.</value>
        public string MessageItem
        {
            get
            {
                // Rebuilt on every get, so it always reflects the current field values.
                return this.BuildMessageItem();
            }
        }


        #endregion
    }
}
