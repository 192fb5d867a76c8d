/*
 * Exposes three assistant tools meant to be called in sequence: list the configured requests,
 * describe one request's editable parameters, then execute it with user-supplied values. Describe
 * and execute both resolve the name to a configuration, then to its mapping id, then to that
 * mapping's properties, through the injected services. Failed lookups come back as an object with
 * an error field instead of throwing, so the assistant receives a readable message. The class
 * keeps no state beyond the three services.
 */
using System.ComponentModel;
using Optimizely.Opal.Tools;
using Obnonia.ApiConnector.Optimizely.Core.Features.ApiClient.Service;
using Obnonia.ApiConnector.Optimizely.Core.Features.Property.Service;
using Obnonia.ApiConnector.Optimizely.Core.Features.RequestConfig.Service;
using Obnonia.ApiConnector.Optimizely.Core.Models;
using Obnonia.ApiConnector.Optimizely.Opal.Features.Discovery.Data;

namespace Obnonia.ApiConnector.Optimizely.Opal.Features.Discovery.Service;

public class ApiConnectorTools(
    IRequestConfigService requestConfigService,
    IPropertyService propertyService,
    IApiClientService apiClientService)
{
    /// <summary>
    /// Takes no input and returns the config service's list of available requests unchanged.
    /// </summary>
    [OpalTool("list-api-requests")]
    [Description("Lists all available Obnonia Connect requests — their names and descriptions. " +
                 "Always call this tool first if the user has not specified a request name, " +
                 "or if you are unsure which request to use. " +
                 "Once you have a request name, call describe-api-request to discover the parameters it requires. " +
                 "Do not assume or infer which request to execute without presenting this list to the user.")]
    public async Task<object> ListApiRequests(EmptyParameters parameters)
    {
        return await requestConfigService.GetAvailableRequestsAsync();
    }

    [OpalTool("describe-api-request")]
    [Description("Returns the metadata and editable parameters for a named Obnonia Connect request. " +
                 "Call this after list-api-requests and before execute-api-request to discover " +
                 "which parameters the request requires, their types, locations, and example values. " +
                 "Each parameter includes a ParameterLocation field: QUERY means the value is sent as a URL query parameter, " +
                 "BODY means the value is sent in the request body, PATH means the value is substituted into the URL path, " +
                 "and HEADER means the value is sent as an HTTP header. " +
                 "IsNullable indicates whether the parameter is optional (true) or required (false). " +
                 "IsCollection indicates whether the parameter accepts multiple values (true) or a single value (false) — if true, ask the user to supply a list of values. " +
                 "Always present these parameters to the user and ask them to supply values for required parameters before executing.")]
    public async Task<object> DescribeApiRequest(DescribeRequestParameters parameters)
    {
        // The lookup uses the name exactly as the assistant sent it. A null result becomes an
        // error object that points back to the listing tool.
        var config = await requestConfigService.GetByNameAsync(parameters.RequestConfigName);
        if (config is null)
            return new { error = $"No request named '{parameters.RequestConfigName}' was found. Call list-api-requests to see available options." };

        var mappingId = await requestConfigService.GetMappingIdRestAsync(config.Id);
        // An empty mapping id means no parameter mapping exists, so describing stops here instead
        // of querying properties for an empty id.
        if (mappingId == Guid.Empty)
            return new { error = $"Request '{parameters.RequestConfigName}' has no parameter mapping configured. It cannot be described or executed until it is fully set up in Obnonia Connect." };

        var properties = await propertyService.GetPropertiesByMappingIdRestAsync(mappingId);

        // Only editable properties are shown, ordered by OrderId, and TestValue is renamed
        // ExampleValue. For example, properties with OrderId 2 (editable), 1 (not editable) and 3
        // (editable) are listed as 2 then 3. Non-editable properties stay hidden from the
        // assistant but are still sent on execute.
        return new
        {
            config.Name,
            config.HttpVerb,
            config.Description,
            config.Action,
            Parameters = properties
                .Where(p => p.IsEditable)
                .OrderBy(p => p.OrderId)
                .Select(p => new
                {
                    p.Placeholder,
                    p.Type,
                    p.ParameterLocation,
                    p.IsNullable,
                    p.IsCollection,
                    p.IsIncluded,
                    ExampleValue = p.TestValue
                })
        };
    }

    [OpalTool("execute-api-request")]
    [Description("Executes a configured Obnonia Connect request by name. " +
                 "If you do not already have a confirmed request name, call list-api-requests first to obtain it. " +
                 "You MUST then call describe-api-request to discover the required parameters before executing. " +
                 "Never infer or assume the request name or any parameter values — always confirm each with the user before calling this tool. " +
                 "Any parameter omitted from the Parameters dictionary will fall back to the test value configured for that parameter by the editor in Obnonia Connect — " +
                 "so optional parameters with existing test values do not need to be explicitly supplied unless the user wants to override them. " +
                 "Be especially cautious with POST, PUT, and DELETE requests as they may create, modify, or destroy data in external systems.")]
    public async Task<object> ExecuteApiRequest(ExecuteRequestParameters parameters)
    {
        // Same name lookup and error object as in describe.
        var config = await requestConfigService.GetByNameAsync(parameters.RequestConfigName);
        if (config is null)
            return new { error = $"No request named '{parameters.RequestConfigName}' was found. Call list-api-requests to see available options." };

        var mappingId = await requestConfigService.GetMappingIdRestAsync(config.Id);
        var properties = await propertyService.GetPropertiesByMappingIdRestAsync(mappingId);

        // Every mapped property is sent, editable or not. An editable property's value comes from
        // the user's dictionary when its placeholder is a key; otherwise, and always for a
        // non-editable property, it is the configured test value. For example, with editable
        // properties id (test 7) and q (test x) and Parameters {q: abc}, the call sends id 7 and q abc.
        var requestProperties = properties.Select(p => new RequestProperty
        {
            Placeholder = p.Placeholder,
            Value = p.IsEditable && parameters.Parameters.TryGetValue(p.Placeholder, out var val) ? val : p.TestValue,
            IsIncluded = p.IsIncluded,
            IsCollection = p.IsCollection,
            IsNullable = p.IsNullable,
            Type = p.Type,
            ParameterLocation = p.ParameterLocation
        });

        // The configuration id and the built property list go to the API client, and only the
        // response's Data and Errors are passed back to the assistant.
        var response = await apiClientService.CallApiAsync(config.Id, requestProperties);

        return new
        {
            response.Data,
            response.Errors
        };
    }
}
