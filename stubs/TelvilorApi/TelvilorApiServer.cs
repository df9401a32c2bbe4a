// Stand-in for the Telvilor payment API: the calls of ../shared/telvilor-api.md and the checkout
// page, with payments kept in memory.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.WebUtilities;

namespace TelvilorApi;

/// <summary>
/// Imitates the Telvilor payment API with one ConcurrentDictionary of Payment records per Build
/// call, keyed by a fresh token. Creating an order stores a "created" payment and returns a
/// checkout URL on this server. On that page, Approve sets "authorized" and Cancel sets
/// "cancelled", and each then redirects to the merchant's confirm or cancel URL with orderToken and
/// status added to the query. Capture and void need "authorized". Refunds need "charged" or
/// "partially_refunded" and add up until the total is reached. On /v2 routes any non-empty bearer
/// key is accepted, and delay only echoes the status.
/// </summary>
public class Payment
{
    public string Token { get; set; }
    public string Status { get; set; }
    public decimal Total { get; set; }
    public string Currency { get; set; }
    public decimal Refunded { get; set; }
    public JsonNode OrderDetails { get; set; }
    public DateTime Created { get; set; }
    public DateTime Expires { get; set; }
}

public static class TelvilorApiServer
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>Builds the server; it listens where --urls says, else on 127.0.0.1:5081.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            builder.WebHost.UseUrls("http://127.0.0.1:5081");
        var app = builder.Build();
        var payments = new ConcurrentDictionary<string, Payment>();

        // Every API call needs a bearer key.
        app.UseWhen(c => c.Request.Path.StartsWithSegments("/v2"), branch => branch.Use(async (context, next) =>
        {
            var header = context.Request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ") || header.Length <= "Bearer ".Length)
            {
                await Error(HttpStatusCode.Unauthorized, "unauthorized", "Missing API key.").ExecuteAsync(context);
                return;
            }
            await next();
        }));

        app.MapPost("/v2/orders", async (HttpContext context) =>
        {
            var order = await JsonNode.ParseAsync(context.Request.Body);
            if (!TryAmount(order?["totalAmount"]?["amount"], out var total) || total <= 0
                || order["merchant"]?["redirectConfirmUrl"] is null || order["merchant"]?["redirectCancelUrl"] is null
                || Instalments(order) == 0)
                return Error(HttpStatusCode.BadRequest, "invalid_request", "totalAmount, merchant URLs and product are required.");
            var payment = new Payment
            {
                Token = Guid.NewGuid().ToString("N"),
                Status = "created",
                Total = total,
                Currency = order["totalAmount"]?["currency"]?.GetValue<string>(),
                OrderDetails = order,
                Created = DateTime.UtcNow,
                Expires = DateTime.UtcNow.AddHours(1)
            };
            payments[payment.Token] = payment;
            var request = context.Request;
            return Results.Json(new
            {
                token = payment.Token,
                expires = payment.Expires.ToString("o"),
                checkoutUrl = $"{request.Scheme}://{request.Host}/checkout/{payment.Token}"
            }, Json);
        });

        app.MapGet("/v2/payments/{token}", (string token) => Find(payments, token, null, out var payment) ?? Results.Json(new
        {
            token = payment.Token,
            status = payment.Status,
            totalAmount = Amount(payment.Total, payment.Currency),
            orderDetails = payment.OrderDetails,
            created = payment.Created.ToString("o")
        }, Json));

        app.MapPost("/v2/payments/capture", async (HttpContext context) =>
        {
            var body = await JsonNode.ParseAsync(context.Request.Body);
            return Find(payments, body?["token"]?.GetValue<string>(), "authorized", out var payment) ?? Change(payment, "charged", new
            {
                token = payment.Token,
                status = "charged",
                totalAmount = Amount(payment.Total, payment.Currency),
                merchantReference = body["merchantReference"]?.GetValue<string>()
            });
        });

        app.MapPost("/v2/payments/{token}/delay", (string token) =>
            Find(payments, token, "authorized", out var payment) ?? Results.Json(new { token = payment.Token, status = payment.Status }, Json));

        app.MapPost("/v2/payments/void", async (HttpContext context) =>
        {
            var body = await JsonNode.ParseAsync(context.Request.Body);
            return Find(payments, body?["token"]?.GetValue<string>(), "authorized", out var payment)
                ?? Change(payment, "voided", new { token = payment.Token, status = "voided" });
        });

        app.MapPost("/v2/payments/{token}/refund", async (string token, HttpContext context) =>
        {
            var body = await JsonNode.ParseAsync(context.Request.Body);
            if (Find(payments, token, null, out var payment) is { } notFound)
                return notFound;
            if (payment.Status is not ("charged" or "partially_refunded"))
                return Error(HttpStatusCode.BadRequest, "invalid_state", $"A {payment.Status} payment cannot be refunded.");
            if (!TryAmount(body?["refundAmount"]?["amount"], out var amount) || amount <= 0 || amount > payment.Total - payment.Refunded)
                return Error(HttpStatusCode.UnprocessableEntity, "invalid_amount",
                    $"The refund amount must be above zero and at most {payment.Total - payment.Refunded:0.00}.");
            payment.Refunded += amount;
            return Change(payment, payment.Refunded == payment.Total ? "refunded" : "partially_refunded", new
            {
                token = payment.Token,
                amount = Amount(amount, payment.Currency),
                merchantReference = body["merchantReference"]?.GetValue<string>(),
                refundId = Guid.NewGuid().ToString("N"),
                refundedAt = DateTime.UtcNow.ToString("o")
            });
        });

        // The shopper's checkout page: the amount, the plan and its instalments, Approve or go back.
        app.MapGet("/checkout/{token}", (string token) =>
        {
            if (!payments.TryGetValue(token, out var payment))
                return Results.NotFound("Unknown payment.");
            var count = Instalments(payment.OrderDetails);
            var total = WebUtility.HtmlEncode($"{payment.Total.ToString("0.00", CultureInfo.InvariantCulture)} {payment.Currency}");
            var instalment = Math.Round(payment.Total / count, 2).ToString("0.00", CultureInfo.InvariantCulture);
            var buttons = payment.Status == "created"
                ? $"<form method=\"post\" action=\"/checkout/{token}/approve\"><button id=\"approve\">Approve</button></form>"
                  + $"<form method=\"post\" action=\"/checkout/{token}/cancel\"><button id=\"cancel\">Go back to the shop</button></form>"
                : $"<p>This payment is {payment.Status}.</p>";
            return Results.Content($"<!DOCTYPE html><html><head><title>Telvilor checkout</title></head><body>"
                + $"<h1>Telvilor: pay in {count}</h1><p id=\"total\">Total: {total}</p>"
                + $"<p id=\"instalments\">{count} instalments of {instalment} {WebUtility.HtmlEncode(payment.Currency)}</p>{buttons}</body></html>", "text/html");
        });

        app.MapPost("/checkout/{token}/{choice}", (string token, string choice) =>
        {
            if (!payments.TryGetValue(token, out var payment) || payment.Status != "created" || choice is not ("approve" or "cancel"))
                return Results.BadRequest("This payment can no longer be approved or cancelled.");
            var approve = choice == "approve";
            payment.Status = approve ? "authorized" : "cancelled";
            var url = payment.OrderDetails["merchant"]?[approve ? "redirectConfirmUrl" : "redirectCancelUrl"]?.GetValue<string>();
            return Results.Redirect(QueryHelpers.AddQueryString(url, new Dictionary<string, string>
            {
                ["orderToken"] = token,
                ["status"] = approve ? "SUCCESS" : "FAILURE"
            }));
        });

        return app;
    }

    private static int Instalments(JsonNode order) => order?["product"]?.GetValue<string>() switch
    {
        "pay-in-3" => 3,
        "pay-in-4" => 4,
        _ => 0
    };

    private static bool TryAmount(JsonNode node, out decimal amount)
    {
        amount = 0;
        return node is JsonValue value && value.TryGetValue<string>(out var text)
            && decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out amount);
    }

    private static object Amount(decimal amount, string currency) =>
        new { amount = amount.ToString("0.00", CultureInfo.InvariantCulture), currency };

    /// <summary>Null when the token is known and the payment has the required status; else the error answer.</summary>
    private static IResult Find(ConcurrentDictionary<string, Payment> payments, string token, string requiredStatus, out Payment payment)
    {
        if (token is null || !payments.TryGetValue(token, out payment))
        {
            payment = null;
            return Error(HttpStatusCode.NotFound, "not_found", $"Payment {token} not found.");
        }
        return requiredStatus is null || payment.Status == requiredStatus
            ? null
            : Error(HttpStatusCode.BadRequest, "invalid_state", $"The payment is {payment.Status}, not {requiredStatus}.");
    }

    private static IResult Change(Payment payment, string status, object answer)
    {
        payment.Status = status;
        return Results.Json(answer, Json);
    }

    private static IResult Error(HttpStatusCode status, string code, string message) => Results.Json(new
    {
        errorCode = code,
        errorId = Guid.NewGuid().ToString("N"),
        message,
        httpStatusCode = (int)status
    }, Json, statusCode: (int)status);
}
