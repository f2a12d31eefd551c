/*
 * Wraps an inner PasswordBox and keeps it in step with a two-way bindable Password dependency
 * property, and runs Command when Return is pressed. Text typed in the inner box flows out through
 * OnPasswordChanged. Values set from a binding flow in through PasswordPropertyChanged and
 * UpdatePassword, and _isPasswordChanging stops the round trip. The control also raises
 * PropertyChanged for IsEmpty, IsFocused and BindedPropretyName.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace NextDesignerWPF.Components
{
    /// <summary>
    /// Interaction logic for PasswordBoxWithPreview.xaml
    /// </summary>
    public partial class PasswordBoxWithPreview : UserControl, INotifyPropertyChanged
    {
        public bool IsFocused;
        public bool IsEmpty
        {
            // True only for a null or empty password while the control is unfocused.
            get { return (this.Password == null || this.Password == string.Empty) && !IsFocused; }
        }
        string _bindedPropretyName;
        public string BindedPropretyName
        {
            get { return _bindedPropretyName; }
            // The setter appends "Preview", so the constructor's value becomes
            // "UserData_PasswordPreview".
            set { _bindedPropretyName = value + "Preview"; OnPropertyChanged(); }
        }
        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        static void PasswordPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is PasswordBoxWithPreview control)
            {
                control.UpdatePassword();
                // Builds the name from the binding's source type and property. With no binding,
                // both parts are null and the result is "_Preview".
                var exp = BindingOperations.GetBindingExpression(sender, PasswordProperty);
                var p = exp?.ResolvedSource;
                ((PasswordBoxWithPreview)sender).BindedPropretyName = p?.GetType().Name + "_" + exp?.ResolvedSourcePropertyName;
                ((PasswordBoxWithPreview)sender).OnPropertyChanged();
            }
        }

        [Category("Action")]
        [Localizability(LocalizationCategory.NeverLocalize)] // Cannot be localized.    
        [Bindable(true)]
        public System.Windows.Input.ICommand Command
        {
            get { return (System.Windows.Input.ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public PasswordBoxWithPreview()
        {
            InitializeComponent();
            BindedPropretyName = "UserData_Password";
            Password = "";
            // Focus changes re-raise IsEmpty because it depends on IsFocused.
            GotFocus += (source, e) => { IsFocused = true; OnPropertyChanged("IsFocused"); OnPropertyChanged("IsEmpty"); };
            LostFocus += (source, e) => { IsFocused = false; OnPropertyChanged("IsFocused"); OnPropertyChanged("IsEmpty"); };
            Initialized += (source, e) => { OnPropertyChanged(); };
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Return runs Command with a null parameter, if a command is set.
            if (e.Key == Key.Return)
                Command?.Execute(null);
        }
        protected override void OnInitialized(EventArgs e)
        {
            OnPropertyChanged();
            base.OnInitialized(e);
        }
        /// <summary>
        /// Copies the inner box's text out to Password. The flag set around the assignment makes
        /// UpdatePassword skip writing the same text back into the box mid-edit.
        /// </summary>
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (sender is PasswordBox passwordBox)
            {
                _isPasswordChanging = true;
                this.Password = passwordBox.Password;
                OnPropertyChanged("BindedPropretyName");
                _isPasswordChanging = false;
            }

            OnPropertyChanged();
        }


        /// <summary>
        /// True only during OnPasswordChanged's assignment to Password.
        /// </summary>
        private bool _isPasswordChanging;

        private void UpdatePassword()
        {
            if (!_isPasswordChanging)
                passwordBox.Password = Password;
        }

        public void EnterKeyCommand()
        {

        }

        /// <summary>
        /// Each call raises the given name and then IsEmpty. With no argument, the name is the
        /// calling member's name.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsEmpty"));
        }

        /// <summary>
        /// Binds two-way by default with UpdateSourceTrigger.PropertyChanged, so every keystroke
        /// reaches the source. Each change runs PasswordPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty =
       DependencyProperty.Register(
           name: nameof(Password),
           propertyType: typeof(string),
           ownerType: typeof(PasswordBoxWithPreview),
           typeMetadata: new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(PasswordPropertyChanged), null, false, UpdateSourceTrigger.PropertyChanged));
        /// <summary>
        /// A plain ICommand property with no change callback; it is read only when Return is
        /// pressed.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(UserControl));
    }
}
