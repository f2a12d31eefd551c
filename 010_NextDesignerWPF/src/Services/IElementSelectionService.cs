/*
 * Contract for tracking a single current ISelectable and its Guid, handling new input, clearing
 * the selection, and raising Changed for listeners.
 */
using NextDesignerConnector.Interfaces;
using System;

namespace NextDesignerWPF.Services
{
     public interface IElementSelectionService
     {
          event EventHandler Changed;
          ISelectable Current { get; set; }
          Guid CurrentGuid { get; }
          void Handle(ISelectable input);
          void UnSelect();
          void OnChanged();
     }
}
