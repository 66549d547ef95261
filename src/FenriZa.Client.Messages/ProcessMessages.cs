using FenriZa.Client.Messages.Entities;
using FenriZa.Client.Messages.EventArguments;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Solnotec.PSES.Common;
using Solnotec.PSES.Common.Exceptions;
using Solnotec.PSES.Common.Json;

namespace FenriZa.Client.Messages
{
    /// <summary>
    /// Parses '|'-delimited client messages and raises one event per message type. Events are
    /// raised synchronously on the thread that calls ParseData.
    /// </summary>
    public class ProcessMessages
    {
        #region Constants

        /// <summary>
        /// Indexes into the '|' split of the whole message. Position 0 is always the message type
        /// name.
        /// </summary>
        private const int MessageTypePosition = 0;
        private const int ScreenTypePosition = 1;
        private const int ScreenContolsPosition = 2;

        /// <summary>
        /// Indexes into one '~'-separated control record of a ScreenLayout message.
        /// ScreenLayoutControlItems (15) is one more than the highest index (14).
        /// </summary>
        private const int ScreenLayoutItemTypePosition = 0;
        private const int ScreenLayoutColumnPosition = 1;
        private const int ScreenLayoutRowPosition = 2;
        private const int ScreenLayoutColumnSpanPosition = 3;
        private const int ScreenLayoutRowSpanPosition = 4;
        private const int ScreenLayoutTextPosition = 5;
        private const int ScreenLayoutControlActionPosition = 6;
        private const int ScreenLayoutReturnVariablesPosition = 7;
        private const int ScreenLayoutStyleIdPosition = 8;
        private const int ScreenLayoutNamePosition = 9;
        private const int ScreenLayoutProcessIdPosition = 10;
        private const int ScreenLayoutTabIndexPosition = 11;
        private const int ScreenLayoutTablePosition = 12;
        private const int ScreenLayoutColumnHeadersPosition = 13;
        private const int ScreenLayoutColumnWidthsPosition = 14;

        private const int DeviceInformationSkinIdPosition = 1;
        private const int DeviceInformationGridColumnsPosition = 2;
        private const int DeviceInformationGridRowsPosition = 3;

        private const int ErrorMessageErrorCodePosition = 1;
        private const int ErrorMessageErrorMessagePosition = 2;

        private const int DisconnectReconnectTimePosition = 1;

        /// <summary>
        /// Segment counts include the type name, so a message with no payload has 1 segment, e.g.
        /// "Heartbeat".
        /// </summary>
        private const int RequestSubscriptionInformationMessageSegments = 1;
        private const int InvalidSubscriptionInformationMessageSegments = 1;
        private const int HeartbeatMessageSegments = 1;
        private const int DeviceInformationMessageSegments = 4;
        private const int ScreenLayoutMessageSegments = 3;
        private const int ErrorMessageSegments = 3;
        private const int DisconnectSegments = 2;
        private const int ScreenLayoutControlItems = 15;

        #endregion Constants

        #region Events

        public event EventHandler RequestSubscriptionInformation;
        public event EventHandler InvalidSubscriptionInformation;
        public event EventHandler<ScreenLayoutEventArgs> ScreenLayout;
        public event EventHandler<DeviceInformationEventArgs> DeviceInformation;
        public event EventHandler Heartbeat;
        public event EventHandler<DeviceEndPointMessageEventArgs> DeviceEndPointMessage;
        public event EventHandler<SkinInformationEventArgs> SkinInformation;
        public event EventHandler<ErrorMessageEventArgs> ErrorMessage;
        public event EventHandler<DisconnectEventArgs> Disconnect;
        public event EventHandler<CommandResultEventArgs> CommandResult;

        #endregion Events

        #region Data Processing

        /// <summary>
        /// Null, empty or whitespace input throws ArgumentNullException. An unknown type name makes
        /// Enum.Parse throw ArgumentException. A wrong segment count throws MessageException.
        /// </summary>
        public void ParseData(string data)
        {
            if (string.IsNullOrWhiteSpace(data))
            {
                throw new ArgumentNullException("data");
            }

            string[] parsedData = data.Split('|');

            string result = parsedData[MessageTypePosition];

            // Case-insensitive, so "heartbeat" and "Heartbeat" select the same member. Enum.Parse
            // also accepts a numeric string.
            ClientMessages clientMessage = (ClientMessages)Enum.Parse(typeof(ClientMessages), result, ignoreCase: true);

            switch (clientMessage)
            {
                case ClientMessages.RequestSubscriptionInformation:

                    if (parsedData.Length == RequestSubscriptionInformationMessageSegments)
                    {
                        ProcessRequestSubscriptionInformation();
                    }
                    else
                    {
                        throw new MessageException(string.Format(CultureInfo.InvariantCulture, "Expected length of {0} message is {1}", ClientMessages.RequestSubscriptionInformation.ToString(), RequestSubscriptionInformationMessageSegments));
                    }

                    break;

                case ClientMessages.DeviceInformation:
                    // "DeviceInformation|3|10|6" gives skin 3, 10 grid columns and 6 grid rows. A
                    // non-numeric field throws FormatException.
                    if (parsedData.Length == DeviceInformationMessageSegments)
                    {
                        ProcessDeviceInformation(
                            Convert.ToInt32(parsedData[DeviceInformationSkinIdPosition], CultureInfo.InvariantCulture),
                            Convert.ToInt32(parsedData[DeviceInformationGridColumnsPosition], CultureInfo.InvariantCulture),
                            Convert.ToInt32(parsedData[DeviceInformationGridRowsPosition], CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        throw new MessageException(string.Format(CultureInfo.InvariantCulture, "Expected length of {0} message is {1}", ClientMessages.DeviceInformation.ToString(), DeviceInformationMessageSegments));
                    }
                    break;

                case ClientMessages.InvalidSubscriptionInformation:

                    if (parsedData.Length == InvalidSubscriptionInformationMessageSegments)
                    {
                        ProcessInvalidSubscriptionInformation();
                    }
                    else
                    {
                        throw new MessageException(string.Format(CultureInfo.InvariantCulture, "Expected length of {0} message is {1}", ClientMessages.InvalidSubscriptionInformation.ToString(), InvalidSubscriptionInformationMessageSegments));
                    }
                    break;

                case ClientMessages.Heartbeat:

                    if (parsedData.Length == HeartbeatMessageSegments)
                    {
                        ProcessHeartbeat();
                    }
                    else
                    {
                        throw new MessageException(string.Format(CultureInfo.InvariantCulture, "Expected length of {0} message is {1}", ClientMessages.Heartbeat.ToString(), HeartbeatMessageSegments));
                    }
                    break;

                case ClientMessages.DeviceEndPointMessage:
                    // The JSON payload may itself contain '|', so everything after the first pipe
                    // is taken from the raw string, not from parsedData. With no pipe at all,
                    // IndexOf returns -1 and Substring(0) passes on the whole string, type name
                    // included.
                    var deviceEndPointMessageIndex = data.IndexOf('|');
                    var deviceEndPointMessage = data.Substring(deviceEndPointMessageIndex + 1);
                    if (!string.IsNullOrWhiteSpace(deviceEndPointMessage))
                    {
                        ProcessDeviceEndPointMessage(deviceEndPointMessage);
                    }
                    else
                    {
                        throw new MessageException(string.Format(CultureInfo.InvariantCulture, "Was expecting a message for {0}, but got no message", ClientMessages.DeviceEndPointMessage));
                    }
                    break;

                case ClientMessages.ErrorMessage:
                    // The error code is passed on as text and is not parsed.
                    if (parsedData.Length == ErrorMessageSegments)
                    {
                        ProcessErrorMessage(parsedData[ErrorMessageErrorCodePosition], parsedData[ErrorMessageErrorMessagePosition]);
                    }
                    else
                    {
                        throw new MessageException(string.Format(CultureInfo.InvariantCulture, "Expected length of {0} message is {1}", ClientMessages.ErrorMessage, ErrorMessageSegments));
                    }
                    break;

                case ClientMessages.Disconnect:
                    if (parsedData.Length == DisconnectSegments)
                    {
                        // int.Parse throws FormatException on an empty or non-numeric reconnect
                        // time.
                        ProcessDisconnect(int.Parse(parsedData[DisconnectReconnectTimePosition], CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        throw new MessageException(string.Format(CultureInfo.InvariantCulture, "Expected length of {0} message is {1}", ClientMessages.Disconnect, DisconnectSegments));
                    }
                    break;

                case ClientMessages.ScreenLayout:
                    //This message explodes based on message type and will continue to explode even further

                    if (parsedData.Length == ScreenLayoutMessageSegments)
                    {
                        // Exactly 3 segments are required, so no control field may contain '|'.
                        // The controls segment still holds '`' and '~' separators and is split
                        // further in ProcessScreenLayout.
                        ProcessScreenLayout((ScreenType)Enum.Parse(typeof(ScreenType), parsedData[ScreenTypePosition], ignoreCase: true), parsedData[ScreenContolsPosition]);
                    }
                    else
                    {
                        throw new MessageException(string.Format(CultureInfo.InvariantCulture, "Expected length of {0} message is {1}", ClientMessages.ScreenLayout.ToString(), ScreenLayoutMessageSegments));
                    }

                    break;

                // No segment count is checked here. Every segment after the type is one style
                // group.
                case ClientMessages.SkinInformation:
                    //This message explodes based on message type and will continue to explode even further
                    ProcessSkinInformation(parsedData);
                    break;

                case ClientMessages.CommandResult:
                    // Same raw-string extraction as DeviceEndPointMessage, because the JSON
                    // payload may contain '|'.
                    var commandResultIndex = data.IndexOf('|');
                    var commandResultMessage = data.Substring(commandResultIndex + 1);
                    if (!string.IsNullOrWhiteSpace(commandResultMessage))
                    {
                        ProcessCommandResult(commandResultMessage);
                    }
                    else
                    {
                        throw new MessageException(string.Format(CultureInfo.InvariantCulture, "Was expecting a message for {0}, but got no message", ClientMessages.CommandResult));
                    }
                    break;

                default:
                    // An enum member without a case only produces debug output. No event is raised
                    // and nothing is thrown.
                    Debug.Write(string.Format(CultureInfo.InvariantCulture, "Have not implemented case statement for {0}", clientMessage));
                    break;
            }
        }

        /// <summary>
        /// Each segment is "styleId^name~value`name~value". "7^Color~Red`Size~12" gives style 7
        /// with items Color=Red and Size=12. A group without '^', or a record without '~', throws
        /// IndexOutOfRangeException. Fields after the second are ignored.
        /// </summary>
        private void ProcessSkinInformation(string[] parsedData)
        {

            SkinInformationEventArgs skinInformationEventArgs = new SkinInformationEventArgs();
            skinInformationEventArgs.Styles = new List<StyleEntity>();
            var backtick = '`';
            var tilde = '~';
            var caret = '^';
            for (int i = 1; i < parsedData.Length; i++)
            {
                var styleGroup = parsedData[i];
                var splitOut = styleGroup.Split(caret);

                var styleId = Convert.ToInt32(splitOut[0], CultureInfo.InvariantCulture);

                var records = splitOut[1].Split(backtick);

                StyleEntity styleEntity = new StyleEntity(styleId);

                foreach (var record in records)
                {
                    var fields = record.Split(tilde);
                    styleEntity.StyleItems.Add(new StyleItemEntity()
                    {
                        Name = fields[0],
                        Value = fields[1],
                    });
                }

                skinInformationEventArgs.Styles.Add(styleEntity);
            }

            // The delegate is copied to a local first, so a subscriber removed on another thread
            // between the null check and the call cannot cause a NullReferenceException.
            var handler = SkinInformation;
            if (handler != null)
            {
                handler(this, skinInformationEventArgs);
            }
        }

        private void ProcessErrorMessage(string errorCode, string errorMessage)
        {
            var handler = ErrorMessage;
            if (handler != null)
            {
                handler(this, new ErrorMessageEventArgs()
                {
                    ErrorCode = errorCode,
                    ErrorMessage = errorMessage
                });
            }
        }

        private void ProcessDisconnect(int reconnectTime)
        {
            var handler = Disconnect;
            if (handler != null)
            {
                handler(this, new DisconnectEventArgs()
                {
                    ReconnectTime = reconnectTime
                });
            }
        }

        private void ProcessDeviceEndPointMessage(string message)
        {
            // Deserialised before the subscriber check, so malformed JSON throws even when nobody
            // listens.
            var deviceEndPointMessage = JsonConvert.DeserializeObject<DeviceEndPointMessage>(message);

            var handler = DeviceEndPointMessage;
            if (handler != null)
            {
                handler(this, new DeviceEndPointMessageEventArgs() { DeviceEndPointMessage = deviceEndPointMessage });
            }
        }

        private void ProcessHeartbeat()
        {
            var handler = Heartbeat;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void ProcessDeviceInformation(int skinId, int gridColumns, int gridRows)
        {
            var handler = DeviceInformation;
            if (handler != null)
            {
                var arg = new DeviceInformationEventArgs()
                {
                    SkinId = skinId,
                    GridColums = gridColumns,
                    GridRows = gridRows
                };
                handler(this, arg);
            }
        }

        private void ProcessInvalidSubscriptionInformation()
        {
            var handler = InvalidSubscriptionInformation;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void ProcessRequestSubscriptionInformation()
        {
            var handler = RequestSubscriptionInformation;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Control records are separated by '`' and fields by '~'. Every record must have exactly
        /// 15 fields. Otherwise MessageException is thrown, the controls parsed so far are
        /// discarded and no event is raised.
        /// </summary>
        private void ProcessScreenLayout(ScreenType screenType, string screenLayoutData)
        {
            if (string.IsNullOrWhiteSpace(screenLayoutData))
            {
                throw new ArgumentNullException("screenLayoutData");
            }

            List<ScreenLayoutEntity> controls = new List<ScreenLayoutEntity>();

            var backtick = '`';
            var tilde = '~';
            var hash = '#';
            var screenItems = screenLayoutData.Split(backtick);
            foreach (var screenItem in screenItems)
            {
                var controlItems = screenItem.Split(tilde);
                if (controlItems.Length == ScreenLayoutControlItems)
                {
                    var control = new ScreenLayoutEntity();
                    control.ItemType = controlItems[ScreenLayoutItemTypePosition];

                    control.Column = Convert.ToInt32(controlItems[ScreenLayoutColumnPosition], CultureInfo.InvariantCulture);
                    control.Row = Convert.ToInt32(controlItems[ScreenLayoutRowPosition], CultureInfo.InvariantCulture);
                    control.ColumnSpan = Convert.ToInt32(controlItems[ScreenLayoutColumnSpanPosition], CultureInfo.InvariantCulture);
                    control.RowSpan = Convert.ToInt32(controlItems[ScreenLayoutRowSpanPosition], CultureInfo.InvariantCulture);
                    control.Text = controlItems[ScreenLayoutTextPosition];
                    control.ControlAction = (ControlAction)Enum.Parse(typeof(ControlAction), controlItems[ScreenLayoutControlActionPosition], ignoreCase: true);
                    control.ReturnVariables = new List<string>();
                    // Return variables are '#'-separated and empty entries are dropped. "" gives
                    // an empty list; "a##b" gives [a, b].
                    foreach (var returnVariable in controlItems[ScreenLayoutReturnVariablesPosition].Split(hash))
                    {
                        if (string.IsNullOrEmpty(returnVariable) == false)
                        {
                            control.ReturnVariables.Add(returnVariable);
                        }
                    }
                    control.StyleId = Convert.ToInt32(controlItems[ScreenLayoutStyleIdPosition], CultureInfo.InvariantCulture);
                    control.Name = controlItems[ScreenLayoutNamePosition];

                    control.ProcessId = Convert.ToInt32(controlItems[ScreenLayoutProcessIdPosition]);
                    control.TabIndex = Convert.ToInt32(controlItems[ScreenLayoutTabIndexPosition]);

                    //Table
                    if (!string.IsNullOrEmpty(controlItems[ScreenLayoutTablePosition]))
                    {
                        // Rows are '#'-separated and cells '^'-separated. The first row supplies
                        // the column names and every later row is data. "Name^Qty#Tea^2" gives
                        // columns Name and Qty and one row (Tea, 2).
                        var tableRows = controlItems[ScreenLayoutTablePosition].Split(hash);


                        control.Table = new DataTableEntity();

                        foreach (var tableRow in tableRows)
                        {
                            var tableCells = tableRow.Split('^');
                            // Split always returns at least one element, so after the first row
                            // Columns is never empty and this branch runs only once.
                            if (control.Table.Columns.Count == 0)
                            {
                                foreach (var column in tableCells)
                                {
                                    control.Table.Columns.Add(column);
                                }
                            }
                            else
                            {
                                var tableCellCounter = 0;
                                var tableValues = control.Table.NewRow();
                                foreach (var cell in tableCells)
                                {
                                    // A data row with more cells than there are columns throws
                                    // IndexOutOfRangeException. With fewer cells, the remaining
                                    // columns keep their default.
                                    tableValues[control.Table.Columns[tableCellCounter]] = cell;
                                    tableCellCounter++;
                                }
                                control.Table.Rows.Add(tableValues);
                            }
                        }
                    }

                    //Column Headers
                    if (!string.IsNullOrEmpty(controlItems[ScreenLayoutColumnHeadersPosition]))
                    {
                        var columnHeaders = controlItems[ScreenLayoutColumnHeadersPosition].Split(hash);

                        // When this field is empty, ColumnHeaders keeps the entity's default. The
                        // same holds for ColumnWidths below.
                        control.ColumnHeaders = new List<string>();
                        foreach (var column in columnHeaders)
                        {
                            control.ColumnHeaders.Add(column);
                        }
                    }

                    //Column Widths
                    if (!string.IsNullOrEmpty(controlItems[ScreenLayoutColumnWidthsPosition]))
                    {
                        // Every width must be an integer: "100#250" gives [100, 250]. An empty
                        // entry such as in "100##250" throws FormatException.
                        var columnWidths = controlItems[ScreenLayoutColumnWidthsPosition].Split(hash);

                        control.ColumnWidths = new List<int>();
                        foreach (var column in columnWidths)
                        {
                            control.ColumnWidths.Add(Convert.ToInt32(column, CultureInfo.InvariantCulture));
                        }
                    }

                    controls.Add(control);
                }
                else
                {
                    throw new MessageException(string.Format(CultureInfo.InvariantCulture, "Number of items are not {0}", ScreenLayoutControlItems));
                }
            }

            var handler = ScreenLayout;
            if (handler != null)
            {
                var arg = new ScreenLayoutEventArgs()
                {
                    Controls = controls,
                    ScreenType = screenType
                };
                handler(this, arg);
            }
        }

        private void ProcessCommandResult(string message)
        {
            // As with device end-point messages, malformed JSON throws before the subscriber
            // check.
            var commandResultMessage = JsonConvert.DeserializeObject<CommandResultMessage>(message);

            var handler = CommandResult;
            if (handler != null)
            {
                handler(this, new CommandResultEventArgs() { CommandResultMessage = commandResultMessage });
            }
        }
        #endregion Data Processing
    }
}
