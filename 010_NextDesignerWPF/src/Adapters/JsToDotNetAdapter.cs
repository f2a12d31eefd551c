/*
 * Carries messages from the page in a WebView2 control back into .NET. The constructor attaches a
 * handler to the WebView's WebMessageReceived event. That handler reads each message as JSON,
 * takes its "type" and optional "payload", and sends them on the messenger as a
 * MessageFromJsAction. Dispose detaches the handler again.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.VisualBasic;
using Microsoft.Web.WebView2.Core;
using NextDesignerConnector.DataModels;
using NextDesignerWPF.Components.ThreeJsViewport;
using System;
using System.Text.Json;

namespace NextDesignerWPF.Adapters
{
    public class JsToDotNetAdapter : IDisposable
    {
        #region Variables
        private Web2ViewUserControl _viewport;
        private readonly IMessenger _messenger;
        #endregion

        #region Constructors
        public JsToDotNetAdapter(Web2ViewUserControl viewport, IMessenger messenger)
        {
            _viewport = viewport;
            _messenger = messenger;

            // The WebView's CoreWebView2 must already exist when this adapter is built, because
            // the handler is attached straight away.
            _viewport.WebView.CoreWebView2.WebMessageReceived += WebMessageReceived;
            _viewport.Initialized += OnInitlized;
        }

        private void OnInitlized(object sender, EventArgs e)
        {

        }
        #endregion

        #region Functions

        /// <summary>
        /// For example, {"type":"SELECTION_CHANGED","payload":{"id":1}} is sent as type
        /// SELECTION_CHANGED with the payload text {"id":1}. A message with no "type" property, or
        /// one that is not a JSON object, throws inside the try block and is dropped by the empty
        /// catch.
        /// </summary>
        private void WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                // 将 JSON 反序列化为 JsonElement
                var dynamicObject = JsonSerializer.Deserialize<JsonElement>(e.WebMessageAsJson);

                // 获取 type
                string type = dynamicObject.GetProperty("type").GetString();

                // 获取 payload
                JsonElement? payload = dynamicObject.TryGetProperty("payload", out JsonElement p) ? p : null;

                // GetString returns null when "type" is JSON null, so such messages are not sent.
                if (type != null)
                {
                    // An absent payload is a null nullable, and its ToString gives an empty
                    // string; an object payload gives its raw JSON text.
                    _messenger.Send(new MessageFromJsAction(type, payload.ToString()));
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        public void Dispose()
        {
            _viewport.WebView.CoreWebView2.WebMessageReceived -= WebMessageReceived;
        }
    }
}
