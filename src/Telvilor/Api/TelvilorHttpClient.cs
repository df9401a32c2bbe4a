/*
 * Turns typed request objects into JSON calls on the provider's v2 API and reads the answers back
 * into typed responses. The constructor fixes the base address and bearer key once from the
 * settings for one product. Every public method only picks an HTTP verb and path and hands off to
 * SendAsync, which builds the URL, attaches the key, serializes the body, and either deserializes
 * the answer or logs and throws.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Nop.Core;
using Nop.Plugin.Payments.Telvilor.Api.Models;
using Nop.Plugin.Payments.Telvilor.Api.Models.Requests;
using Nop.Services.Logging;

namespace Nop.Plugin.Payments.Telvilor.Api
{
    public class CreateOrderResponse
    {
        public string Token { get; set; }
        public string Expires { get; set; }
        public string CheckoutUrl { get; set; }
    }

    public class PaymentResponse
    {
        public string Token { get; set; }
        public string Status { get; set; }
        public AmountModel TotalAmount { get; set; }
        public string MerchantReference { get; set; }
    }

    public class RefundResponse
    {
        public string Token { get; set; }
        public AmountModel Amount { get; set; }
        public string MerchantReference { get; set; }
        public string RefundId { get; set; }
        public DateTime? RefundedAt { get; set; }
    }

    public class ErrorResponse
    {
        public string ErrorCode { get; set; }
        public string ErrorId { get; set; }
        public string Message { get; set; }
        public int HttpStatusCode { get; set; }
    }

    /// <summary>
    /// Client of the Telvilor payment API for one plan. The plan's own live switch picks the
    /// production address and live key, else the test address and test key. An error answer or an
    /// unreachable API becomes a NopException carrying the API's message.
    /// </summary>
    public class TelvilorHttpClient
    {
        /// <summary>
        /// One HttpClient is shared by all instances so connections are reused. The key and address
        /// differ per instance, so they go on each request message and not on the client.
        /// </summary>
        private static readonly HttpClient _httpClient = new();

        private static readonly JsonSerializerSettings _jsonSettings = new()
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
        };

        private readonly string _baseUrl;
        private readonly string _apiKey;
        private readonly ILogger _logger;

        public TelvilorHttpClient(Product product, TelvilorPaymentSettings settings, ILogger logger)
        {
            // Any product other than PayIn4 follows the PayIn3 live switch.
            var live = product == Product.PayIn4 ? settings.PayIn4LiveMode : settings.PayIn3LiveMode;
            _baseUrl = (live ? settings.ProductionUrl : settings.TestUrl)?.TrimEnd('/');
            _apiKey = live ? settings.LiveApiKey : settings.TestApiKey;
            _logger = logger;
        }

        public Task<CreateOrderResponse> CreateOrderAsync(CreateOrderRequest request) =>
            SendAsync<CreateOrderResponse>(HttpMethod.Post, "/v2/orders", request);

        /// <summary>
        /// The token is escaped for use as a path segment; a null token gives "/v2/payments/" with
        /// an empty segment.
        /// </summary>
        public Task<StatusResponse> GetStatusAsync(string token) =>
            SendAsync<StatusResponse>(HttpMethod.Get, $"/v2/payments/{Uri.EscapeDataString(token ?? string.Empty)}", null);

        public Task<PaymentResponse> CapturePaymentAsync(CaptureRequest request) =>
            SendAsync<PaymentResponse>(HttpMethod.Post, "/v2/payments/capture", request);

        public Task<PaymentResponse> DelayPaymentAsync(DelayRequest request) =>
            SendAsync<PaymentResponse>(HttpMethod.Post, $"/v2/payments/{Uri.EscapeDataString(request.Token ?? string.Empty)}/delay", request);

        public Task<RefundResponse> RefundPaymentAsync(string token, RefundRequest request) =>
            SendAsync<RefundResponse>(HttpMethod.Post, $"/v2/payments/{Uri.EscapeDataString(token ?? string.Empty)}/refund", request);

        public Task<PaymentResponse> VoidPaymentAsync(VoidRequest request) =>
            SendAsync<PaymentResponse>(HttpMethod.Post, "/v2/payments/void", request);

        private async Task<T> SendAsync<T>(HttpMethod method, string path, object body)
        {
            using var request = new HttpRequestMessage(method, _baseUrl + path);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _apiKey);
            // Calls with a null body, such as the status GET, send no content or content type.
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body, _jsonSettings), Encoding.UTF8, "application/json");

            string content;
            HttpResponseMessage response;
            try
            {
                response = await _httpClient.SendAsync(request);
                content = await response.Content.ReadAsStringAsync();
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is InvalidOperationException)
            {
                await _logger.ErrorAsync($"Telvilor API {method} {path} unreachable: {e.Message}", e);
                throw new NopException($"Telvilor API unreachable: {e.Message}");
            }

            if (!response.IsSuccessStatusCode)
            {
                ErrorResponse error = null;
                try
                {
                    // The error body may be empty or not JSON. A parse failure is swallowed, and
                    // the message falls back to the status code, e.g. "Telvilor API answered 502".
                    error = JsonConvert.DeserializeObject<ErrorResponse>(content, _jsonSettings);
                }
                catch (JsonException)
                {
                }
                var message = error?.Message ?? $"Telvilor API answered {(int)response.StatusCode}";
                await _logger.ErrorAsync($"Telvilor API {method} {path} failed ({(int)response.StatusCode}): {message}");
                throw new NopException(message);
            }

            // An empty success body deserializes to null rather than throwing, so callers can
            // receive a null response object.
            return JsonConvert.DeserializeObject<T>(content, _jsonSettings);
        }
    }
}
