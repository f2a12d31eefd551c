/*
 * Exposes a TreeView's selection as a bindable dependency property through an attached behavior.
 * When the tree's selection changes, the handler copies the new item into SelectedItem. When
 * SelectedItem is set from outside, the change callback marks the value as selected. The tree's
 * event handler is hooked in OnAttached and removed in OnDetaching.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace NextDesignerWPF.Components
{
    public class BindableSelectedItemBehavior : Behavior<TreeView>
    {
        #region SelectedItem Property

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem",
            typeof(object),
            typeof(BindableSelectedItemBehavior),
            new UIPropertyMetadata(null, OnSelectedItemChanged));

        /// <summary>
        /// The value is cast with as, so null and anything that is not a TreeViewItem container are
        /// ignored. Setting IsSelected on a container raises the tree's SelectedItemChanged, which
        /// leads back into OnTreeViewSelectedItemChanged.
        /// </summary>
        private static void OnSelectedItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var item = e.NewValue as TreeViewItem;

            if (item != null)
                item.SetValue(TreeViewItem.IsSelectedProperty, true);
        }

        #endregion

        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.SelectedItemChanged += OnTreeViewSelectedItemChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // AssociatedObject may already be null while detaching, so the unsubscribe is guarded.
            if (this.AssociatedObject != null)
            {

                this.AssociatedObject.SelectedItemChanged -=
                    OnTreeViewSelectedItemChanged;
            }
                
        }

        private void OnTreeViewSelectedItemChanged(object sender,
            RoutedPropertyChangedEventArgs<object> e)
        {
            this.SelectedItem = e.NewValue;
        }
    }
}
