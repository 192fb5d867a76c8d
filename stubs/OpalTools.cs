/*
 * Stand-in for the Optimizely Opal Tools SDK, which no served registry holds. It keeps the tools
 * registered with [OpalTool], lists them at {path}discovery and runs them at {path}tools/{name}:
 * the body's "parameters" object becomes the method's one argument, is validated with its
 * DataAnnotations (400 on failure) and the method's result is answered as JSON.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Optimizely.Opal.Tools;

[AttributeUsage(AttributeTargets.Method)]
public class OpalToolAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}

public class OpalToolRegistry
{
    public Dictionary<string, (Type Type, MethodInfo Method)> Tools { get; } = [];
}

public static class OpalToolExtensions
{
    // Names are read ignoring case and written as declared.
    private static readonly JsonSerializerOptions JsonOptions =
        new(JsonSerializerDefaults.Web) { PropertyNamingPolicy = null };

    private record ToolCall(JsonElement Parameters);

    public static IServiceCollection AddOpalToolService(this IServiceCollection services) =>
        services.AddSingleton(new OpalToolRegistry());

    public static IServiceCollection AddOpalTool<T>(this IServiceCollection services) where T : class
    {
        var registry = (OpalToolRegistry)services
            .Single(d => d.ServiceType == typeof(OpalToolRegistry)).ImplementationInstance!;
        foreach (var method in typeof(T).GetMethods())
        {
            if (method.GetCustomAttribute<OpalToolAttribute>() is { } tool)
                registry.Tools[tool.Name] = (typeof(T), method);
        }

        return services.AddScoped<T>();
    }

    public static IEndpointRouteBuilder MapOpalTools(this IEndpointRouteBuilder endpoints, string path)
    {
        var registry = endpoints.ServiceProvider.GetRequiredService<OpalToolRegistry>();
        var root = path.TrimEnd('/');

        endpoints.MapGet($"{root}/discovery", () => Results.Json(new
        {
            functions = registry.Tools.Select(t => new
            {
                name = t.Key,
                description = t.Value.Method.GetCustomAttribute<DescriptionAttribute>()?.Description,
                parameters = t.Value.Method.GetParameters()[0].ParameterType.GetProperties().Select(p => new
                {
                    name = p.Name,
                    type = TypeName(p.PropertyType),
                    description = p.GetCustomAttribute<DescriptionAttribute>()?.Description,
                    required = p.IsDefined(typeof(RequiredAttribute))
                }),
                endpoint = $"/tools/{t.Key}",
                http_method = "POST"
            })
        }, JsonOptions));

        endpoints.MapPost($"{root}/tools/{{name}}", async (string name, HttpContext context) =>
        {
            if (!registry.Tools.TryGetValue(name, out var tool))
                return Results.NotFound();

            var type = tool.Method.GetParameters()[0].ParameterType;
            var text = await new StreamReader(context.Request.Body).ReadToEndAsync();
            var call = string.IsNullOrWhiteSpace(text) ? null : JsonSerializer.Deserialize<ToolCall>(text, JsonOptions);
            var arguments = call?.Parameters.ValueKind == JsonValueKind.Object
                ? call.Parameters.Deserialize(type, JsonOptions)!
                : Activator.CreateInstance(type)!;

            var errors = new List<ValidationResult>();
            if (!Validator.TryValidateObject(arguments, new ValidationContext(arguments), errors, true))
                return Results.BadRequest(new { errors = errors.Select(e => e.ErrorMessage) });

            var instance = context.RequestServices.GetRequiredService(tool.Type);
            var result = await (Task<object>)tool.Method.Invoke(instance, [arguments])!;
            return Results.Json(result, JsonOptions);
        });

        return endpoints;
    }

    private static string TypeName(Type type) =>
        type == typeof(string) ? "string"
        : type == typeof(bool) ? "boolean"
        : type.IsPrimitive || type == typeof(decimal) ? "number"
        : "object";
}
