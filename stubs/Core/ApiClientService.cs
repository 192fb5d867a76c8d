/*
 * Stand-in for the Core library's API client. It sends the configured request over HTTP: PATH
 * values replace {placeholder} in the action, QUERY values go to the query string, HEADER values
 * to headers and BODY values into one JSON object. A collection value is a comma-separated list.
 * Failures come back as lines in Errors, never as exceptions.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Options;
using Obnonia.ApiConnector.Optimizely.Core.Models;

namespace Obnonia.ApiConnector.Optimizely.Core.Features.ApiClient.Service;

public interface IApiClientService
{
    Task<ApiResponse> CallApiAsync(Guid requestConfigId, IEnumerable<RequestProperty> properties);
}

public class ApiClientService(HttpClient httpClient, IOptions<ApiConnectorOptions> options) : IApiClientService
{
    public async Task<ApiResponse> CallApiAsync(Guid requestConfigId, IEnumerable<RequestProperty> properties)
    {
        var response = new ApiResponse();
        var config = options.Value.Requests.First(r => r.Id == requestConfigId);
        var request = new HttpRequestMessage { Method = new HttpMethod(config.HttpVerb) };
        var url = config.Action;
        var query = new List<string>();
        var body = new Dictionary<string, object?>();

        foreach (var p in properties.Where(p => p.IsIncluded))
        {
            if (string.IsNullOrEmpty(p.Value) && !p.IsNullable)
            {
                response.Errors.Add($"Parameter '{p.Placeholder}' is required but has no value.");
                continue;
            }

            string[] values = p.Value is null ? [] : p.IsCollection ? p.Value.Split(',', StringSplitOptions.TrimEntries) : [p.Value];
            switch (p.ParameterLocation)
            {
                case ParameterLocation.PATH:
                    url = url.Replace($"{{{p.Placeholder}}}", Uri.EscapeDataString(p.Value ?? string.Empty));
                    break;
                case ParameterLocation.QUERY:
                    query.AddRange(values.Select(v => $"{Uri.EscapeDataString(p.Placeholder)}={Uri.EscapeDataString(v)}"));
                    break;
                case ParameterLocation.HEADER:
                    if (p.Value is not null)
                        request.Headers.TryAddWithoutValidation(p.Placeholder, p.Value);
                    break;
                case ParameterLocation.BODY:
                    body[p.Placeholder] = p.IsCollection ? values : p.Value;
                    break;
            }
        }

        if (response.Errors.Count > 0)
            return response;

        request.RequestUri = new Uri(new Uri(options.Value.BaseUrl), query.Count > 0 ? $"{url}?{string.Join('&', query)}" : url);
        if (body.Count > 0)
            request.Content = JsonContent.Create(body);

        try
        {
            using var result = await httpClient.SendAsync(request);
            response.Data = await result.Content.ReadAsStringAsync();
            if (!result.IsSuccessStatusCode)
                response.Errors.Add($"The API answered {(int)result.StatusCode} {result.ReasonPhrase}.");
        }
        catch (HttpRequestException e)
        {
            response.Errors.Add($"The API could not be reached: {e.Message}");
        }

        return response;
    }
}
