namespace UI_WPF.Components;

/// <summary>
/// Interaction logic for DataGoemetryInputComponent.xaml
/// </summary>
public partial class DataGoemetryInputComponent
{
    public DataGoemetryInputComponent()
    {
        // Loads the XAML markup, which declares no content, so the control starts empty.
        InitializeComponent();
    }

   
}
