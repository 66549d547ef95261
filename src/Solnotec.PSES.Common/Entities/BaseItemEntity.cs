namespace Solnotec.PSES.Common.Entities
{
    #region Usings

    #endregion


    /// <summary>
    /// Derives from BaseSegmentMessageItem, so it inherits the segment separator, not the item
    /// separator.
    /// </summary>
    public abstract class BaseItemEntity : BaseSegmentMessageItem
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseItemEntity"/> class.
        /// </summary>
        protected BaseItemEntity()
        {
        }

        #endregion
    }
}
