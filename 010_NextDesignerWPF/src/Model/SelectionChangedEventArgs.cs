/*
 * Event data holding the optional Guid of the selected object.
 */
using System;

namespace NextDesignerWPF.Model
{
    public class SelectionChangedEventArgs:EventArgs
    {
        public Guid? SelectedObjectGuid { get; set; }
    }
}
