/*
 * Input type with no members, for the listing tool, which takes no arguments.
 */
namespace Obnonia.ApiConnector.Optimizely.Opal.Features.Discovery.Data;

public class EmptyParameters;
