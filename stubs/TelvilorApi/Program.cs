// Stand-in for the Telvilor payment API (see ../shared/telvilor-api.md): orders, payments and the
// shopper's checkout page, kept in memory. Start: dotnet run --project stubs/TelvilorApi -- --urls http://127.0.0.1:5081
using TelvilorApi;

var app = TelvilorApiServer.Build(args);
app.Run();
