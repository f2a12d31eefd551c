using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace NextDesignerWPF.Components.ThreeJsViewport
{
    /// <summary>
    /// UserControl für einen eingebetteten Chromium-Browser (WebView2) mit Three.js-Rendering.
    /// 
    /// Diese Klasse stellt die Brücke zwischen der WPF-Desktopanwendung (C#) und dem eingebetteten
    /// Webinhalt dar. Die Verantwortlichkeiten umfassen:
    /// - Bidirektionale Kommunikation über PostWebMessageAsJson und ExecuteScriptAsync
    /// - Ausführung der WebView2-Aufrufe über den UI-Dispatcher
    /// </summary>
    public partial class Web2ViewUserControl : UserControl
    {
        /// <summary>
        /// Gibt die WebView2-Instanz zurück, die in diesem Control eingebettet ist.
        /// Öffentliche Eigenschaft für externen Zugriff auf den Browser.
        /// </summary>
        public Microsoft.Web.WebView2.Wpf.WebView2 WebView => this.WebViewControl;

        /// <summary>
        /// Eindeutige ID für jede Instanz dieses Controls.
        /// Wird beim Erzeugen der Instanz generiert - erleichtert Debugging und Logging.
        /// </summary>
        public Guid ControlId { get; } = Guid.NewGuid();

        /// <summary>
        /// Konstruktor: Initialisiert die XAML-Komponenten.
        /// </summary>
        public Web2ViewUserControl()
        {
            // Creates the WebViewControl field from the XAML; WebView returns null until this
            // runs, and CoreWebView2 stays null until the core is initialized elsewhere.
            InitializeComponent();
        }

        /// <summary>
        /// Sendet eine Nachricht aus Action und Payload an JavaScript.
        /// Nutzt den WebView2-eigenen Nachrichtenaustausch (PostWebMessageAsJson).
        /// 
        /// Das Json-Format wird zwischen C# und JavaScript über die Felder "action" und "payload"
        /// vereinbart. Dies ermöglicht Erweiterbarkeit für zukünftige Aktionen.
        /// </summary>
        /// <param name="action">Der Aktionsname.</param>
        /// <param name="payload">Die Nutzdaten.</param>
        public async Task ExecuteAction(string action, string payload)
        {
            {
                // Dispatcher.InvokeAsync with an async lambda returns once the lambda reaches its
                // first await, so the inner task it yields is awaited as well.
                await await Dispatcher.InvokeAsync(async () =>
                {
                    // Payload is serialized as a JSON string, so structured data arrives in
                    // JavaScript as text inside the "payload" field and must be parsed there a
                    // second time.
                    var jsonData = System.Text.Json.JsonSerializer.Serialize(new { action, payload });
                    // CoreWebView2 is null until EnsureCoreWebView2Async has completed, so calling
                    // this before initialization throws a NullReferenceException.
                    WebView.CoreWebView2.PostWebMessageAsJson(jsonData);
                });
            }
        }

        /// <summary>
        /// Führt allgemeinen JavaScript-Code im WebView2-Control aus.
        /// 
        /// Im Gegensatz zu ExecuteAction, das strukturierte Nachrichten sendet,
        /// erlaubt diese Methode die direkte Ausführung von beliebigem JavaScript-Code.
        /// Dies ist nützlich für dynamische Three.js-Updates oder Debugging.
        /// </summary>
        /// <param name="script">Der auszuführende JavaScript-Code als String.</param>
        public async Task ExecuteScript(string script)
        {
            {
                // The script's own task is awaited inside the lambda; with InvokeAsync over an
                // async lambda the inner task is awaited too, so the caller waits for the script.
                await await Dispatcher.InvokeAsync(async () =>
                {
                    // The script's result value is discarded; script errors and return values
                    // never reach the caller.
                    await WebView.CoreWebView2.ExecuteScriptAsync(script);
                });
            }
        }
    }
}
