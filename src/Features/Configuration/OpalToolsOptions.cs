/*
 * Holds the shared bearer token that guards tool calls, bound from configuration.
 */
namespace Obnonia.ApiConnector.Optimizely.Opal.Features.Configuration;

public class OpalToolsOptions
{
    public const string SectionName = "OpalTools";

    public string BearerToken { get; set; } = string.Empty;
}
