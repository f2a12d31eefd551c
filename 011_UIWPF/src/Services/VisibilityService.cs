/*
 * Holds one process-wide user mode and tells listeners when it changes. The setter raises
 * VisibilityChanged only when the value differs, and IsParameterVisable compares a required mode
 * with the current one.
 */
using NextDesignerElements.Enums;
using System;

namespace UI_WPF.Services
{
    public static class VisibilityService
    {
        /// <summary>
        /// Holds default(UserMode) until it is first assigned.
        /// </summary>
        private static UserMode _currentVisiblityState;

        /// <summary>
        /// Because the event is static, it keeps each subscriber alive until that subscriber
        /// unsubscribes.
        /// </summary>
        public static event EventHandler VisibilityChanged;

        public static UserMode CurrentVisiblityState
        {
            get
            {
                return _currentVisiblityState;
            }

            set
            {
                if (_currentVisiblityState != value)
                {
                    _currentVisiblityState = value;
                    OnVisibilityChanged();
                }
            }
        }

        /// <summary>
        /// Levels nest: Developer sees Developer, Basic and PublicMode items; Basic sees
        /// Basic and PublicMode; any other mode sees only its own level.
        /// </summary>
        public static bool IsParameterVisable(UserMode state)
        {
            if (CurrentVisiblityState == state) { return true; }
            if (CurrentVisiblityState == UserMode.Basic && state == UserMode.PublicMode) { return true; }
            if (CurrentVisiblityState == UserMode.Developer && state == UserMode.PublicMode) { return true; }
            if (CurrentVisiblityState == UserMode.Developer && state == UserMode.Basic) { return true; }
            if (CurrentVisiblityState == UserMode.Developer && state == UserMode.Developer) { return true; }
            return false; 
        }

        /// <summary>
        /// This method is public, so calling it directly raises the event even when nothing has
        /// changed.
        /// </summary>
        public static void OnVisibilityChanged()
        {
            // The sender is the boxed current UserMode, not a service instance.
            VisibilityChanged?.Invoke(CurrentVisiblityState, EventArgs.Empty);
        }
    }
}
