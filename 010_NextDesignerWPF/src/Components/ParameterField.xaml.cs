/*
 * A user control that shows one named parameter with its value and a unit suffix, each exposed as
 * a dependency property for binding from XAML. The CLR properties only forward to GetValue and
 * SetValue.
 */
using System.Windows;
using System.Windows.Controls;

namespace NextDesignerWPF.Components
{
    public partial class ParameterField : UserControl
    {
        public string UnitSuffix
        {
            get { return (string)GetValue(UnitSuffixProperty); }
            set { SetValue(UnitSuffixProperty, value); }
        }
        public object ParameterValue
        {
            get { return GetValue(ParameterValueProperty); }
            set { SetValue(ParameterValueProperty, value); }
        }
        public string ParameterName
        {
            get { return (string)GetValue(ParameterNameProperty); }
            set { SetValue(ParameterNameProperty, value); }
        }

        public static readonly DependencyProperty UnitSuffixProperty =
        DependencyProperty.Register(
            name: nameof(UnitSuffix),
            propertyType: typeof(string),
            ownerType: typeof(ParameterField),
            typeMetadata: new PropertyMetadata(string.Empty));
        /// <summary>
        /// Typed as object with a null default, so values of any type can be bound. It uses plain
        /// PropertyMetadata, so a binding is not two-way unless it asks for TwoWay.
        /// </summary>
        public static readonly DependencyProperty ParameterValueProperty =
        DependencyProperty.Register(
            name: nameof(ParameterValue),
            propertyType: typeof(object),
            ownerType: typeof(ParameterField),
            typeMetadata: new PropertyMetadata(null));
        public static readonly DependencyProperty ParameterNameProperty =
        DependencyProperty.Register(
            name: nameof(ParameterName),
            propertyType: typeof(string),
            ownerType: typeof(ParameterField),
            typeMetadata: new PropertyMetadata(string.Empty));
        /// <summary>
        /// InitializeComponent loads the XAML that displays these three properties.
        /// </summary>
        public ParameterField()
        {
            InitializeComponent();
        }
    }
}
