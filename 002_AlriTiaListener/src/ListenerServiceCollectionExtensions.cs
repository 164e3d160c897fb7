/*
 * Registers every non-WPF service the Listener needs. That covers settings bound from
 * configuration and single shared instances of the session, operator context, activity feed and
 * measurement sources. It also adds one BackendClient over a named HttpClient and the InboxWorker,
 * which runs while the host runs.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using AlriTia.Listener.Auth;
using AlriTia.Listener.Backend;
using AlriTia.Listener.OperatorState;
using AlriTia.Listener.Sources;
using AlriTia.Listener.Sources.Winftm;
using AlriTia.Listener.Watching;

namespace AlriTia.Listener;

/// <summary>
/// WPF 를 뺀 Listener 서비스 등록. App 과 테스트가 같은 배선을 쓴다.
/// </summary>
public static class ListenerServiceCollectionExtensions
{
    public static IServiceCollection AddListenerServices(this IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<ListenerSettings>(configuration.GetSection(ListenerSettings.SectionName));
        services.AddSingleton<IAuthSession, AuthSession>();
        services.AddSingleton<IOperatorContext, OperatorContext>();
        services.AddSingleton<IUploadActivityFeed, UploadActivityFeed>();
        // WinftmTextSource is the only measurement source registered here.
        services.AddSingleton<IMeasurementSource, WinftmTextSource>();
        services.AddSingleton<IMeasurementSourceRegistry, MeasurementSourceRegistry>();

        // BackendClient 는 하나만 둔다: refresh 게이트가 인스턴스 안에서만 refresh 를 직렬화한다.
        services.AddHttpClient(nameof(BackendClient), (sp, http) =>
            http.BaseAddress = new Uri($"{sp.GetRequiredService<IOptions<ListenerSettings>>().Value.BackendUrl.TrimEnd('/')}/api/v1/"));
        services.AddSingleton(sp => ActivatorUtilities.CreateInstance<BackendClient>(
            sp, sp.GetRequiredService<IHttpClientFactory>().CreateClient(nameof(BackendClient))));

        // As a hosted service the worker starts with the host's StartAsync and stops with
        // StopAsync.
        services.AddHostedService<InboxWorker>();
        return services;
    }
}
