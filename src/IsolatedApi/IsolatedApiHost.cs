/*
 * Sets up a second, self-contained ASP.NET Core host that serves the API under a base path, inside
 * the main site's request pipeline. It runs as a startup filter. When the main pipeline is built,
 * it creates the API host, which borrows the main host's server, configuration and logger factory.
 * It then builds the API's own middleware pipeline and maps the base path to that pipeline.
 * Services come first from the API host and then from the main host. Requests outside the base
 * path pass through to the rest of the main pipeline unchanged.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.Internal;
using Microsoft.Extensions.Logging;

using Dalnonix.Cms.Forms.DependencyInjection;
using Dalnonix.Cms.Forms.Problems;

namespace Dalnonix.Cms.Forms.IsolatedApi;

/// <summary>
/// Registered as an IStartupFilter, so Configure runs once while the main application's pipeline is
/// built, before the main application adds its own middleware.
/// </summary>
internal sealed class IsolatedApiHost<TApiAssembly> : IStartupFilter
{
    /// <summary>
    /// Path prefix handed to Map; requests whose path starts with it are sent to the API pipeline.
    /// </summary>
    private readonly string _basePath;
    /// <summary>
    /// Caller's hook that runs after the built-in API services, so anything it registers can add to
    /// or override those defaults.
    /// </summary>
    private readonly Action<IsolatedHostBuilderContext, IServiceCollection> _configureServices;
    /// <summary>
    /// Caller's middleware hook, placed between routing and authentication in the API pipeline.
    /// </summary>
    private readonly Action<IApplicationBuilder> _configure;

    public IsolatedApiHost(string basePath, Action<IsolatedHostBuilderContext, IServiceCollection> configureServices, Action<IApplicationBuilder> configure)
    {
        _basePath = basePath;
        _configureServices = configureServices;
        _configure = configure;
    }

    /// <summary>
    /// Builds the API host and its pipeline on the main application's builder, then hands the
    /// builder to next. The base path branch is therefore added ahead of any middleware configured
    /// later.
    /// </summary>
    public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next)
    {
        return appBuilder =>
        {
            // Contains an I* Abstractions service for each service that is indivisial such as the server
            IServiceProvider hostServices = appBuilder.ApplicationServices;

            // Create a Hostbuilder which will be the host for the API pipeline
            IHost apiHost = new HostBuilder()
                                .ConfigureWebHost(webBuilder =>
                                {
                                    // The web host's own Configure delegate is left empty. The
                                    // pipeline that actually runs is built by hand in
                                    // CreateApiPipeline from this host's services.
                                    webBuilder
                                        .UseServer(hostServices.GetRequiredService<IServer>()) // Uses the webserver the host is hosted on
                                        .UseConfiguration(hostServices.GetRequiredService<IConfiguration>()) // Uses the configuration settings of the Host
                                        .Configure(_ => { });

                                }) // Configure the webhost with a webserver, configuration and the pipeline for the request.
                                .ConfigureLogging(builder => ConfigureLogging(builder, hostServices)) // Configure logging, using the ILoggerfactory from the host.
                                .ConfigureServices(s => ConfigureApiServices(s, hostServices)) // Set up Hostbuilder services for the API pipeline
                                .Build(); // Build the application host

            // This pipline will run before the Api-pipeline to check if the requests is for the serverside api if so use the API-pipeline.
            RequestDelegate apiPipeline = CreateApiPipeline(apiHost, appBuilder);

            // Map moves the matched base path into PathBase, so API routes are matched relative to
            // it. The inner delegate never calls its next delegate, so requests under the base
            // path never reach the rest of the main pipeline.
            appBuilder.Map(_basePath, apiBuilder =>
            {
                apiBuilder.Use((HttpContext context, RequestDelegate _) =>
                {
                    return apiPipeline(context); //  Calls the pipeline on the root - application.
                });
            });

            // Called after the branch is added, so every request first checks for the base path
            // and only then runs the main application's own middleware.
            next(appBuilder);
        };
    }


    /// <summary>
    /// Configures logging of the API host, delegating to the logger factory of the host application.
    /// </summary>
    private static void ConfigureLogging(ILoggingBuilder builder, IServiceProvider appServices)
    {
        // Delegates all log messages to the ILoggerFactory instance.
        builder.AddProvider(new DelegatingLoggerProvider(appServices.GetRequiredService<ILoggerFactory>()));
    }

    /// <summary>
    /// Fills the API host's service collection; hostServices is the main application's provider and
    /// is used only to read settings and environment.
    /// </summary>
    private void ConfigureApiServices(IServiceCollection services, IServiceProvider hostServices)
    {
        // The development flag decides the JSON options and whether identity-provider metadata may
        // be fetched over plain HTTP.
        bool isDevelopment = hostServices.GetRequiredService<IHostEnvironment>().IsDevelopment();

        // Adds controllers which will listen from the supplied assembly
        services.AddInternalApiControllers<TApiAssembly>();
        services.ConfigureJsonOptions(isDevelopment);
        services.ConfigureRouteOptions();
        services.ConfigureAuthentication(hostServices, isDevelopment);
        services.AddProblemDetailsExceptionMappers();

        _configureServices(new IsolatedHostBuilderContext(hostServices), services);
    }

    /// <summary>
    /// Sets up the API it's own pipeline, with it's own routing.
    /// </summary>
    private RequestDelegate CreateApiPipeline(IHost apiHost, IApplicationBuilder hostAppBuilder)
    {
        // Uses the builder factory and server from the API host, so the pipeline is created
        // against the server features of the shared server.
        IApplicationBuilderFactory builderFactory = apiHost.Services.GetRequiredService<IApplicationBuilderFactory>();
        var server = apiHost.Services.GetRequiredService<IServer>();
        IApplicationBuilder apiApp = builderFactory.CreateBuilder(server.Features);


        // Creates a fresh scope for each request and combines it with the request's original
        // services. Scoped API services are then resolved from this scope, and anything the API
        // host lacks falls back to the main request's services.
        IServiceScopeFactory serviceScopeFactory = apiHost.Services.GetRequiredService<IServiceScopeFactory>();

        // Create a new scope, so that scoped services are correctly captured by middleware etc
        apiApp.Use(async (context, next) =>
        {
            // The scope is disposed only after await next() returns, so scoped services stay alive
            // for the whole rest of the API pipeline.
            using (var scope = serviceScopeFactory.CreateScope())
            {
                context.RequestServices = new IsolatedApiServiceProvider(scope.ServiceProvider, context.RequestServices);
                await next();
            }
        });

        // This scope lives only while the pipeline is being built, giving middleware constructors
        // access to both providers during configuration.
        using (IServiceScope serviceScope = serviceScopeFactory.CreateScope())
        {
            // Make sure ApplicationServices are scoped correctly during configuration.
            apiApp.ApplicationServices = new IsolatedApiServiceProvider(serviceScope.ServiceProvider, hostAppBuilder.ApplicationServices);
            // Added first so it wraps every later step and can turn their exceptions into problem
            // responses.
            apiApp.UseProblemDetails();
            apiApp.UseMiddleware<HeadMethodMiddleware>();
            // Routing must come before authentication and authorization. They then see the chosen
            // endpoint's metadata, such as [Authorize] and [AllowAnonymous].
            apiApp.UseRouting(); // Setup routing, from an endpoint - "page for the actual request" perspective.
            _configure(apiApp);
            apiApp.UseAuthentication(); // Request the default scheme for authentication
            apiApp.UseAuthorization(); // Verifies that the users information is sufficient to perform the request
            apiApp.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
            });

            // The built delegate is the single entry point that the base path branch calls for
            // every API request.
            return apiApp.Build();
        }
    }
}
