/*
 * Carries the single required name for the describe tool. The name is looked up exactly as given,
 * and an unknown name yields an error object rather than an exception.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Obnonia.ApiConnector.Optimizely.Opal.Features.Discovery.Data;

public class DescribeRequestParameters
{
    [Required]
    [Description("The exact name of the Obnonia Connect request to describe. Call list-api-requests first to obtain the list of valid names. Do not infer or guess this value — always confirm the name with the user.")]
    public string RequestConfigName { get; set; } = string.Empty;
}
