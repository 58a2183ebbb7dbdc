// Stand-in for the servers the generator module calls and that can't be had here (the remote
// generator, PDF, XML and PrintNet renderers, the TOne file API, the sales platforms, the object
// store, the core services): one small app on localhost, one route per path the code calls,
// answering from the request it got.
var app = WebApplication.CreateBuilder(args).Build();

app.MapTOneFileRoutes();
app.MapPdfRoutes();
app.MapPrintNetRoutes();
app.MapCoreRoutes();
app.MapXmlServiceRoutes();
app.MapDocOneNumberingRoutes();
app.MapObjectStoreRoutes();
app.MapSchemaHostRoutes();
app.MapGeneratorRoutes();
app.MapPdfmeRoutes();
app.MapD365Routes();
app.MapFlowAccountRoutes();
app.MapShopeeRoutes();
app.MapLazadaRoutes();
app.Run();
