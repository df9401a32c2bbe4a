// The example shop: starts the Telvilor API stand-in and the shop, both on 127.0.0.1.
using Shop;

var shop = await ShopApp.StartAsync(args);
Console.WriteLine($"Shop: {shop.Url}  (Telvilor API stand-in: {shop.ApiUrl})");
await shop.App.WaitForShutdownAsync();
