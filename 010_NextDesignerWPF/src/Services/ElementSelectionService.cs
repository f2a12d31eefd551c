/*
 * Holds the one currently selected ISelectable and raises Changed whenever it is replaced by a
 * different instance, with the new selection as sender. Handle selects an item, and UnSelect
 * clears the selection to null, which raises Changed with a null sender.
 */
using System;
using NextDesignerConnector.Interfaces;

namespace NextDesignerWPF.Services
{
    public class ElementSelectionService : IElementSelectionService
    {

        private ISelectable _current;
        public event EventHandler Changed;
        public ISelectable Current
        {
            get { return _current; }
            set
            {
                if (_current != value)
                {
                    _current = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Throws NullReferenceException when nothing is selected.
        /// </summary>
        public Guid CurrentGuid => Current.Guid;

        public void Handle(ISelectable input)
        {
            Current = input;
        }

        public void UnSelect()
        {
            Current = null;
        }

        public void OnChanged()
        {
            Changed?.Invoke(Current, EventArgs.Empty);
        }
    }
}
