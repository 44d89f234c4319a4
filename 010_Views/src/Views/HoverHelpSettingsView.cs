/*
 * Keeps two radio buttons in step with the workflow editor's hover-behaviour setting: LoadSetting
 * reads the configured mode into the buttons, and each button click writes the checked mode
 * straight back to configuration.
 */
using System.Windows;
using System.Windows.Controls;

namespace Views;

internal sealed partial class HoverHelpSettingsView : UserControl
{

    public HoverHelpSettingsView()
    {
        InitializeComponent();
    }

    void RadioButtonHoverHelp_Button_OnClick(object sender, RoutedEventArgs e)
    {
        SaveSetting();
    }

    void RadioButtonHoverHelp_Action_OnClick(object sender, RoutedEventArgs e)
    {
        SaveSetting();
    }


    public void LoadSetting() // public so we can explicity reload if cancel pressed
    {
        SetSelectedMode(Morph.Global.Configuration.WorkflowEditorConfiguration.GetHoverBehaviourMode());
    }

    public void SaveSetting()
    {
        Morph.Global.Configuration.WorkflowEditorConfiguration.SetHoverBehaviourMode(GetSelectedMode());
    }

    public HoverMode GetSelectedMode()
    {
        // Only the action button is tested, so the result is HoverHelpButton whenever it is
        // unchecked, even if neither button is checked.
        if (_radioButtonHoverHelp_Action.IsChecked.GetValueOrDefault())
            return HoverMode.HoverAction;

        return HoverMode.HoverHelpButton;
    }

    public void SetSelectedMode(HoverMode mode)
    {
        switch (mode)
        {
            case HoverMode.HoverAction:
                _radioButtonHoverHelp_Action.IsChecked =  true;
                break;
            // Any mode other than HoverAction checks the help-button option.
            default:
                _radioButtonHoverHelp_Button.IsChecked =  true;
                break;
        }
    }

}
