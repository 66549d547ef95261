namespace Solnotec.PSES.Common
{

    #region Usings

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;
    using System.IO;
    using System.Linq;
    using log4net.Appender;
    using log4net.Repository;
    using Solnotec.PSES.Common.Entities;

    using log4net;
    using System.Timers;

    #endregion


    /// <summary>
    /// Log 4 net manager to manage log files
    /// </summary>
    public class Log4NetManager : IDisposable
    {
        #region Static

        /// <summary>
        ///  Logger for writing out messages when Log4NetManager fails for any reason.
        /// </summary>
        private static readonly ILog s_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Fields

        /// <summary>
        /// The cleanup timer
        /// </summary>
        private Timer m_CleanupTimer = new Timer();

        /// <summary>
        /// The rolling file appender entity
        /// </summary>
        private RollingFileAppenderEntity m_RollingFileAppenderEntity;

        /// <summary>
        /// The maximum age in days
        /// </summary>
        private int m_MaxAgeInDays;

        #endregion

        #region Public

        /// <summary>
        /// Starts the cleanup.
        /// </summary>
        /// <param name="maxAgeInDays">The maximum age in days.</param>
        /// <param name="interval">The interval in milliseconds.</param>
        public void StartCleanup(int maxAgeInDays, int interval)
        {
            // Read by the timer callback. With zero or less no date is kept, so every matching
            // file becomes eligible for deletion, including today's.
            m_MaxAgeInDays = maxAgeInDays;

            m_RollingFileAppenderEntity = GetRollingFileAppenderInformation();

            if (m_RollingFileAppenderEntity != null)
            {
                // If the repository threshold is Off, the timer is never started and nothing is
                // logged about it.
                if (m_RollingFileAppenderEntity.Threshold != log4net.Core.Level.Off)
                {
                    // Interval is in milliseconds and must be greater than zero, otherwise
                    // System.Timers.Timer throws ArgumentException.
                    m_CleanupTimer.Interval = interval;
                    // Each call adds another handler, so calling StartCleanup twice runs the
                    // cleanup twice per tick.
                    m_CleanupTimer.Elapsed += OnCleanupElapsed;

                    // AutoReset defaults to true, so cleanup repeats every interval. The first run
                    // comes after one interval, on a thread-pool thread.
                    m_CleanupTimer.Start();
                }
            }
            else
            {
                s_Log.Warn("No rolling file appender configured");
            }
        }

        /// <summary>
        /// Stops the cleanup.
        /// </summary>
        public void StopCleanup()
        {
            if (m_CleanupTimer != null)
            {
                m_CleanupTimer.Stop();
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Free other state (managed objects).
                if (m_CleanupTimer != null)
                {
                    StopCleanup();

                    m_CleanupTimer.Dispose();
                    // Nulling the timer makes a repeated Dispose or a later StopCleanup a no-op.
                    m_CleanupTimer = null;
                }
            } // End if
        }

        /// <summary>
        /// Called when [cleanup elapsed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ElapsedEventArgs"/> instance containing the event data.</param>
        private void OnCleanupElapsed(object sender, ElapsedEventArgs e)
        {
            // Only StartCleanup sets the entity, and it starts the timer only after finding one.
            if (m_RollingFileAppenderEntity != null)
            {
                s_Log.Info("Cleaning log files");
                
                DeleteFiles(m_RollingFileAppenderEntity, m_MaxAgeInDays);
            }
        }

        /// <summary>
        /// Gets the configured rolling file appender information.
        /// </summary>
        /// <returns>a <see cref="RollingFileAppenderEntity" /> containing rolling file appender configuration, or <c>null</c> if none found.</returns>
        private RollingFileAppenderEntity GetRollingFileAppenderInformation()
        {
            RollingFileAppenderEntity rollingFileAppenderEntity = null;

            // Only the first repository is examined, and only its first appender whose exact type
            // is RollingFileAppender. GetType() equality skips subclasses.
            ILoggerRepository repository = LogManager.GetAllRepositories().FirstOrDefault();

            if (repository != null)
            {
                IAppender appender = repository.GetAppenders().FirstOrDefault(x => x.GetType() == typeof(RollingFileAppender));

                if (appender != null)
                {
                    RollingFileAppender rollingFileAppender = (appender as RollingFileAppender);

                    // FilePrefix strips today's formatted date from the active file name, so
                    // "app_" plus today's date gives "app_". If the name lacks today's date, it is
                    // kept whole. Threshold comes from the repository, not the appender.
                    rollingFileAppenderEntity = new RollingFileAppenderEntity()
                                                    {
                                                        Directory = Path.GetDirectoryName(rollingFileAppender.File),
                                                        FilePrefix = Path.GetFileNameWithoutExtension(rollingFileAppender.File).Replace(DateTime.Now.ToString(rollingFileAppender.DatePattern, CultureInfo.InvariantCulture), string.Empty),
                                                        DatePattern = rollingFileAppender.DatePattern,
                                                        Extension = Path.GetExtension(rollingFileAppender.File),
                                                        Threshold = repository.Threshold
                                                    }; // End object initializer
                } // End if
            } // End if

            return rollingFileAppenderEntity;

        } // End method GetRollingFileAppenderInformation

        /// <summary>
        /// Deletes the files.
        /// </summary>
        /// <param name="rollingFileAppenderEntity">The rolling file appender entity.</param>
        /// <param name="maxAgeInDays">The maximum age in days.</param>
        private void DeleteFiles(RollingFileAppenderEntity rollingFileAppenderEntity, int maxAgeInDays)
        {
            try
            {
                // A missing log directory means nothing to delete. Any failure while listing files
                // is logged below rather than thrown to the timer thread.
                if (Directory.Exists(rollingFileAppenderEntity.Directory))
                {
                    List<string> logPatternsToKeep = new List<string>();

                    // Builds one date string per kept day: today and the previous maxAgeInDays - 1
                    // days. For example, 7 keeps today plus six earlier days.
                    for (int i = 0; i < maxAgeInDays; i++)
                    {
                        logPatternsToKeep.Add(DateTime.Now.AddDays(-i).ToString(rollingFileAppenderEntity.DatePattern, CultureInfo.InvariantCulture));
                    }

                    // A file is deleted only if its full path contains none of the kept date
                    // strings, its name starts with the prefix (ignoring case), and its extension
                    // matches exactly (case-sensitive).
                    IEnumerable<string> files = Directory.GetFiles(rollingFileAppenderEntity.Directory).Where(x => 
                                
                                logPatternsToKeep.All(y => !x.Contains(y)) &&
                                Path.GetFileName(x).StartsWith(rollingFileAppenderEntity.FilePrefix, StringComparison.OrdinalIgnoreCase) &&
                                Path.GetExtension(x) == rollingFileAppenderEntity.Extension);

                                foreach (string file in files)
                        {
                            // Each file gets its own try, so one locked file does not stop the
                            // rest.
                            try
                                {
                                    // File.Delete does not throw for a missing file. The check
                                    // limits the log line to files that existed.
                                    if (File.Exists(file))
                                    {
                                        File.Delete(file);

                                        s_Log.InfoFormat("Deleted file: {0}", file);
                                    }
                                }
                                catch (Exception exception)
                                {
                                    s_Log.Fatal(string.Format(CultureInfo.InvariantCulture, "Error deleting file {0}", file), exception);
                                }
                                
                        }
                }
            }
            catch (Exception exception)
            {
                s_Log.Fatal("Deleting files", exception);
            }
        }
        #endregion
    }
}
