/*
 * Extends WrapPanel so that, after each arrange pass, every visible child holds an ItemLocation in
 * an attached property and is told to refresh it. A child's location is created on the first pass
 * in which it is visible and reused after that. The work for each child is queued to the
 * dispatcher, so it runs after ArrangeOverride has returned and the positions have been applied.
 */
using PresentationControls;
using System;
using System.ComponentModel.Design;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace NextDesignerWPF.Components
{
    public class WrapPaneEx : WrapPanel  
    {
        /// <summary>
        /// The default of null is what GetItemLocation reports for a child that has no location
        /// yet.
        /// </summary>
        public static readonly DependencyProperty ItemLocationProperty =
            DependencyProperty.RegisterAttached(
                "ItemLocation",                      //just a name
                typeof(ItemLocation),                //type of property
                typeof(WrapPaneEx),                //owner type
                new PropertyMetadata(null) //just use this
            );

        protected override Size ArrangeOverride(Size finalSize)
        {
            var result = base.ArrangeOverride(finalSize);

            foreach (UIElement fe in Children)
            {
                // Queued on the UI thread's dispatcher; dependency property reads and writes go
                // through the Get/Set helpers, which run inline there.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Visibility is checked when the queued callback runs, not at arrange time.
                    // Each iteration captures its own fe, so every callback sees its own child.
                    if (fe.Visibility == Visibility.Visible)
                    {
                        var loc = GetItemLocation(fe);
                        if (loc == null)
                        {
                            loc = new ItemLocation(this, fe);
                            SetItemLocation(fe, loc);
                        }

                        loc.OnLocationPropertyChanged();
                    }
                }));
            }

            return result;
        }

        public ItemLocation GetItemLocation(DependencyObject obj)
        {
           // When called from another thread, this blocks until the UI thread has performed the
           // read.
           return this.Dispatcher.Invoke(() =>
           {
               return (ItemLocation) obj.GetValue(ItemLocationProperty);
           });
        }

        public void SetItemLocation(DependencyObject obj, ItemLocation value)
        {
            this.Dispatcher.Invoke(() =>
           {
               obj.SetValue(ItemLocationProperty, value);
           });
        }
    }
}
