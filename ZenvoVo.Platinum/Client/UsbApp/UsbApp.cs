/*
 * Runs a queued sequence of request/response steps against one device module. Subclasses queue
 * Executor delegates with AddCommand, and ExecuteAsync runs the whole sequence on a thread-pool
 * task while holding the AsyncLock passed in, so apps given the same lock never interleave on the
 * device. Each attempt sends an Open command and then runs the steps in order until one fails. A
 * failed attempt is repeated up to Retries more times, and Terminate is sent only after a fully
 * successful run. Execute writes one serialized command, reads the reply and maps it to a
 * ReturnCode through DecodeError.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using ZenvoVo.Core;
using ZenvoVo.Core.Logging;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.Internal;

// ReSharper disable StaticMemberInGenericType

namespace ZenvoVo.Platinum.Client.UsbApp
    {
    // These fields are allocated once for each instantiation of the generic type
    internal class UsbApp<T> where T : IParseable, new()
        {
        protected static readonly ILog Logger = LogProvider.For<UsbApp<T>>();

        /// <summary>
        /// One step of the sequence; the Result of the AppResult it returns decides whether the
        /// next step runs.
        /// </summary>
        protected delegate AppResult<T> Executor();

        /// <summary>
        /// Steps in the order they were added; every attempt runs them again from the first.
        /// </summary>
        private readonly IList<Executor> _commandSequence;
        /// <summary>
        /// Held for the whole run: setup, every attempt and teardown.
        /// </summary>
        private readonly AsyncLock _asyncLock;
        private readonly IParseable _setup;
        private readonly IParseable _teardown;
        private readonly short _moduleAddress;

        /// <summary>
        /// Bounds both the cancellation token and each ReadServerResponse. By default it is the
        /// device's ReadTimeout, read as milliseconds.
        /// </summary>
        private TimeSpan Timeout { get; }
        /// <summary>
        /// Extra attempts after the first: 0 gives one attempt, 2 gives up to three.
        /// </summary>
        private int Retries { get; }

        protected readonly IPlatinumBulkDevice Device;

        protected UsbApp(
            IPlatinumBulkDevice device,
            AsyncLock asyncLock,
            short moduleAddress,
            TimeSpan? timeout,
            int? retries)
            {
            Device = device;
            Timeout = timeout ?? TimeSpan.FromMilliseconds(device.ReadTimeout);
            Retries = retries ?? 0;

            _asyncLock = asyncLock;
            _moduleAddress = moduleAddress;
            // Built once here and reused by every run and every attempt.
            _teardown = new AppCommand(moduleAddress) { State = ProtoState.Terminate };
            _setup = new AppCommand(moduleAddress) { State = ProtoState.Open };

            _commandSequence = new List<Executor>();
            }

        public Task<AppResult<T>> ExecuteAsync()
            {
            var task = ExecuteSequenceAsync();
            task.ConfigureAwait(false);
            return task;
            }

        private Task<AppResult<T>> ExecuteSequenceAsync()
            {
            // Starts as failure (the complement of Success). If no step ever reports Success, this
            // value is what comes back; with no commands queued, that happens after all attempts.
            var result = new AppResult<T>
                {
                Result = ~ReturnCode.Success
                };

            // Create a cancellation token source that is cancelled after the timeout
            var source = new CancellationTokenSource(Timeout);
            
            try
                {
                var task = Task.Run(() =>
                    {
                    Logger.Trace("Task {TaskId} locking on 0x{Id:X4}", Task.CurrentId, _moduleAddress);

                    // Synchronous lock taken on the pool thread; it is released when the using
                    // block ends, after teardown.
                    using (_asyncLock.Lock())
                        {
                        Logger.Trace("Task {TaskId} acquired lock on 0x{Id:X4}", Task.CurrentId, _moduleAddress);

                        int attempts = 0;
                        // Any non-Success code, TransientError and Timeout included, starts
                        // another attempt while attempts ≤ Retries. With Retries 1, a failure on
                        // both attempts ends the loop with attempts = 2.
                        do
                            {
                            attempts++;

                            // A failed Open skips the steps and leaves result unchanged (still a
                            // failure), so the loop moves on to the next attempt.
                            if (Execute(_setup).Result == ReturnCode.Success)
                                {
                                int commandNumber = 0;

                                // Stops at the first step whose Result is not Success; the later
                                // steps don't run in that attempt, and the next attempt restarts
                                // from setup.
                                foreach (var command in _commandSequence)
                                    {
                                    commandNumber++;
                                    Logger.Trace("Running: {0}.{1}.{2}", commandNumber, attempts, Retries);
                                    result = command();

                                    if (result.Result == ReturnCode.Success)
                                        {
                                        Logger.Trace("Success: {0}.{1}.{2}", commandNumber, attempts, Retries);
                                        continue;
                                        }

                                    Logger.Warn("Failure: {0}.{1}.{2}", commandNumber, attempts, Retries);
                                    break;
                                    }
                                }
                            } while (result.Result != ReturnCode.Success && attempts <= Retries);

                        // Teardown's own result is ignored and never replaces the returned result.
                        if (result.Result == ReturnCode.Success)
                            Execute(_teardown);

                        Logger.Trace("Task {TaskId} released lock on 0x{Id:X4}", Task.CurrentId, _moduleAddress);

                        return result;
                        }
                    }, source.Token);
                // Disposes the token source once the task ends, whether it completed, faulted or
                // was cancelled.
                task.ContinueWith(_ => source.Dispose());

                return task;
                }
            catch (TaskCanceledException)
                {
                // A TaskCanceledException caught here becomes an already-completed task holding a
                // Timeout result.
                Logger.Info("UsbApp timed out");
                return Task.FromResult(new AppResult<T> { Result = ReturnCode.Timeout });
                }
            catch (Exception e)
                {
                // Any other exception caught here becomes an already-completed task holding a
                // generic failure.
                Logger.ErrorException("UsbApp Exception", e);
                return Task.FromResult(new AppResult<T> { Result = ~ReturnCode.Success });
                }
            }

        /// <summary>
        /// Steps added before ExecuteAsync run in the order they were added.
        /// </summary>
        protected void AddCommand(Executor executor)
            {
            _commandSequence.Add(executor);
            }

        /// <summary>
        /// Sends one command and waits up to Timeout for the reply. An exception from writing,
        /// reading, decoding or parsing is logged and turned into a failure result with no Response
        /// or Value.
        /// </summary>
        protected AppResult<T> Execute(IParseable cmd)
            {
            Logger.Trace("Executing {0}", cmd.ToString());
            var data = cmd.Serialize();
            try
                {
                Device.Write(data);
                var resp = Device.ReadServerResponse(Timeout);
                var ret = DecodeError(resp);
                var payload = resp.Payload;

                // Hackery
                if (typeof(T) == resp.GetType())
                    {
                    // Only an exact runtime-type match counts: when T is the response's own type,
                    // the response itself becomes Value and the payload is not parsed. The cast
                    // through object lets an unconstrained T receive it.
                    var value = (T)(object)resp;
                    return new AppResult<T>
                        {
                        Result = ret,
                        Response = resp,
                        Value = value
                        };
                    }
                // Otherwise the payload bytes go to the parser the factory supplies for T.
                var typedValue = ParserFactory.Instance.Create<T>().Parse(payload);

                return new AppResult<T>
                        {
                        Result = ret,
                        Response = resp,
                        Value = typedValue  
                        };

                }
            catch (Exception e)
                {
                Logger.Error(e, "Failed to execute UsbApp: {Message}", e.Message);
                return new AppResult<T>
                    {
                    Result = ~ReturnCode.Success
                    };
                }
            }

        /// <summary>
        /// Ack gives Success, Nak gives generic failure and Timeout gives Timeout. Any other ack,
        /// such as Evt, throws ArgumentOutOfRangeException.
        /// </summary>
        public static ReturnCode TranslateAckCode(PlatinumAcks ack)
            {
            switch (ack)
                {
                case PlatinumAcks.Timeout:

                    return ReturnCode.Timeout;

                case PlatinumAcks.Ack:

                    return ReturnCode.Success;

                case PlatinumAcks.Nak:

                    return ~ReturnCode.Success;

                default:
                    throw new ArgumentOutOfRangeException(nameof(ack), ack, null);
                }
            }


        protected static ReturnCode DecodeError(ServerResponse resp)
            {

            // Translated before the switch, so an ack that TranslateAckCode cannot handle throws
            // even when the message code would have decided the result; inside Execute that
            // becomes a failure.
            var ackCode = TranslateAckCode(resp.PlatinumAck);

            // The message code takes precedence over the ack: FlashInUse gives
            // ITLQUpdateInProgress whatever the ack was. Only a code not listed here falls back to
            // the translated ack, so an unlisted code with Ack gives Success.
            return resp.MessageCode switch
                {
                (byte)MessageCodes.Ack => ReturnCode.Success,
                (byte)MessageCodes.Fault => ~ReturnCode.Success,
                (byte)MessageCodes.InvalidParameter => ReturnCode.TransientError,
                (byte)MessageCodes.ResponseOverflow => ReturnCode.TransientError,
                (byte)MessageCodes.UnexpectedCommand => ReturnCode.TransientError,
                (byte)MessageCodes.ProgrammingFault => ~ReturnCode.Success,
                (byte)MessageCodes.InvalidModule => ~ReturnCode.Success,
                (byte)MessageCodes.InvalidClientState => ~ReturnCode.Success,
                (byte)MessageCodes.FlashInUse => ReturnCode.ITLQUpdateInProgress,
                (byte)MessageCodes.Timeout => ReturnCode.Timeout,
                (byte)MessageCodes.BootloaderFault => ~ReturnCode.Success,
                (byte)MessageCodes.Nop => ReturnCode.Success,
                (byte)MessageCodes.FlashEraseFailure => ~ReturnCode.Success,
                (byte)MessageCodes.FlashProgramFailure => ~ReturnCode.Success,
                (byte)MessageCodes.BadChecksum => ReturnCode.Unreliable,
                (byte)MessageCodes.FeatureNotAvailable => ~ReturnCode.Success,
                (byte)MessageCodes.Migrating => ReturnCode.NotSupported,
                (byte)MessageCodes.MemoryOverflow => ~ReturnCode.Success,
                (byte)MessageCodes.InvalidConfigSize => ~ReturnCode.Success,
                (byte)MessageCodes.UpdateNotAllowedInCountry => ReturnCode.NotAllowedInCountry,
                (byte)MessageCodes.CriticalSizeMismatch => ~ReturnCode.Success,

                _ => ackCode,
                };
            }
        }
    }
