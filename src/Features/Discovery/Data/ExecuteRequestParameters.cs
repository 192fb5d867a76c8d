/*
 * Input for the execute tool: a required request name plus values for the request's placeholders.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Obnonia.ApiConnector.Optimizely.Opal.Features.Discovery.Data;

public class ExecuteRequestParameters
{
    [Required]
    [Description("The exact name of the Obnonia Connect request to execute. Call list-api-requests first to obtain the list of valid names. Do not infer or guess this value — always confirm the name with the user.")]
    public string RequestConfigName { get; set; } = string.Empty;

    /// <summary>
    /// Keys are looked up by each property's placeholder. A missing key falls back to that
    /// property's configured test value, while a key that is present with a null value passes null,
    /// not the test value. Keys that match no editable placeholder are ignored.
    /// </summary>
    [Required]
    [Description("A dictionary mapping each parameter placeholder to its value. Call describe-api-request to see which placeholders the chosen request requires, then ask the user to supply a value for each one. Never infer or assume parameter values — always ask the user explicitly.")]
    public Dictionary<string, string?> Parameters { get; set; } = [];
}
