namespace Solnotec.PSES.Common
{
    #region Usings

    #endregion


    /// <summary>
    /// Implements data that is passed back and forth ( IE Subscription information)
    /// </summary>
    public abstract class BaseItemMessageItem : BaseMessageItem
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseItemMessageItem"/> class.
        /// </summary>
        protected BaseItemMessageItem()
        {
            // Item messages join their values with the item separator. Segments and segment lists
            // each set their own separator.
            Separator = Constants.ItemSeparator.ToString();
        }

        #endregion
    }
}
