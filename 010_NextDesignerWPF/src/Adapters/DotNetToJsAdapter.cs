/*
 * Forwards actions from the .NET side to one web viewport: it listens on the shared messenger for
 * MessageJsAction messages and passes each message's type and text to that viewport's
 * ExecuteAction. Messages are matched to a viewport by comparing their ComponentId with the
 * viewport's ControlId.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using NextDesignerConnector.DataModels;
using NextDesignerWPF.Components.ThreeJsViewport;
using System;

namespace NextDesignerWPF.Adapters
{
    public class DotNetToJsAdapter : ObservableRecipient, IRecipient<MessageJsAction>
    {
        private readonly Web2ViewUserControl _viewport;

        public DotNetToJsAdapter(Web2ViewUserControl viewport, IMessenger messenger) : base(messenger)
        {
            _viewport = viewport;
            // Setting IsActive to true makes ObservableRecipient register this object for
            // MessageJsAction on the messenger; until then Receive is never called.
            IsActive = true;
        }

        public async void Receive(MessageJsAction message)
        {
            var componentId = _viewport.ControlId;

            // Each adapter acts only on messages addressed to its own viewport, so messages for
            // other viewports return here without effect.
            if (message.ComponentId != componentId)
            {
                return;
            }

            if (_viewport != null)
            {
                try
                {
                    await _viewport.ExecuteAction(message.Type, message.Message);
                }
                catch (Exception ex)
                {
                    // A failed send is reported here; escaping this async void handler, it
                    // would end the process, so it is logged.
                    System.Diagnostics.Trace.TraceError(
                        $"{nameof(DotNetToJsAdapter)}: '{message.Type}' not delivered to {componentId}: {ex.Message}");
                }
            }
        }
    }
}
