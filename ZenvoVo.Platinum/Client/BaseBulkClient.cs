using System;
using System.Threading.Tasks;
using ZenvoVo.Core;
using ZenvoVo.Core.Logging;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.Client.UsbApp;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Client
{
    /// <summary>
    /// Shared plumbing for clients that run USB apps against one bulk device, with a lock shared
    /// among them.
    /// </summary>
    internal abstract class BaseBulkClient
    {
        private static readonly ILog Logger = LogProvider.GetCurrentClassLogger();

        /// <summary>
        /// IO Device of communication
        /// </summary>
        protected readonly IPlatinumBulkDevice Device;

        protected int Retries { get; set; }
        protected TimeSpan? Timeout { get; set; }

        protected AsyncLock Sync { get; }

        protected BaseBulkClient(IPlatinumBulkDevice device, AsyncLock asyncLock)
        {
            Device = device;
            Sync = asyncLock;
        }

        protected Task<T> ExecuteAsync<T>(UsbApp<T> app)
            where T : IParseable, new()
        {
            // Reading Result inside the continuation rethrows a faulted app as an
            // AggregateException rather than the original exception.
            return app.ExecuteAsync()
                .ContinueWith(t => t.Result.Value);
        }

        protected async Task<U> ExecuteUnwrappedAsync<W, U>(
            UsbApp<W> app, U defaultValue = default)
            where W : IParseable, new()
        {
            var response = await app.ExecuteAsync().ConfigureAwait(false);

            // A plain device reply stands for the app's decoded result code, so such callers need
            // no default. A missing response becomes the caller's default; otherwise the parsed value must implement
            // IPacketedValue<U>, or the cast throws.
            if (response.Value is ServerResponse) return (U)(object)response.Result;
            return response.Value == null
                ? defaultValue
                : ((IPacketedValue<U>)response.Value).Value;
        }
    }
}
