/*
 * Keeps a device connected to a server and routes what arrives. The constructor loads settings,
 * builds one worker per kind of device end point, and wires the communicator and message-parser
 * events. Start runs the workers and the communicator, launches a heartbeat watchdog on the thread
 * pool and then blocks until Stop or Dispose releases it. Parser events either answer the server
 * or queue end point messages on the matching worker, and each event refreshes the shared
 * last-activity time that the watchdog reads. Lost connections and server disconnect requests both
 * restart the communicator after a pause.
 */
using log4net;
using System;
using System.Globalization;
using System.Threading;
using System.Reflection;
using Microsoft.Win32;
using FenriZa.Client.Messages;
using FenriZa.Client.Messages.EventArguments;
using Solnotec.Core.Communication.Client;
using Solnotec.Core.Communication.EventArguments;
using Solnotec.Core.Communication.Interfaces;
using FenriZa.Device.Comms;
using FenriZa.Device.Filing;
using FenriZa.Device.Printing;

namespace FenriZa.Device.Processor
{
    public class Communication : IDisposable
    {
        private static readonly ILog s_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IClientCommunicator m_ClientCommunicator;
        private DeviceSettings m_DeviceSettings;
        private ProcessMessages m_ProcessMessages = new ProcessMessages();
        /// <summary>
        /// Holds the thread that called Start. Stop and Dispose set it so that Start can return.
        /// </summary>
        private AutoResetEvent m_WaitEvent = new AutoResetEvent(false);
        private PrinterThread m_PrinterThread;
        private FileThread m_FileThread;
        private ClientConnection m_ClientConnection = new ClientConnection();
        /// <summary>
        /// Counts reconnect attempts since data was last received. Reconnect uses it to throttle
        /// its warnings.
        /// </summary>
        private int m_ReconnectCount = 0;
        /// <summary>
        /// Time of the last traffic or worker callback. The watchdog compares it with m_CheckTime.
        /// </summary>
        private DateTime m_LastConnected;
        /// <summary>
        /// Keeps the CheckConnection loop alive, and is cleared at the end of Stop.
        /// </summary>
        private bool m_Running;
        /// <summary>
        /// Milliseconds the watchdog sleeps between checks (60000 by default).
        /// </summary>
        private readonly int m_Interval;
        /// <summary>
        /// Milliseconds of silence after which the watchdog sends a heartbeat (65000 by default).
        /// </summary>
        private readonly double m_CheckTime;
        private HttpThread m_HttpThread;
        private TcpThread m_TcpThread;
        private WebSocketThread m_WebSocketThread;
        private HttpClientQueueThreadManager m_HttpClientQueueThreadManager;
        private TcpServerQueueThreadManager m_TcpServerQueueThreadManager;

        /// <summary>
        /// Uses a new client communicator, settings from the default file, a 60 s check interval
        /// and a 65 s silence limit.
        /// </summary>
        public Communication() : this(new ClientCommunicator(), new DeviceSettings(), 60000, 65000)
        {
        }

        public Communication(IClientCommunicator clientCommunicator, DeviceSettings deviceSettings) : this(clientCommunicator, deviceSettings, 60000, 65000)
        {
        }

        /// <summary>
        /// Throws ArgumentNullException when either the communicator or the settings is null.
        /// </summary>
        public Communication(IClientCommunicator clientCommunicator, DeviceSettings deviceSettings, int interval, double checkTime)
        {
            if (clientCommunicator == null)
            {
                throw new ArgumentNullException("clientCommunicator");
            }

            m_DeviceSettings = deviceSettings ??
                               throw new ArgumentNullException("deviceSettings");
            // Settings must be loaded before the workers are built, because each worker is handed
            // the DeviceId value at construction.
            m_DeviceSettings.Load();

            // Every worker gets the same communicator and a callback that refreshes
            // m_LastConnected, so worker activity also counts as connection activity for the
            // watchdog.
            m_TcpThread = new TcpThread(clientCommunicator, () => { UpdateLastConnected(); }, m_DeviceSettings.DeviceId);
            m_HttpThread = new HttpThread(clientCommunicator, () => { UpdateLastConnected(); }, m_DeviceSettings.DeviceId);
            m_WebSocketThread = new WebSocketThread(clientCommunicator, () => { UpdateLastConnected(); }, m_DeviceSettings.DeviceId);
            m_FileThread = new FileThread(clientCommunicator, () => { UpdateLastConnected(); }, m_DeviceSettings.DeviceId);
            m_PrinterThread = new PrinterThread(clientCommunicator, () => { UpdateLastConnected(); }, m_DeviceSettings.DeviceId);
            m_HttpClientQueueThreadManager = new HttpClientQueueThreadManager(clientCommunicator, () => { UpdateLastConnected(); }, m_DeviceSettings.DeviceId);
            m_TcpServerQueueThreadManager = new TcpServerQueueThreadManager(clientCommunicator, () => { UpdateLastConnected(); }, m_DeviceSettings.DeviceId);
            
            m_ClientCommunicator = clientCommunicator;
            // The communicator shares this ClientConnection instance, and the watchdog reads its
            // HasError and IsConnecting flags.
            m_ClientCommunicator.ClientConnection = m_ClientConnection;
            m_ClientCommunicator.DataReceived += ClientCommunicatorDataReceived;
            m_ClientCommunicator.LostConnection += ClientCommunicatorLostConnection;
            m_ClientCommunicator.ClientSettings = m_DeviceSettings;

            m_ProcessMessages.RequestSubscriptionInformation += OnProcessMessagesRequestSubscriptionInformation;
            m_ProcessMessages.InvalidSubscriptionInformation += OnProcessMessagesInvalidSubscriptionInformation;
            m_ProcessMessages.DeviceInformation += OnProcessMessagesDeviceInformation;
            m_ProcessMessages.Heartbeat += OnProcessMessagesHeartbeat;
            m_ProcessMessages.DeviceEndPointMessage += OnProcessMessagesDeviceEndPointMessage;
            m_ProcessMessages.ErrorMessage += OnProcessMessagesErrorMessage;
            m_ProcessMessages.Disconnect += OnProcessMessagesDisconnect;
            m_ProcessMessages.ScreenLayout += OnProcessMessagesScreenLayout;
            
            // SystemEvents is static, so this subscription keeps the instance referenced until
            // Dispose removes it.
            SystemEvents.PowerModeChanged += OnSystemEventsPowerModeChanged;

            m_Interval = interval;
            m_CheckTime = checkTime;
        }

        /// <summary>
        /// Blocks the caller: after starting everything it waits on m_WaitEvent until Stop or
        /// Dispose sets it, so call it on a thread that can wait. The workers are started before
        /// the communicator, so they are already running when the first message can be routed to
        /// them.
        /// </summary>
        public void Start()
        {
            if (m_ClientCommunicator != null)
            {
                if (m_FileThread != null)
                {
                    m_FileThread.Start();
                }

                if (m_PrinterThread != null)
                {
                    m_PrinterThread.Start();
                }

                if (m_HttpThread != null)
                {
                    m_HttpThread.Start();
                }

                if (m_TcpThread != null)
                {
                    m_TcpThread.Start();
                }

                if (m_WebSocketThread != null)
                {
                    m_WebSocketThread.Start();
                }

                if (m_HttpClientQueueThreadManager != null)
                {
                    m_HttpClientQueueThreadManager.Start();
                }

                if (m_TcpServerQueueThreadManager != null)
                {
                    m_TcpServerQueueThreadManager.Start();
                }

                if (m_ClientConnection != null)
                {
                    // Clears the host, port and error count left from an earlier run.
                    m_ClientConnection.Reset();
                }

                if (m_DeviceSettings != null)
                {
                    // Reloads settings so a restart sees edits made to the file since
                    // construction. The DeviceId strings already handed to the workers are not
                    // refreshed.
                    m_DeviceSettings.Load();
                }

                m_ClientCommunicator.Start();

                m_Running = true;
                // Starts the silence timer from now, so the watchdog does not send a heartbeat at
                // once.
                UpdateLastConnected();
                ThreadPool.QueueUserWorkItem(CheckConnection);
                m_WaitEvent.WaitOne();
            }
        }

        /// <summary>
        /// Stops the communicator first, then every worker, then releases a blocked Start.
        /// m_Running is cleared last, and CheckConnection notices this only when its current sleep
        /// ends, up to m_Interval later.
        /// </summary>
        public void Stop()
        {
            if (m_ClientCommunicator != null)
            {
                m_ClientCommunicator.Stop();

                if (m_FileThread != null)
                {
                    m_FileThread.Stop();
                }

                if (m_PrinterThread != null)
                {
                    m_PrinterThread.Stop();
                }

                if (m_HttpThread != null)
                {
                    m_HttpThread.Stop();
                }

                if (m_TcpThread != null)
                {
                    m_TcpThread.Stop();
                }

                if (m_WebSocketThread != null)
                {
                    m_WebSocketThread.Stop();
                }

                if (m_HttpClientQueueThreadManager != null)
                {
                    m_HttpClientQueueThreadManager.Stop();
                }

				if (m_TcpServerQueueThreadManager != null)
				{
					m_TcpServerQueueThreadManager.Stop();
				}

				if (m_WaitEvent != null)
                {
                    m_WaitEvent.Set();
                }
                m_Running = false;
            }
        }

        /// <summary>
        /// Runs the watchdog loop on a pool thread and skips the check while the connection reports
        /// an error or is connecting. Example with defaults: last activity at 0 s. At the 60 s
        /// wake, 0 + 65 is not earlier than 60, so nothing is sent. At the 120 s wake, 65 &lt; 120,
        /// so a heartbeat goes out.
        /// </summary>
        private void CheckConnection(Object state)
        {
            while (m_Running)
            {
                if (m_ClientCommunicator != null &&
                    !m_ClientCommunicator.ClientConnection.HasError &&
                    !m_ClientCommunicator.ClientConnection.IsConnecting)
                {
                    if (m_LastConnected.AddMilliseconds(m_CheckTime) < DateTime.Now)
                    {
                        s_Log.Warn("Checking connection");
                        SendMessages.SendHeartbeat(m_ClientCommunicator, m_DeviceSettings.DeviceId);
                        // Restarts the timer after sending, so the next heartbeat waits another
                        // full m_CheckTime of silence.
                        UpdateLastConnected();

                    }
                }
                Thread.Sleep(m_Interval);
            }
        }

        /// <summary>
        /// Resume restarts only the communicator and Suspend stops only it. The workers keep
        /// running, and any other power mode is ignored.
        /// </summary>
        private void OnSystemEventsPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    if (m_ClientCommunicator != null)
                    {
                        s_Log.Info("PC Resuming");
                        m_ClientCommunicator.Start();
                    }
                    break;
                case PowerModes.Suspend:
                    if (m_ClientCommunicator != null)
                    {
                        s_Log.Info("PC Suspended");
                        m_ClientCommunicator.Stop();
                    }
                    break;
            }
        }

        /// <summary>
        /// ReconnectTime comes from the server message and is the pause, in milliseconds, before
        /// restarting.
        /// </summary>
        private void OnProcessMessagesDisconnect(object sender, DisconnectEventArgs e)
        {
            UpdateLastConnected();
            Disconnect(e.ReconnectTime);
        }

        private void OnProcessMessagesErrorMessage(object sender, ErrorMessageEventArgs e)
        {
            UpdateLastConnected();
            s_Log.WarnFormat("Server sent error code [{0}] with error message [{1}]", e.ErrorCode, e.ErrorMessage);
        }

        private void OnProcessMessagesDeviceEndPointMessage(object sender, DeviceEndPointMessageEventArgs e)
        {
            UpdateLastConnected();
            // The type is trimmed and upper-cased before matching, so " localPrinter " routes to
            // the printer worker. An unknown type is logged with its raw value and the message is
            // dropped.
            switch(e.DeviceEndPointMessage.DeviceEndPointType.Trim().ToUpperInvariant())
            {
                case "SOCKETNETWORKPRINTER":
                case "LOCALPRINTER":
                    m_PrinterThread.Add(e.DeviceEndPointMessage);
                    break;
                case "LOCALFILESYSTEM":
                    m_FileThread.Add(e.DeviceEndPointMessage);
                    break;
                case "HTTPRESPONSEREQUEST":
                    m_HttpThread.Add(e.DeviceEndPointMessage);
                    break;
                case "TCPRESPONSEREQUEST":
                    m_TcpThread.Add(e.DeviceEndPointMessage);
                    break;
                case "WEBSOCKETRESPONSEREQUEST":
                    m_WebSocketThread.Add(e.DeviceEndPointMessage);
                    break;
                // Send and read requests for an HTTP client queue share one manager, as the TCP
                // server queue pair does below.
                case "HTTPCLIENTQUEUESEND":
                case "HTTPCLIENTQUEUEREAD":
                    m_HttpClientQueueThreadManager.Add(e.DeviceEndPointMessage);
                    break;
                case "TCPSERVERQUEUESEND":
                case "TCPSERVERQUEUEREAD":
                    m_TcpServerQueueThreadManager.Add(e.DeviceEndPointMessage);
                    break;
                default:
                    s_Log.ErrorFormat("Unknown device end point type: [{0}]", e.DeviceEndPointMessage.DeviceEndPointType);
                    break;
            }
        }

        /// <summary>
        /// Answers a server heartbeat by sending one back.
        /// </summary>
        private void OnProcessMessagesHeartbeat(object sender, EventArgs e)
        {
            UpdateLastConnected();
            SendMessages.SendHeartbeat(m_ClientCommunicator, m_DeviceSettings.DeviceId);
        }

        /// <summary>
        /// Device information from the server triggers the start-process reply.
        /// </summary>
        private void OnProcessMessagesDeviceInformation(object sender, DeviceInformationEventArgs e)
        {
            UpdateLastConnected();
            SendMessages.SendStartProcess(m_ClientCommunicator, m_DeviceSettings.DeviceId);
        }

        /// <summary>
        /// Only logs; no reconnect or stop follows.
        /// </summary>
        private void OnProcessMessagesInvalidSubscriptionInformation(object sender, EventArgs e)
        {
            UpdateLastConnected();
            s_Log.FatalFormat("Invalid subscription for {0}, {1}", m_DeviceSettings.DeviceId, m_DeviceSettings.DeviceType);
        }

        /// <summary>
        /// Replies with the type, id, licence code and version read from the current settings.
        /// </summary>
        private void OnProcessMessagesRequestSubscriptionInformation(object sender, EventArgs e)
        {
            UpdateLastConnected();
            SendMessages.SendSubscriptionInformation(m_ClientCommunicator, m_DeviceSettings.DeviceType,
                                                   m_DeviceSettings.DeviceId, m_DeviceSettings.LicenceCode, m_DeviceSettings.Version);
        }

        /// <summary>
        /// Triggers no work; it only counts as activity for the watchdog.
        /// </summary>
        private void OnProcessMessagesScreenLayout(object sender, ScreenLayoutEventArgs e)
        {
            UpdateLastConnected();
        }

        private void ClientCommunicatorLostConnection(object sender, EventArgs e)
        {
            Reconnect();
        }

        /// <summary>
        /// Logs the first ten losses, a final notice on the eleventh, and nothing more until
        /// received data resets m_ReconnectCount. Server-requested disconnects also increment the
        /// count, so they use up the same allowance.
        /// </summary>
        private void Reconnect()
        {
            if (m_ReconnectCount < 10)
            {
                s_Log.Warn("Lost connection. Attempting reconnect");
            }
            else if (m_ReconnectCount == 10)
            {
                s_Log.Warn("Lost connection. Attempting reconnect. Stopping lost connection logging.");
            }

            ReconnectToServer();
        }

        private void Disconnect(int reconnectTime)
        {
            s_Log.InfoFormat("Server requested a disconnect. Reconnect in [{0}] milliseconds", reconnectTime);
            ReconnectToServer(reconnectTime);
        }

        /// <summary>
        /// Stops, pauses and restarts the communicator. The sleep blocks the thread that raised the
        /// event for the whole pause (500 ms by default). Exceptions are logged rather than
        /// rethrown, so a failed restart does not propagate to the event source.
        /// </summary>
        private void ReconnectToServer(int reconnectTime = 500)
        {
            try
            {
                m_ReconnectCount++;
                if (m_ClientCommunicator != null)
                {
                    m_ClientCommunicator.Stop();
                }

                Thread.Sleep(reconnectTime);

                if (m_ClientCommunicator != null)
                {
                    m_ClientCommunicator.Start();
                }
            }
            catch (Exception ex)
            {
                s_Log.Fatal("Trying to reconnect", ex);
            }
        }

        private void ClientCommunicatorDataReceived(object sender, ClientDataReceivedEventArgs e)
        {            
            try
            {
                // Any received data restores the reconnect log allowance.
                m_ReconnectCount = 0;
                s_Log.DebugFormat(CultureInfo.InvariantCulture, "Received message: [{0}]", e.Data);
                // Exceptions thrown while parsing are logged and swallowed, so one bad message
                // does not escape the data-received handler.
                m_ProcessMessages.ParseData(e.Data);                
            }
            catch(Exception ex)
            {
                s_Log.Fatal("Receiving data", ex);
            }
        }

        private void UpdateLastConnected()
        {
            // Uses local time, and is only compared with DateTime.Now in CheckConnection.
            m_LastConnected = DateTime.Now;
        }

        /// <summary>
        /// There is no finalizer, so only the isDisposing path of the private overload does any
        /// work.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // Stop runs first, so the communicator and workers are halted before their
                // handlers are unhooked and they are disposed.
                Stop();

                m_ProcessMessages.RequestSubscriptionInformation -= OnProcessMessagesRequestSubscriptionInformation;
                m_ProcessMessages.InvalidSubscriptionInformation -= OnProcessMessagesInvalidSubscriptionInformation;
                m_ProcessMessages.DeviceInformation -= OnProcessMessagesDeviceInformation;
                m_ProcessMessages.Heartbeat -= OnProcessMessagesHeartbeat;
                m_ProcessMessages.DeviceEndPointMessage -= OnProcessMessagesDeviceEndPointMessage;
                m_ProcessMessages.ErrorMessage -= OnProcessMessagesErrorMessage;
                m_ProcessMessages.Disconnect -= OnProcessMessagesDisconnect;
                m_ProcessMessages.ScreenLayout -= OnProcessMessagesScreenLayout;

                m_ProcessMessages = null;

                m_ClientCommunicator.DataReceived -= ClientCommunicatorDataReceived;
                m_ClientCommunicator.LostConnection -= ClientCommunicatorLostConnection;

                m_ClientCommunicator.Dispose();
                m_ClientCommunicator = null;

                m_ClientConnection = null;

                if (m_DeviceSettings != null)
                {
                    m_DeviceSettings.Dispose();
                    m_DeviceSettings = null;
                }

                if (m_FileThread != null)
                {
                    m_FileThread.Dispose();
                    m_FileThread = null;
                }

                if (m_PrinterThread != null)
                {
                    m_PrinterThread.Dispose();
                    m_PrinterThread = null;
                }

                if (m_HttpThread != null)
                {
                    m_HttpThread.Dispose();
                    m_HttpThread = null;
                }

                if (m_TcpThread != null)
                {
                    m_TcpThread.Dispose();
                    m_TcpThread = null;
                }

                if (m_WebSocketThread != null)
                {
                    m_WebSocketThread.Dispose();
                    m_WebSocketThread = null;
                }

                if (m_HttpClientQueueThreadManager != null)
                {
                    m_HttpClientQueueThreadManager.Dispose();
                    m_HttpClientQueueThreadManager = null;
                }

                if (m_TcpServerQueueThreadManager != null)
                {
                    m_TcpServerQueueThreadManager.Dispose();
                    m_TcpServerQueueThreadManager = null;
                }

                // The event is set again, as in Stop, before it is disposed.
                if (m_WaitEvent != null)
                {
                    m_WaitEvent.Set();
                    m_WaitEvent.Dispose();
                    m_WaitEvent = null;
                }

                // Removing the static power-mode handler lets the instance be collected.
                SystemEvents.PowerModeChanged -= OnSystemEventsPowerModeChanged;

            }
        }
    }
}
