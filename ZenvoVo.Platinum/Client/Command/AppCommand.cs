/*
 * Holds one command addressed to a device module and turns it into the byte frame that UsbApp
 * writes to the device. Serialize writes five little-endian 16-bit header fields and then the
 * payload bytes. ToString gives the text that UsbApp.Execute logs before sending.
 */
using System;
using System.IO;
using System.Linq;
using ZenvoVo.Core;
using ZenvoVo.Platinum.Pubsub;

namespace ZenvoVo.Platinum.Client.Command
    {
    internal sealed class AppCommand : IAppCommand
        {
        /// <summary>
        /// Starts as an Open command with AppId 0 and an empty payload; UsbApp sets State
        /// afterwards to build its setup and teardown commands.
        /// </summary>
        public AppCommand(short moduleAddress)
            {
            ApiVersion = 1;
            ModuleAddress = moduleAddress;
            State = ProtoState.Open;
            AppId = 0;
            Payload = Array.Empty<byte>();
            }

        public short ApiVersion { get; }

        public short ModuleAddress { get; }

        public ProtoState State { get; set; }

        public short AppId { get; set; }

        public byte[] Payload { get; set; }

        /// <summary>
        /// The frame is length, ApiVersion, ModuleAddress, State, AppId, then the payload, so a
        /// 3-byte payload gives 10 + 3 = 13 bytes.
        /// </summary>
        public byte[] Serialize()
            {
            using (var stream = new MemoryStream())
                {
                using (var writer = new BinaryWriter(stream))
                    {
                    // A null Payload is written as length 0 with no bytes.
                    writer.Write((short)(Payload?.Length ?? 0));
                    writer.Write(ApiVersion);
                    writer.Write(ModuleAddress);
                    writer.Write((short)State);
                    writer.Write(AppId);
                    writer.Write(Payload ?? Array.Empty<byte>());

                    return stream.ToArray();
                    }
                }
            }

        /// <summary>
        /// The module address is shown as a Publishers name, so 2816 prints as Dusb. Only the first
        /// five payload bytes are listed, and "..." is always appended.
        /// </summary>
        public override string ToString()
            {
            return Payload == null
                   ? $"{(Publishers)(ushort)ModuleAddress}.{AppId} {State}"
                   : $"{(Publishers)(ushort)ModuleAddress}.{AppId} {State} :: byte[{Payload.Length}] {string.Join(", ", Payload.Take(5))}...";
            }
        }
    }
