namespace Solnotec.PSES.Common
{
    #region Usings


    #endregion


    /// <summary>
    /// Constants for PSES
    /// </summary>
    public static class Constants
    {
        #region Public

        /// <summary>
        /// Used for Cached Connection Messages ( serial delimited )
        /// </summary>
        public const char DataSeparator = (char)124;

        /// <summary>
        /// Used for delimiting contents from serial output string
        /// </summary>
        public const char ContentsSeparator = (char)94;

        /// <summary>
        /// The item separator
        /// </summary>
        public const char ItemSeparator = (char) 96;

        /// <summary>
        /// Segment separator
        /// </summary>
        public const char SegmentSeparator = (char)126;

        /// <summary>
        /// Segment list separator
        /// </summary>
        public const char SegmentListSeparator = (char)35;

        /// <summary>
        /// AtSign, Period and Hash are strings, while the separators and Comma are chars. Changing
        /// a type changes which Split or IndexOf overload callers bind to.
        /// </summary>
        public const string AtSign = "@";

        public const string Period = ".";

        public const char Comma = ',';

        public const string Hash = "#";

        /// <summary>
        /// Twenty four hours in milli seconds
        /// </summary>
        public const int TwentyFourHoursInMilliSeconds = 86400000;

        public const string Kill = "K_i_l_l";

        #endregion
    }
}
