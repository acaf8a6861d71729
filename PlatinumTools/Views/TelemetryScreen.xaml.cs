/*
 * Reads the selected device's serial number, table information and telemetry, then posts the
 * telemetry as JSON to a telemetry service. The request headers carry an API key, the dongle id, a
 * country code taken from the table name, and the serial number. A semaphore lets only one upload
 * run at a time. Each missing piece stops the upload with a message box. Error responses and
 * exceptions are logged and reported to the user.
 */
using System;
using System.CodeDom.Compiler;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Windows;

using ZenvoVo.Dongle;
using ZenvoVo.Platinum;
using ZenvoVo.Platinum.Protocol;

using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using UserControl = System.Windows.Controls.UserControl;

namespace PlatinumTools.Views
{
    public partial class TelemetryScreen : AbstractScreen
    {
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Single permit. The click handler tries it without waiting, so a click made while an
        /// upload is in progress is ignored rather than queued.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        
        public TelemetryScreen()
        {
            InitializeComponent();
        }

        public override string Title => "Telemetry";

        public override bool ShowDefaultButton => false;

        public override bool ShowApplyButton => false;
        
        public override bool ShowReadButton => false;

        public override bool CanBeReadonly => false;

        public override bool ShowUseLastConfigButton => false;

        public override ToolsModes RequiredPermissionLevel => ToolsModes.READ_AND_WRITE;

        public override AppModes SupportedAppModes => AppModes.Application;

        public override Revlev MinimumFirmware => new Revlev();

        public bool FailedToReadTelemetry { get; set; }
        
        public bool FailedToPostTelemetry { get; set; }
        
        public bool TelemetrySubmitted { get; set; }
        
        public async void btnTelemetry_Click(object sender, RoutedEventArgs e)
        {
            // WaitAsync(0) returns false at once when the permit is held. This return sits outside
            // the try, so the finally block never releases a permit that was not taken.
            if (!await _semaphore.WaitAsync(0))
            {
                return;
            }

            try
            {
                // A missing selection or a device that is not a PlatinumAcceptor both yield null
                // here.
                var acceptor = ConnectionManager.Instance.SelectedDevice?.GetDevice() as PlatinumAcceptor;

                if (acceptor == null)
                {
                    MessageBox.Show("Device not found.");
                    return;
                }

                var serialNumber = await acceptor.GetSerialNumberAsync();

                // An empty serial number is treated the same as a missing one.
                if (serialNumber.Length == 0)
                {
                    MessageBox.Show("Serial number not found.");
                    return;
                }

                var tableInformation = await acceptor.ReadTableInfoAsync();

                if (tableInformation == null)
                {
                    MessageBox.Show("Table information not found.");
                    return;
                }

                // The country code is the first space-separated token of the table name; for
                // example, "US Dollar" gives "US". A name with no space gives the whole name, and
                // a null name gives null.
                var isoCountryCode = tableInformation.Name?.Split(' ')[0];

                if (isoCountryCode == null)
                {
                    MessageBox.Show("ISO country code not found in table information.");
                    return;
                }

                var telemetry = await acceptor.ReadTelemetryAsync();

                if (telemetry == null)
                {
                    MessageBox.Show("Telemetry not found.");
                    return;
                }

                var dongleId = Authorizer.DongleId();

                if (dongleId == null)
                {
                    MessageBox.Show("Dongle not found.");
                    return;
                }

                // Sent as the api-key header on the request.
                var apiKey = "YOUR_TELEMETRY_API_KEY";

                using (var client = new System.Net.Http.HttpClient())
                {
                    using (var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, "https://telemetry.example/upload-telemetry"))
                    {
                        request.Headers.Add("api-key", apiKey);
                        request.Headers.Add("customer-id", dongleId);
                        request.Headers.Add("iso-country-code", isoCountryCode);
                        request.Headers.Add("unit-sn", serialNumber);
                        // JsonContent serializes TelemetryData with System.Text.Json and sends it
                        // as application/json.
                        request.Content = JsonContent.Create(telemetry.TelemetryData);

                        using (var response = await client.SendAsync(request))
                        {
                            // A success status ends silently. Any other status logs the code,
                            // headers and body for diagnosis and shows a generic message.
                            if (!response.IsSuccessStatusCode)
                            {
                                var statusCode = (int)response.StatusCode;
                                var headers = response.Headers;
                                var body = await response.Content.ReadAsStringAsync();
                                
                                Log.Warn("Received an error response from Telemetry server. Status {0} | Headers: {1} | Body: {2}", statusCode, headers, body);
                                MessageBox.Show("Received an error response from server.");
                            }

                            return;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Covers device reads, header additions and network failures alike, logging the
                // exception but showing only a generic message.
                Log.Warn(exception, "Failed to post telemetry.");
                MessageBox.Show("Failed to post telemetry.");
            }
            finally
            {
                // Reached only after a successful WaitAsync, so each permit taken is released
                // exactly once.
                _semaphore.Release();
            }
        }
    }
}
