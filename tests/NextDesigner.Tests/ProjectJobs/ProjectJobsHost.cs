using System;
using System.Collections.Generic;
using System.IO;
using AuthenticatorConnector.Bootstrap;
using Connector.Bootstraper;
using Connector.Containers;
using Connector.Interfaces;
using Connector.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using NextDesignerConnector;
using NextDesignerConnector.DataModels;
using NextDesignerConnector.Factories;
using NextDesignerConnector.Interfaces;
using NextDesignerConnector.NextDesignerServices;
using NextDesignerConnector.Repositories;
using NextDesignerConnector.Settings;
using NextDesignerElements;

namespace NextDesigner.Tests.ProjectJobs
{
    /// <summary>
    /// The user's side of the dialogs: answers yes unless told otherwise, picks the file or folder
    /// set beforehand and records every message shown.
    /// </summary>
    public sealed class ScriptedPrompter : IMessagePrompter
    {
        public readonly Queue<bool> Answers = new();
        public readonly List<string> Messages = new();
        public string File { get; set; }
        public string Folder { get; set; }

        public void ShowMessage(string title, string message) => Messages.Add(title + ": " + message);
        public bool AskYesNo(string title, string message) { Messages.Add(title + ": " + message); return Answers.Count == 0 || Answers.Dequeue(); }
        public string PickFile(string filter, string initialDirectory) => File;
        public string PickFolder(string initialFolder) => Folder;
    }

    /// <summary>
    /// The services of 003 joined as App joins them (with the sign-in stand-in: nobody is signed
    /// in), on the real folder store, with a scripted user.
    /// The per-user folders (examples, recent projects) lie in a temporary home, the recent list
    /// under an app name of each host's own, so hosts run in parallel do not share its file. The
    /// settings NextDesignerSettings reads are the App.config shipped with 003. The dispatcher is WPF's, so
    /// none is given: the jobs tested here do not use it.
    /// </summary>
    public sealed class ProjectJobsHost : IDisposable
    {
        private static readonly string Home = Path.Combine(Path.GetTempPath(), "ProjectJobsHome_" + Guid.NewGuid().ToString("N"));

        static ProjectJobsHost()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Home);
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", Path.Combine(AppContext.BaseDirectory, "NextDesignerConnector.dll.config"));
            AppDomain.CurrentDomain.ProcessExit += (_, _) => { if (Directory.Exists(Home)) Directory.Delete(Home, true); };
        }

        public readonly ScriptedPrompter Prompter = new();
        public readonly string Root = Path.Combine(Path.GetTempPath(), "ProjectJobs_" + Guid.NewGuid().ToString("N"));
        private readonly IHost _host;

        public ProjectJobsHost()
        {
            Directory.CreateDirectory(Root);
            _host = AuthenticatorBootstrap.ConfigureAuthenticatorBuilder(BasicBuilder.AddDefaultServices(Host.CreateDefaultBuilder()
                    .ConfigureAppConfiguration(c => c.AddInMemoryCollection(new Dictionary<string, string> { ["AppSettings:AppName"] = "NextDesignerTests_" + Guid.NewGuid().ToString("N") }))), false)
                .ConfigureServices((context, services) =>
                {
                    services.AddLocalization(o => { o.ResourcesPath = "Resources"; });
                    services.AddSingleton<IApplicationService, ApplicationConnector>();
                    services.AddSingleton<INextDesignerGeneratorService, NextDesignerGeneratorSolutionOptimizerServiceAsync>();
                    services.AddSingleton<IDocumentManager, DocumentManager>();
                    services.AddSingleton<RecentProjectService>();
                    services.AddSingleton<SettingsManager>();
                    services.AddSingleton<ISettings, NextDesignerSettings>();
                    services.AddSingleton<IDispatcherService>(_ => null);
                    services.AddTransient<ChannelContainer<SolutionData>>();
                    services.AddTransient<ChannelContainer<Solution>>();
                    services.AddSingleton<SolutionDataService>();
                    services.AddSingleton<ExampleProjectService>();
                    services.AddSingleton<SolutionRepository<Solution>>();
                    services.AddSingleton<SolutionDataRepository<SolutionData>>();
                    services.AddSingleton<IMessagePrompter>(Prompter);
                }).Build();
        }

        public IServiceProvider Services => _host.Services;
        public IApplicationService App => Services.GetRequiredService<IApplicationService>();
        public IDocumentManager Documents => Services.GetRequiredService<IDocumentManager>();
        public string In(params string[] parts) => Path.Combine(Root, Path.Combine(parts));

        public string Write(string name, string content)
        {
            string path = In(name);
            File.WriteAllText(path, content);
            return path;
        }

        public void Dispose()
        {
            _host.Dispose();
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
        }
    }
}
