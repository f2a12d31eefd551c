/*
 * Viewport event data carrying an optional Guid, which is null unless set.
 */
using System;

namespace NextDesignerWPF.Model
{
    public class ViewPortEvent : EventArgs
    {

        public Guid? Guid { get; set; } = null;
    }
}
