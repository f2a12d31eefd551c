/*
 * A text box user control that shows a bracketed preview hint and tracks focus and emptiness for
 * its XAML bindings. Setting PreviewText rewrites PreviewValue as that hint in brackets. Changing
 * TextValue derives BindedPropretyName from whatever the binding on TextValue resolves to. Focus
 * events set IsFocused, which together with TextValue decides IsEmpty, and every notification the
 * control raises is followed by one for IsEmpty.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace UI_WPF.Components
{
    /// <summary>
    /// Interaction logic for TextBoxWithPreview.xaml
    /// </summary>
    public partial class TextBoxWithPreview : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by the focus handlers in the constructor; as a plain field it raises nothing
        /// itself, so those handlers announce it by name.
        /// </summary>
        public bool IsFocused = false;
        private string _bindedPropretyName;

        

        public bool IsEmpty
        {
            get
            {
                // Null and empty text count alike, and a focused box never reports empty:
                // TextValue "" gives true while unfocused and false after GotFocus.
                return (TextValue == null || TextValue == string.Empty) && !IsFocused;
            }
        }

        public string BindedPropretyName
        {
            get
            {
                return _bindedPropretyName;

            }
            set
            {
                // The suffix is always appended, so "Person_Name" is stored as
                // "Person_NamePreview".
                _bindedPropretyName = value + "Preview";
                OnPropertyChanged(nameof(this.BindedPropretyName));
            }
        }

        public string PreviewText
        {
            get { return (string)GetValue(PreviewTextProperty); }
            set { SetValue(PreviewTextProperty, value);  }
        }

        // Using a DependencyProperty as the backing store for PreviewText.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PreviewTextProperty =
            DependencyProperty.Register(
            "PreviewText", 
            typeof(string), 
            typeof(TextBoxWithPreview),
            new FrameworkPropertyMetadata("Preview Init Text",
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnPreviewTextChanged,
                null,
                true,
                UpdateSourceTrigger.PropertyChanged));


        /// <summary>
        /// Runs only on an actual change, so the "Preview Init Text" default never reaches
        /// PreviewValue, which stays null until PreviewText is first set to another value.
        /// </summary>
        private static void OnPreviewTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

             (d as TextBoxWithPreview).PreviewValue = (string)e.NewValue;
        }
        

        public string TextValue
        {
            get { return (string)GetValue(TextValueProperty); }
            set { SetValue(TextValueProperty, value); }
        }

        // Using a DependencyProperty as the backing store for TextValue.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TextValueProperty =
            DependencyProperty.Register(
            "TextValue",
            typeof(string),
            typeof(TextBoxWithPreview),
            new FrameworkPropertyMetadata("Preview Init Text",
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnTextValueChanged,
                null,
                true,
                UpdateSourceTrigger.PropertyChanged));


        private static void OnTextValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            TextBoxWithPreview control = d as TextBoxWithPreview;
            // With no binding on TextValue this is null, and the null-conditional chain below
            // yields nulls.
            BindingExpression binding = BindingOperations.GetBindingExpression(control, TextValueProperty);
            object BindedObject = binding?.ResolvedSource;
            
            // Joins the source type name, an underscore and the source property name: a Person
            // source bound on Name gives "Person_Name", while no binding gives "_" and so
            // "_Preview".
            control.BindedPropretyName = BindedObject?.GetType().Name + "_" + binding?.ResolvedSourcePropertyName;
            // The name passed is this callback's own name; OnPropertyChanged then adds IsEmpty, so
            // IsEmpty bindings see the new text.
            control.OnPropertyChanged(nameof(OnTextValueChanged));

        }


        /// <summary>
        /// Starts true but the constructor sets it to false, and setting it raises no notification.
        /// </summary>
        private bool _previewTextActive = true;
        public bool PreviewTextActive
        {
            get
            {
                if (_previewTextActive) {
                    return true;
                } else
                {
                    return false;
                }
            }
            set { _previewTextActive = value; }
        }



        /// <summary>
        /// Constructor for the Component.
        /// </summary>
        public TextBoxWithPreview()
        {
            InitializeComponent();
            _previewTextActive = false;
            // Because "" differs from the default, this runs OnTextValueChanged before any binding
            // exists and sets BindedPropretyName to "_Preview".
            this.TextValue = "";
            // GotFocus and LostFocus bubble, so focus moving onto or off any element inside the
            // control also toggles IsFocused.
            this.GotFocus += (object source, RoutedEventArgs e) =>
            {
                this.IsFocused = true;
                this.OnPropertyChanged("IsFocused");
                this.OnPropertyChanged(nameof(IsEmpty));
            };
            this.LostFocus += (object source, RoutedEventArgs e) => {
                this.IsFocused = false;
                this.OnPropertyChanged("IsFocused");
                this.OnPropertyChanged(nameof(IsEmpty));
            };
        }

        /// <summary>
        /// Override of the OnInitialized Method.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
        }

        #region Property changed implement
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Property to get or set the value that sets the Preview Value for the TextBox
        /// </summary>
        public string PreviewValue
        {
            get
            {
                return this.previewValue;
            }
            set
            {
                // Brackets are added on every set, so "Name" becomes "[Name]" and null becomes
                // "[]".
                this.previewValue = "[" + value + "]";
                this.OnPropertyChanged(nameof(this.PreviewValue));
            }
        }
        private string previewValue;

        /// <summary>
        /// PropertyChanged Event for the TextBox
        /// </summary>
        /// <param name="propertyName"></param>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no name given, CallerMemberName supplies the caller's member name.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.IsEmpty)));
        }
        #endregion


    }
}
