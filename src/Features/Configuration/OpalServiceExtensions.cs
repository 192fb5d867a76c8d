/*
 * Wires the Opal tools into an ASP.NET Core app in three steps. Registration binds the token
 * options and adds the SDK tool service with the tool class. The middleware step adds the
 * bearer-token check, and mapping exposes the tools at the root path. The middleware must sit in
 * the pipeline ahead of the tool endpoints, or it never sees their requests.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Optimizely.Opal.Tools;
using Obnonia.ApiConnector.Optimizely.Opal.Features.Discovery.Service;
using Obnonia.ApiConnector.Optimizely.Opal.Middleware;

namespace Obnonia.ApiConnector.Optimizely.Opal.Features.Configuration;

public static class OpalServiceExtensions
{
    public static IServiceCollection AddApiConnectorOpalTools(this IServiceCollection services)
    {
        // The options bind from the OpalTools configuration section, which the token middleware
        // reads.
        services.AddOptions<OpalToolsOptions>()
            .BindConfiguration(OpalToolsOptions.SectionName);

        services.AddOpalToolService();
        services.AddOpalTool<ApiConnectorTools>();

        return services;
    }

    public static IApplicationBuilder UseApiConnectorOpalTools(this IApplicationBuilder app)
    {
        return app.UseMiddleware<OpalBearerTokenMiddleware>();
    }

    public static IEndpointRouteBuilder MapApiConnectorOpalTools(this IEndpointRouteBuilder endpoints)
    {
        endpoints.MapOpalTools("/");
        return endpoints;
    }
}
