/*
 * Rejects requests under /tools that do not carry the configured bearer token, setting 401 and
 * ending the pipeline without calling the next step. Requests on every other path pass through
 * unchecked.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Obnonia.ApiConnector.Optimizely.Opal.Features.Configuration;

namespace Obnonia.ApiConnector.Optimizely.Opal.Middleware;

public class OpalBearerTokenMiddleware(
    RequestDelegate next,
    IOptions<OpalToolsOptions> options)
{
    private const string ToolsPathPrefix = "/tools";

    /// <summary>
    /// The token is read once, when the middleware is constructed.
    /// </summary>
    private readonly string _expectedToken = options.Value.BearerToken;

    public async Task InvokeAsync(HttpContext context)
    {
        if (context.Request.Path.StartsWithSegments(ToolsPathPrefix, StringComparison.OrdinalIgnoreCase))
        {
            var authHeader = context.Request.Headers.Authorization.FirstOrDefault();

            // An empty configured token rejects every /tools request. The scheme prefix is matched
            // ignoring case, but the text after it must equal the token exactly, so an extra space
            // or a different case fails.
            if (string.IsNullOrEmpty(_expectedToken) ||
                authHeader is null ||
                !authHeader.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ||
                authHeader["Bearer ".Length..] != _expectedToken)
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }
        }

        await next(context);
    }
}
