/*
 * Stand-in for the Core library's models: request configurations and their properties, read from
 * settings (section ApiConnector), the property values sent on a call and the API's response.
 */
using System.Text.Json.Serialization;

namespace Obnonia.ApiConnector.Optimizely.Core.Models;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ParameterLocation { QUERY, BODY, PATH, HEADER }

public class ApiConnectorOptions
{
    public const string SectionName = "ApiConnector";

    /// <summary>Relative request actions are sent to this address.</summary>
    public string BaseUrl { get; set; } = string.Empty;

    public List<RequestConfiguration> Requests { get; set; } = [];
}

public class RequestConfiguration
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string HttpVerb { get; set; } = "GET";
    public string Description { get; set; } = string.Empty;
    public string Action { get; set; } = string.Empty;

    /// <summary>Guid.Empty when the request has no parameter mapping.</summary>
    public Guid MappingId { get; set; }

    public List<PropertyConfiguration> Properties { get; set; } = [];
}

public class PropertyConfiguration
{
    public string Placeholder { get; set; } = string.Empty;
    public string Type { get; set; } = "string";
    public ParameterLocation ParameterLocation { get; set; }
    public bool IsNullable { get; set; }
    public bool IsCollection { get; set; }
    public bool IsIncluded { get; set; } = true;
    public bool IsEditable { get; set; } = true;
    public int OrderId { get; set; }
    public string? TestValue { get; set; }
}

public record RequestSummary(string Name, string Description);

public class RequestProperty
{
    public string Placeholder { get; set; } = string.Empty;
    public string? Value { get; set; }
    public bool IsIncluded { get; set; }
    public bool IsCollection { get; set; }
    public bool IsNullable { get; set; }
    public string Type { get; set; } = string.Empty;
    public ParameterLocation ParameterLocation { get; set; }
}

public class ApiResponse
{
    public string? Data { get; set; }
    public List<string> Errors { get; } = [];
}
