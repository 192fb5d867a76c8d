/*
 * Stand-in for the Core library's property service: a mapping's properties are those configured
 * with the request that carries that mapping id.
 */
using Microsoft.Extensions.Options;
using Obnonia.ApiConnector.Optimizely.Core.Models;

namespace Obnonia.ApiConnector.Optimizely.Core.Features.Property.Service;

public interface IPropertyService
{
    Task<IEnumerable<PropertyConfiguration>> GetPropertiesByMappingIdRestAsync(Guid mappingId);
}

public class PropertyService(IOptions<ApiConnectorOptions> options) : IPropertyService
{
    public Task<IEnumerable<PropertyConfiguration>> GetPropertiesByMappingIdRestAsync(Guid mappingId) =>
        Task.FromResult<IEnumerable<PropertyConfiguration>>(
            options.Value.Requests.FirstOrDefault(r => r.MappingId == mappingId)?.Properties ?? []);
}
