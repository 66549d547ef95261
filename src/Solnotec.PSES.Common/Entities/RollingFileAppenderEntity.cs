namespace Solnotec.PSES.Common.Entities
{
    #region Usings

    using log4net.Core;

    #endregion


    /// <summary>
    /// Rolling File appender entity
    /// </summary>
    public class RollingFileAppenderEntity
    {
        #region Public

        /// <summary>
        /// Gets or sets the directory.
        /// </summary>
        /// <value>The directory.</value>
        public string Directory { get; set; }

        /// <summary>
        /// Gets or sets the file prefix.
        /// </summary>
        /// <value>The file prefix.</value>
        public string FilePrefix { get; set; }

        /// <summary>
        /// Gets or sets the date pattern.
        /// </summary>
        /// <value>The date pattern.</value>
        public string DatePattern { get; set; }

        /// <summary>
        /// Gets or sets the threshold.
        /// </summary>
        /// <value>The threshold.</value>
        public Level Threshold { get; set; }

        /// <summary>
        /// Gets or sets the extension.
        /// </summary>
        /// <value>The extension.</value>
        public string Extension { get; set; }

        #endregion
    }
}
