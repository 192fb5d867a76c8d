/*
 * Runs the example host as the program joins it, with an echo server on 127.0.0.1 as the API
 * that execute calls. The echo answers "<verb> <path and query> key=<X-Api-Key> <body>".
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace Tests;

/// <summary>
/// xUnit builds a new instance of the class for each test and runs InitializeAsync before it and
/// DisposeAsync after it, so every test gets its own echo server on its own port.
/// </summary>
public class ToolTests : IAsyncLifetime
{
    /// <summary>
    /// Assigned in InitializeAsync, which runs before any test body reads it.
    /// </summary>
    private WebApplication _echo = null!;

    public async Task InitializeAsync()
    {
        _echo = WebApplication.Create();
        // Port 0 lets the system pick a free port. After StartAsync, Urls holds the address
        // actually bound, and Host passes that address on as ApiConnector:BaseUrl.
        _echo.Urls.Add("http://127.0.0.1:0");
        // A missing X-Api-Key header gives an empty "key=". An empty body still leaves the
        // trailing space, which the expected strings below keep.
        _echo.Run(async c => await c.Response.WriteAsync(
            $"{c.Request.Method} {c.Request.Path}{c.Request.QueryString} key={c.Request.Headers["X-Api-Key"]} {await new StreamReader(c.Request.Body).ReadToEndAsync()}"));
        await _echo.StartAsync();
    }

    public async Task DisposeAsync() => await _echo.DisposeAsync();

    /// <summary>
    /// Each call builds a new host of the example Program. The in-memory values override the token
    /// and point the API base address at the echo. The default token matches the header that Post
    /// sends.
    /// </summary>
    private WebApplicationFactory<Program> Host(string token = "test-token") => new WebApplicationFactory<Program>()
        .WithWebHostBuilder(b => b.ConfigureAppConfiguration((_, c) => c.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["OpalTools:BearerToken"] = token,
            ["ApiConnector:BaseUrl"] = _echo.Urls.First()
        })));

    /// <summary>
    /// Sends no Authorization header.
    /// </summary>
    private HttpClient Client() => Host().CreateClient();

    private Task<HttpResponseMessage> Post(string tool, object parameters)
    {
        var client = Client();
        client.DefaultRequestHeaders.Add("Authorization", "Bearer test-token");
        // PostAsJsonAsync writes camelCase property names, so RequestConfigName arrives as
        // requestConfigName. Dictionary keys such as X-Api-Key keep their case.
        return client.PostAsJsonAsync($"/tools/{tool}", new { parameters });
    }

    private async Task<JsonElement> Call(string tool, object parameters)
    {
        var response = await Post(tool, parameters);
        // Throws on any non-success status, so tests that use Call also require a 2xx answer.
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    [Fact]
    public async Task Discovery_lists_the_three_tools_without_a_token()
    {
        var discovery = await Client().GetFromJsonAsync<JsonElement>("/discovery");

        // Assert.Equal compares the sequences item by item, so the tools must be listed in this
        // order.
        Assert.Equal(["list-api-requests", "describe-api-request", "execute-api-request"],
            discovery.GetProperty("functions").EnumerateArray().Select(f => f.GetProperty("name").GetString()));
    }

    /// <summary>
    /// Between them, the cases require a header, accept the scheme in any case, reject another
    /// scheme and an extra space, compare the token case-sensitively, and reject an empty
    /// configured token.
    /// </summary>
    [Theory]
    [InlineData("test-token", null, HttpStatusCode.Unauthorized)]
    [InlineData("test-token", "Bearer test-token", HttpStatusCode.OK)]
    [InlineData("test-token", "bearer test-token", HttpStatusCode.OK)]
    [InlineData("test-token", "Basic test-token", HttpStatusCode.Unauthorized)]
    [InlineData("test-token", "Bearer  test-token", HttpStatusCode.Unauthorized)]
    [InlineData("test-token", "Bearer Test-token", HttpStatusCode.Unauthorized)]
    [InlineData("", "Bearer ", HttpStatusCode.Unauthorized)]
    public async Task Tools_need_the_configured_bearer_token(string token, string? header, HttpStatusCode expected)
    {
        // Sent through the server directly, as HttpClient would normalise the header's spacing.
        var context = await Host(token).Server.SendAsync(c =>
        {
            c.Request.Method = "POST";
            c.Request.Path = "/tools/list-api-requests";
            // A null header leaves Authorization absent. The request has no body, so the tool gets
            // no parameters.
            c.Request.Headers.Authorization = header;
        });

        Assert.Equal((int)expected, context.Response.StatusCode);
    }

    [Fact]
    public async Task List_returns_every_configured_name_and_description()
    {
        // An empty object sends a parameters object with no members.
        var list = await Call("list-api-requests", new { });

        Assert.Equal(3, list.GetArrayLength());
        // GetProperty matches case-sensitively, so the answer's property names must keep their
        // PascalCase.
        Assert.Equal("Get order", list[0].GetProperty("Name").GetString());
        Assert.Equal("Creates an order for a customer.", list[1].GetProperty("Description").GetString());
    }

    [Fact]
    public async Task Describe_shows_editable_parameters_in_OrderId_order_with_example_values()
    {
        var described = await Call("describe-api-request", new { RequestConfigName = "Get order" });

        Assert.Equal("/orders/{orderId}", described.GetProperty("Action").GetString());
        var parameters = described.GetProperty("Parameters");
        // Only the editable parameters appear, in this order.
        Assert.Equal(["orderId", "fields"], parameters.EnumerateArray().Select(p => p.GetProperty("Placeholder").GetString()));
        Assert.Equal("42", parameters[0].GetProperty("ExampleValue").GetString());
        // The location is written as its enum name, not as a number.
        Assert.Equal("PATH", parameters[0].GetProperty("ParameterLocation").GetString());
    }

    [Theory]
    [InlineData("describe-api-request", "Nope", "No request named 'Nope'")]
    [InlineData("describe-api-request", "Health check", "has no parameter mapping")]
    [InlineData("execute-api-request", "Nope", "No request named 'Nope'")]
    public async Task Failed_lookups_answer_an_error_object(string tool, string name, string expected)
    {
        // Call already requires a success status, so a failed lookup must answer 2xx with an error
        // property rather than an error status.
        var result = await Call(tool, new { RequestConfigName = name });

        Assert.Contains(expected, result.GetProperty("error").GetString());
    }

    [Fact]
    public async Task Describe_without_a_name_answers_400()
    {
        // Unlike the failed lookups above, an empty name is refused with 400 before any lookup.
        var response = await Post("describe-api-request", new { RequestConfigName = "" });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
    }

    [Theory]
    // The user's orderId in the path, the test value for fields, the hidden header still sent.
    [InlineData("Get order", """{"orderId":"7"}""", "GET /orders/7?fields=id&fields=total key=example-key ")]
    // A key present with null sends null, not the test value; unknown keys are ignored.
    [InlineData("Get order", """{"fields":null,"other":"x"}""", "GET /orders/42 key=example-key ")]
    // A non-editable property keeps its test value whatever the caller sends.
    [InlineData("Get order", """{"X-Api-Key":"other"}""", "GET /orders/42?fields=id&fields=total key=example-key ")]
    [InlineData("Create order", """{"customer":"ann"}""", """POST /orders key= {"items":["apple","pear"],"customer":"ann","note":null}""")]
    public async Task Execute_sends_given_and_test_values_in_their_places(string name, string values, string expected)
    {
        // The dictionary is deserialized from JSON, so a JSON null stays a null value under its
        // key.
        var result = await Call("execute-api-request", new
        {
            RequestConfigName = name,
            Parameters = JsonSerializer.Deserialize<Dictionary<string, string?>>(values)
        });

        // Data is the echo's line: verb, path and query, the key header, then the body.
        Assert.Equal(expected, result.GetProperty("Data").GetString());
        // Only passes when the call produced no errors.
        Assert.Empty(result.GetProperty("Errors").EnumerateArray());
    }
}
