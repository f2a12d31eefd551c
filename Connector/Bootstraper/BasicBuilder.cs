/*
 * Builds the application's generic host in two steps. CreateBuilderStandalone reads settings
 * embedded in an assembly, sets the process-wide Serilog logger and returns a host builder that
 * carries those settings. AddDefaultServices then binds settings sections from the builder's
 * configuration and registers the shared services as singletons. Applied to a builder from
 * CreateBuilderStandalone, it binds the embedded file's values.
 */
using System;
using System.IO;
using System.Reflection;
using Connector.DataModels;
using Connector.DataServices;
using Connector.Interfaces;
using Connector.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace Connector.Bootstraper
{
    public static class BasicBuilder
    {
        /// <summary>
        /// A generic host whose configuration also holds the appsettings.json embedded in the
        /// given assembly as resourcePrefix + "appsettings.json", logging through Serilog to
        /// %LocalAppData%\&lt;assembly name&gt;\logs.
        /// </summary>
        public static IHostBuilder CreateBuilderStandalone(Assembly assembly, string resourcePrefix, string[] args)
        {
            // The name must match the manifest resource name exactly; for example, prefix "App."
            // looks for "App.appsettings.json".
            string resourceName = resourcePrefix + "appsettings.json";
            using Stream stream = assembly.GetManifestResourceStream(resourceName)
                ?? throw new FileNotFoundException("Embedded resource not found", resourceName);
            // Build loads the JSON from the stream right away, so disposing the stream at the end
            // of the method keeps the values.
            IConfiguration settings = new ConfigurationBuilder().AddJsonStream(stream).Build();

            // With daily rolling, Serilog puts the date between "log-" and ".txt", which gives one
            // file per day.
            string logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                assembly.GetName().Name, "logs", "log-.txt");
            // This replaces any earlier static logger. UseSerilog below is given no logger, so
            // host logging goes to this one.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Information()
                .WriteTo.File(logFile, rollingInterval: RollingInterval.Day)
                .CreateLogger();

            // These sources are added after the default ones, so the embedded keys override
            // appsettings files, environment variables and command-line arguments.
            return Host.CreateDefaultBuilder(args)
                .ConfigureAppConfiguration(configuration => configuration.AddConfiguration(settings))
                .UseSerilog();
        }

        /// <summary>
        /// Registers the framework's services and binds the AppSettings and CustomSettings
        /// sections.
        /// </summary>
        public static IHostBuilder AddDefaultServices(IHostBuilder builder)
        {
            return builder.ConfigureServices((context, services) =>
            {
                // A missing section leaves the properties null instead of failing.
                services.Configure<AppSettings>(context.Configuration.GetSection(nameof(AppSettings)));
                services.Configure<CustomSettings>(context.Configuration.GetSection(nameof(CustomSettings)));
                // Every consumer gets the same instance, so they all share DataService's
                // FileLoaded event.
                services.AddSingleton<IDataService, DataService>();
                services.AddSingleton<IMessagePrompter, WpfMessagePrompter>();
                services.AddSingleton<IDialogService, DialogService>();
                services.AddSingleton<IExceptionHandler, ExceptionHandler>();
            });
        }
    }
}
