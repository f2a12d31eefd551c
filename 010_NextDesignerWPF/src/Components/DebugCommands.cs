/*
 * Holds a shared command whose action does nothing, for use in bindings.
 */
using CommunityToolkit.Mvvm.Input;

namespace NextDesignerWPF.Components
{
    public static class DebugCommands
    {
        public static readonly IRelayCommand AlwaysTrue = new RelayCommand(() => { });
    }
}
