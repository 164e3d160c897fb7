/*
 * Builds a host with the same AddListenerServices wiring as the app. The settings are in-memory
 * and point one winftm source at inbox, processed and failed folders under a given root. A
 * recording handler stands in for the network. Tests resolve services from the returned host, or
 * start it so InboxWorker watches the inbox.
 */
using System.Net;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using AlriTia.Listener.Backend;

namespace AlriTia.Listener.Tests;

/// <summary>The program's own wiring with the backend's HttpClient handler swapped for <see cref="RecordingHandler"/>.</summary>
internal static class ListenerTestHost
{
    public static IHost Build(string root, RecordingHandler handler, string? handshakeMarker = null)
    {
        // DisableDefaults skips appsettings, environment variables and default logging, so only
        // the in-memory values below configure the services.
        var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings { DisableDefaults = true });
        // When handshakeMarker is null the key is present with no value, so the setting binds as
        // null.
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Listener:DebounceMilliseconds"] = "10",
            ["Listener:Sources:0:Key"] = "winftm",
            ["Listener:Sources:0:InboxPath"] = Path.Combine(root, "inbox"),
            ["Listener:Sources:0:ProcessedPath"] = Path.Combine(root, "processed"),
            ["Listener:Sources:0:FailedPath"] = Path.Combine(root, "failed"),
            ["Listener:Sources:0:HandshakeMarkerName"] = handshakeMarker,
        });
        builder.Services.AddListenerServices(builder.Configuration);
        // Registering the same client name again adds to its configuration, so the base address
        // from AddListenerServices stays and only the primary handler is replaced.
        builder.Services.AddHttpClient(nameof(BackendClient)).ConfigurePrimaryHttpMessageHandler(() => handler);
        return builder.Build();
    }
}

/// <summary>Records each request (path, bearer token, form fields or body) and answers with <see cref="Respond"/>.</summary>
internal sealed class RecordingHandler : HttpMessageHandler
{
    /// <summary>
    /// Fields is filled only for multipart requests and Body only for other requests with content;
    /// the one that does not apply stays empty.
    /// </summary>
    public sealed record Recorded(string Path, string? Bearer, IReadOnlyDictionary<string, string> Fields, string Body);

    public List<Recorded> Requests { get; } = new();

    /// <summary>
    /// Respond receives the request path; by default every request gets 200 with an empty JSON
    /// object.
    /// </summary>
    public Func<string, (HttpStatusCode Status, string Body)> Respond { get; set; } = _ => (HttpStatusCode.OK, "{}");

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        var fields = new Dictionary<string, string>();
        var body = string.Empty;
        if (request.Content is MultipartFormDataContent multipart)
        {
            // Each part is keyed by its Content-Disposition name with quotes trimmed; file parts
            // are read as text too, which is how tests search the uploaded content.
            foreach (var part in multipart)
                fields[part.Headers.ContentDisposition!.Name!.Trim('"')] = await part.ReadAsStringAsync(ct);
        }
        else if (request.Content is not null)
        {
            body = await request.Content.ReadAsStringAsync(ct);
        }
        var path = request.RequestUri!.AbsolutePath;
        // Adds are locked because requests can arrive from the worker's threads.
        lock (Requests) Requests.Add(new Recorded(path, request.Headers.Authorization?.Parameter, fields, body));
        var (status, responseBody) = Respond(path);
        return new HttpResponseMessage(status) { Content = new StringContent(responseBody) };
    }
}
