namespace Solnotec.PSES.Common.Entities
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using Solnotec.Core.Communication.Interfaces;
    using Solnotec.PSES.Common.Interfaces;
    using Solnotec.PSES.Common.Interfaces.DataModel.Entities;

    #endregion


    /// <summary>
    /// Device (Controller and CAGT Client) entity
    /// </summary>
    public class DeviceEntity : IProcessData
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceEntity"/> class.
        /// </summary>
        public DeviceEntity()
        {
            // Data starts empty rather than null, so AddData and RetrieveData work on a fresh
            // entity.
            Data = new Dictionary<string, object>();
        }

        #endregion

        #region Public

        /// <summary>
        /// Gets or sets the subscription information.
        /// </summary>
        /// <value>The subscription information.</value>
        public SubscriptionEntity SubscriptionInformation { get; set; }

        /// <summary>
        /// Gets or sets the listener.
        /// </summary>
        /// <value>The listener.</value>
        public IServerListener Listener { get; set; }

        /// <summary>
        /// Gets or sets the client.
        /// </summary>
        /// <value>The client.</value>
        public ITcpClientWrapper Client { get; set; }

        /// <summary>
        /// Gets or sets the last seen.
        /// </summary>
        /// <value>The last seen.</value>
        public DateTime LastSeen { get; set; }

        /// <summary>
        /// Gets or sets the process engine.
        /// </summary>
        /// <value>The process engine.</value>
        public IProcessEngine ProcessEngine { get; set; }

        /// <summary>
        /// Gets or sets the skin.
        /// </summary>
        /// <value>The skin.</value>
        public ISkinEntity Skin { get; set; }

        /// <summary>
        /// Gets or sets the grid id.
        /// </summary>
        /// <value>The grid id.</value>
        public int GridId { get; set; }

        /// <summary>
        /// Gets or sets the grid columns.
        /// </summary>
        /// <value>The grid columns.</value>
        public int GridColumns { get; set; }

        /// <summary>
        /// Gets or sets the grid rows.
        /// </summary>
        /// <value>The grid rows.</value>
        public int GridRows { get; set; }


        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>The data.</value>
        public Dictionary<string, object> Data { get; internal set; }

        /// <summary>
        /// Gets or sets the last screen layout message.
        /// </summary>
        /// <value>The last screen layout message.</value>
        public string LastScreenLayoutMessage { get; set; }

        /// <summary>
        /// Gets or sets the heartbeat last seen.
        /// </summary>
        /// <value>The heartbeat last seen.</value>
        public DateTime HeartbeatLastSeen { get; set; }

        /// <summary>
        /// Adds the data.
        /// </summary>
        /// <param name="data">The data.</param>
        public void AddData(Dictionary<string, object> data)
        {
            // Entries are merged one at a time: existing keys are overwritten and others are kept.
            // A null dictionary throws NullReferenceException. A blank key throws part way, with
            // earlier entries already added.
            foreach (KeyValuePair<string, object> keyValue in data)
            {
                AddData(keyValue.Key, keyValue.Value);
            }
        }

        /// <summary>
        /// Adds the data.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void AddData(string key, object value)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException("key");
            }

            // The indexer inserts or overwrites, so adding a key twice keeps the last value. Null
            // values are allowed.
            Data[key] = value;
        }

        /// <summary>
        /// Clears the data.
        /// </summary>
        public void ClearData()
        {
            // Clears in place. After DeviceManager.Add has copied Data across, the other entity
            // sharing this dictionary is cleared too.
            Data.Clear();
        }

        /// <summary>
        /// Retrieves the data.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>
        /// data for a key, or null if not found
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="key"/>is <c>null</c></exception>
        public object RetrieveData(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException("key");
            }

            object value = null;

            // A missing key yields null, so callers cannot tell a stored null from an absent key.
            if (Data.ContainsKey(key))
            {
                value = Data[key];
            }

            return value;
        }

        #endregion
    }
}
