namespace Solnotec.PSES.Common
{
    #region Usings

    #endregion


    /// <summary>
    /// List of BaseSegmentMessageItems
    /// </summary>
    /// <remarks>Primary purpose to serialize a UI grid / PSES CAGT controller's skin IE IBaseSkinData might contain 
    /// two segment items of text and background color.
    /// </remarks>
    public abstract class BaseSegmentListMessageItem : BaseMessageItem
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseSegmentListMessageItem"/> class.
        /// </summary>
        protected BaseSegmentListMessageItem()
        {
            // The list level uses the segment list separator. Each BaseSegmentMessageItem sets the
            // segment separator, so list entries and segment fields are delimited separately.
            Separator = Constants.SegmentListSeparator.ToString();
        }

        #endregion
    }
}
