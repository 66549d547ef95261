namespace Solnotec.PSES.Common.Entities
{
    #region Usings

    using System;

    #endregion


    /// <summary>
    /// Subscription entity to store device subscription information
    /// </summary>
    public class SubscriptionEntity
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SubscriptionEntity"/> class.
        /// </summary>
        public SubscriptionEntity()
        {
        }

        #endregion

        #region Public

        /// <summary>
        /// Gets or sets the type of the device.
        /// </summary>
        /// <value>The type of the device.</value>
        public string DeviceType { get; set; }

        /// <summary>
        /// Gets or sets the type of the device.
        /// </summary>
        /// <value>The type of the device.</value>
        public int DeviceTypeId { get; set; }

        /// <summary>
        /// Gets or sets the device id.
        /// </summary>
        /// <value>The device id.</value>
        public string DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the licence code.
        /// </summary>
        /// <value>The licence code.</value>
        public string LicenceCode { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        public string Version { get; set; }

        #endregion
    }
}
