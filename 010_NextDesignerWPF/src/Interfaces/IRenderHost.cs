/*
 * Abstracts a render host whose only member is a WPF SizeChanged event.
 */
using System;
using System.Windows;

namespace NextDesignerWPF.Interfaces
{
     public interface IRenderHost
     {
          event EventHandler<SizeChangedEventArgs> SizeChanged;
     }
}
