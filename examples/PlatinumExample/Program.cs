// Finds the first acceptor, pings it and prints its firmware revision, serial number and
// configuration. Here it runs against the simulated acceptor of stubs/ZenvoVo.IO.
using Newtonsoft.Json;
using ZenvoVo.Platinum;
using ZenvoVo.Platinum.ConnectionManager;

Library.Init();
using var connectionManager = new ConnectionManager();
using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
var acceptor = (await connectionManager.WaitForDevice(DeviceType.Acceptor, timeout.Token)).Device;

Console.WriteLine($"Ping: {await acceptor.PingAsync()}");
Console.WriteLine($"Firmware revision: {await acceptor.GetFirmwareRevisionAsync()}");
Console.WriteLine($"Serial number: {await acceptor.GetSerialNumberAsync()}");
Console.WriteLine($"Configuration: {JsonConvert.SerializeObject(await acceptor.ReadConfigurationAsync(), Formatting.Indented)}");
