using System;
using System.Reflection;
using log4net;
using log4net.Config;
using FenriZa.Device.Processor;
using Solnotec.Core.Communication.Client;
using Solnotec.PSES.Common;

namespace FenriZa.Device.Application
{
    public static class Program
    {
        private static readonly ILog s_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>Starts the device application</summary>
        /// <param name="args">Optional path of the settings file</param>
        public static void Main(string[] args)
        {
            // log4net is configured from the application config before anything is logged.
            XmlConfigurator.Configure();

            // The first argument, if given, is the settings file path. Any other arguments are
            // ignored.
            var deviceSettings = args.Length > 0 ? new DeviceSettings(args[0]) : new DeviceSettings();

            using (var communication = new Communication(new ClientCommunicator(), deviceSettings))
            using (var log4NetManager = new Log4NetManager())
            {
                // Log cleanup runs every 24 hours and keeps files for the number of days set in
                // the settings.
                log4NetManager.StartCleanup(deviceSettings.NumberDaysToKeepLogFiles, Constants.TwentyFourHoursInMilliSeconds);

                Console.CancelKeyPress += (sender, e) =>
                {
                    // Cancelling the default termination keeps the process alive after Ctrl+C, so
                    // Start can return and both using blocks dispose.
                    e.Cancel = true;
                    communication.Stop();
                };

                s_Log.InfoFormat("Starting device {0}", deviceSettings.DeviceId);
                communication.Start();
                // Logged only once Start has returned.
                s_Log.Info("Stopped");
            }
        }
    }
}
