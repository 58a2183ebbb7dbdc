using valdaRia.Core.Generator.Configurations.DependencyInjection;
using valdaRia.Infrastructure.Core;

// The phrase file and the settings are read relative to the program's folder.
Directory.SetCurrentDirectory(AppContext.BaseDirectory);
var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });

builder.Services.AddValdaRiaInfrastructure(builder.Configuration);
builder.Services.ConfigureValdaRiaGeneratorSystem(builder.Configuration);

var app = builder.Build();
await app.Services.StartValdaRiaAsync();
await app.RunAsync();
