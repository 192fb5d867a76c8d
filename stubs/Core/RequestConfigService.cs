/*
 * Stand-in for the Core library's request configuration service, reading the configurations from
 * settings.
 */
using Microsoft.Extensions.Options;
using Obnonia.ApiConnector.Optimizely.Core.Models;

namespace Obnonia.ApiConnector.Optimizely.Core.Features.RequestConfig.Service;

public interface IRequestConfigService
{
    Task<IEnumerable<RequestSummary>> GetAvailableRequestsAsync();
    Task<RequestConfiguration?> GetByNameAsync(string name);
    Task<Guid> GetMappingIdRestAsync(Guid requestConfigId);
}

public class RequestConfigService(IOptions<ApiConnectorOptions> options) : IRequestConfigService
{
    private List<RequestConfiguration> Requests => options.Value.Requests;

    public Task<IEnumerable<RequestSummary>> GetAvailableRequestsAsync() =>
        Task.FromResult(Requests.Select(r => new RequestSummary(r.Name, r.Description)));

    public Task<RequestConfiguration?> GetByNameAsync(string name) =>
        Task.FromResult(Requests.FirstOrDefault(r => r.Name == name));

    public Task<Guid> GetMappingIdRestAsync(Guid requestConfigId) =>
        Task.FromResult(Requests.FirstOrDefault(r => r.Id == requestConfigId)?.MappingId ?? Guid.Empty);
}
