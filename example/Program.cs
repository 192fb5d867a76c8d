/*
 * Example host: registers the Core stand-in's services, then joins the Opal tools in the order
 * the library asks for, the token middleware ahead of the tool endpoints.
 */
using Obnonia.ApiConnector.Optimizely.Core.Features.ApiClient.Service;
using Obnonia.ApiConnector.Optimizely.Core.Features.Property.Service;
using Obnonia.ApiConnector.Optimizely.Core.Features.RequestConfig.Service;
using Obnonia.ApiConnector.Optimizely.Core.Models;
using Obnonia.ApiConnector.Optimizely.Opal.Features.Configuration;

var builder = WebApplication.CreateBuilder(args);

builder.Services.Configure<ApiConnectorOptions>(builder.Configuration.GetSection(ApiConnectorOptions.SectionName));
builder.Services.AddSingleton<IRequestConfigService, RequestConfigService>();
builder.Services.AddSingleton<IPropertyService, PropertyService>();
builder.Services.AddHttpClient<IApiClientService, ApiClientService>();
builder.Services.AddApiConnectorOpalTools();

var app = builder.Build();

app.UseApiConnectorOpalTools();
app.MapApiConnectorOpalTools();

app.Run();

public partial class Program;
