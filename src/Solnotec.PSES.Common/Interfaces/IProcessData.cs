namespace Solnotec.PSES.Common.Interfaces
{
    #region Usings

    using System.Collections.Generic;

    #endregion


    /// <summary>
    /// Process data interface
    /// </summary>
    public interface IProcessData
    {
        /// <summary>
        /// Adds the data.
        /// </summary>
        /// <param name="data">The data.</param>
        void AddData(Dictionary<string, object> data);

        /// <summary>
        /// Adds the data.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        void AddData(string key, object value);

        /// <summary>
        /// Clears the data.
        /// </summary>
        void ClearData();

        /// <summary>
        /// Retrieves the data.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>
        /// data for a key, or null if not found
        /// </returns>
        object RetrieveData(string key);
    }
}
