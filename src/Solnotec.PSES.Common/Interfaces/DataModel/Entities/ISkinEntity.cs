namespace Solnotec.PSES.Common.Interfaces.DataModel.Entities
{
    #region Usings

    #endregion


    /// <summary>
    /// Skin entity
    /// </summary>
    public interface ISkinEntity
    {
        #region Interface

        /// <summary>
        /// Gets or sets the skin id.
        /// </summary>
        /// <value>The skin id.</value>
        int SkinId { get; set; }

        /// <summary>
        /// Gets or sets the background format.
        /// </summary>
        /// <value>The background format.</value>
        string BackgroundFormat { get; set; }


        #endregion
    }
}
