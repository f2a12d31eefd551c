/*
 * Wraps an inner PasswordBox so its text can be bound through the two-way Password dependency
 * property, which updates its source on every change. Edits in the inner box flow out through
 * OnPasswordChanged, while values set from the binding flow in through PasswordPropertyChanged and
 * UpdatePassword. The _isPasswordChanging flag keeps the two directions from feeding each other.
 * IsEmpty and BindedPropretyName are plain notified properties, and the Return key runs the bound
 * Command.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace UI_WPF.Components;

/// <summary>
///     Interaction logic for PasswordBoxWithPreview.xaml
/// </summary>
public partial class PasswordBoxWithPreview : INotifyPropertyChanged
{
    public static readonly DependencyProperty PasswordProperty =
        DependencyProperty.Register(
            "Password",
            typeof(string),
            typeof(PasswordBoxWithPreview),
            new FrameworkPropertyMetadata(string.Empty,FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PasswordPropertyChanged,null,false, UpdateSourceTrigger.PropertyChanged ));

    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register(
            "Command",
            typeof(ICommand),
            typeof(UserControl));

    /// <summary>
    /// A plain field, so the focus handlers raise its change notification by hand.
    /// </summary>
    public bool IsFocused = false;

    private bool _isPasswordChanging;
    /// <summary>
    /// Always holds the given name with Preview appended; for example, the constructor's
    /// UserData_Password is stored as UserData_PasswordPreview.
    /// </summary>
    private string _bindedPropretyName;

    public PasswordBoxWithPreview()
    {
        InitializeComponent();
        BindedPropretyName = "UserData_Password";
        Password = "";
        GotFocus += (source, e) =>
        {

            IsFocused = true;
            OnPropertyChanged(nameof(IsFocused));
            OnPropertyChanged(nameof(IsEmpty));
        };
        LostFocus += (source, e) =>
        {
            IsFocused = false;
            OnPropertyChanged(nameof(IsFocused));
            OnPropertyChanged(nameof(IsEmpty));
        };

        Initialized += (source, e) =>
        {
            OnPropertyChanged();
        };
    }

    public bool IsEmpty
    {
        // True only when the text is null or empty and the control lacks focus, so an empty but
        // focused box is not reported as empty.
        get { return (Password == null || Password == string.Empty) && !IsFocused; }
    }

    public string BindedPropretyName
    {
        get
        {
            return _bindedPropretyName;
        }
        set
        {
            _bindedPropretyName = value + "Preview";
            OnPropertyChanged();
        }
    }
    
    public string Password
    {
        get => (string)GetValue(PasswordProperty);
        set => SetValue(PasswordProperty, value);
    }

    private static void PasswordPropertyChanged(DependencyObject sender,
        DependencyPropertyChangedEventArgs e)
    {
        if (sender is PasswordBoxWithPreview passwordBoxWithPreview)
        {
            passwordBoxWithPreview.UpdatePassword();
            var expression = BindingOperations.GetBindingExpression(sender, PasswordProperty);
            // The name is built from the binding's source type and source property. A source of
            // type UserData bound by Password gives UserData_Password, stored as
            // UserData_PasswordPreview. With no binding, both parts are null and the stored result
            // is _Preview.
            var bindedProperty = expression?.ResolvedSource;
            (sender as PasswordBoxWithPreview).BindedPropretyName = bindedProperty?.GetType().Name+"_" + expression?.ResolvedSourcePropertyName;
            (sender as PasswordBoxWithPreview).OnPropertyChanged(nameof(PasswordPropertyChanged));
        }
           
    }

    #region Command & HotKeys

    [Bindable(true)]
    [Category("Action")]
    [Localizability(LocalizationCategory.NeverLocalize)]
    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        // Base handling runs first; Return then executes the command with a null parameter, and
        // nothing happens if no command is bound.
        if (e.Key == Key.Return) Command?.Execute(null);
    }

    protected override void OnInitialized(EventArgs e)
    {
        OnPropertyChanged("OnInitialized");
        base.OnInitialized(e);
    }

    #endregion

    #region Tap Bubble Events

    private void OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        var passwordBox = sender as PasswordBox;
        // The flag is raised around the assignment so the property-changed callback skips writing
        // the same text back into the inner box.
        _isPasswordChanging = true;
        Password = passwordBox.Password;
        OnPropertyChanged(nameof(BindedPropretyName));
        _isPasswordChanging = false;
        OnPropertyChanged("OnPasswordChanged");
    }

    #endregion

    #region Inhereted Classes

    private void UpdatePassword()
    {
        if (!_isPasswordChanging) passwordBox.Password = Password;
    }

    #endregion


    public void EnterKeyCommand()
    {
    }


    #region Implementations

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        // Every notification, whatever name it carries, is followed by one for IsEmpty, so
        // bindings to IsEmpty re-read it after any change.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEmpty)));
    }

    #endregion
}
