/*
 * Reads a system log entry in two steps. GetLogEntryApp fetches the LogEntry header.
 * GetLogEntryMessageApp then uses that header's EntrySize to pull the message text through
 * repeated ReadMessage commands, appending each chunk's text in order and returning the whole as
 * one LogEntryMessage.
 */
using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Client.UsbApp
{
    class GetLogEntryApp : SysLogApp<LogEntry>
    {
        public GetLogEntryApp(IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries) : base(device, asyncLock, timeout, retries) {

            AddCommand(() => {
                var appCommand = new AppCommand(ModuleId) { AppId = (short)AppMode.GetEntry, State = ProtoState.Idle, Payload = null };
                return Execute(appCommand);
            });

        }
    }
    class GetLogEntryMessageApp : SysLogApp<LogEntryMessage>
    {
        public GetLogEntryMessageApp(IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries, LogEntry logEntry) : base(device, asyncLock,  timeout, retries) {

            AddCommand(() => {

                var str=new  System.Text.StringBuilder();
                var len = logEntry.EntrySize;
                var dataParser = ParserFactory.Instance.Create<LogEntryMessage>();

                while (len>0) {

                    // Each request asks for min(200, remaining). For example, an EntrySize of 450
                    // gives requests of 200, 200 and 50, and the loop ends when len reaches 0. An
                    // EntrySize of 0 or less sends nothing and returns an empty message with
                    // Success.
                    var cmd = new LogEntry { EntrySize = Math.Min(200, len) };

                    var appCommand = new AppCommand(ModuleId) {AppId = (short)AppMode.ReadMessage, State = ProtoState.Idle, Payload = cmd.Serialize() };

                    // A write exception becomes USB_COMMS_FAILURE, and any text gathered by
                    // earlier chunks is dropped.
                    try {
                        Device.Write(appCommand.Serialize());
                    } catch (Exception) {
                        return new AppResult<LogEntryMessage> { Result = ReturnCode.USB_COMMS_FAILURE };
                    }

                    var response = Device.ReadServerResponse();

                    // Any non-Ack reply stops the loop and returns that response with its decoded
                    // error.
                    if (response.PlatinumAck != Protocol.PlatinumAcks.Ack) {
                        return new AppResult<LogEntryMessage> { Response = response, Result = DecodeError(response) };
                    }

                    var result = dataParser.Parse(response.Payload);

                    // A chunk that parses to null or to empty text adds nothing but still counts
                    // toward len.
                    if(result!=null && !string.IsNullOrEmpty(result.Message))
                        str.Append(result.Message);

                    len -= cmd.EntrySize;

                }

                return new AppResult<LogEntryMessage> { Result = ReturnCode.Success, Value = new LogEntryMessage { Message = str.ToString() } };
            });

        }
    }
}
