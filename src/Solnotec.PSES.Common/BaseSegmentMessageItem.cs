namespace Solnotec.PSES.Common
{
    #region Usings

    #endregion


    /// <summary>
    /// Implements data that is passed to the monitor controller to describe the device. 
    /// </summary>
    public abstract class BaseSegmentMessageItem : BaseMessageItem
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseSegmentMessageItem"/> class.
        /// </summary>
        protected BaseSegmentMessageItem()
        {
            // Segment items use the segment separator. Derived entities such as BaseItemEntity
            // inherit it unless they set Separator themselves.
            Separator = Constants.SegmentSeparator.ToString();
        }

        #endregion
    }
}
