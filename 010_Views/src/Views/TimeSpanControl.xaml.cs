/*
 * An hour and minute picker. When the current culture uses time designators, it shows a 12-hour
 * clock with an AM/PM box; otherwise it shows a 24-hour clock. GetHour24 and SetHour24 convert
 * between the 24-hour value callers use and what the selectors show. Minutes are offered in
 * five-minute steps as formatted strings.
 */
using System.Windows;
using System.Windows.Controls;
using Convert = System.Convert;

namespace Views;

internal sealed class TimeOfDayPicker : UserControl, System.Windows.Markup.IComponentConnector
{
    private bool useAmPm;

    internal GroupedComboBox hourSelector;

    internal GroupedComboBox minuteSelector;

    internal GroupedComboBox amPmSelector;

    private bool contentLoaded;

    public TimeOfDayPicker()
    {
        InitializeComponent();
        useAmPm = Morph.CSContracts.Util.HelperUtil.IsAmPmTimeDesignatorInUse();
        // The hour list holds int values from IntList(1, 12, 1) in 12-hour mode or IntList(0, 23,
        // 1) otherwise; GetHour24 casts SelectedItem straight to int.
        hourSelector.ItemsSource = useAmPm ? Morph.CSContracts.Util.CollectionUtil.IntList(1, 12, 1) : Morph.CSContracts.Util.CollectionUtil.IntList(0, 23, 1);
        ((global::System.Windows.Controls.ItemsControl)minuteSelector).ItemsSource = (global::System.Collections.IEnumerable)((global::System.Collections.Generic.IEnumerable<int>)(object)Morph.CSContracts.Util.CollectionUtil.IntList(0, 55, 5)).Select<int, string>((global::System.Func<int, string>)((int b) => b.ToString(ResourceStrings.ResolveString(548570490))));
        hourSelector.SelectedIndex = 0;
        minuteSelector.SelectedIndex = 0;
        amPmSelector.SelectedIndex = 0;
        // The AM/PM box is shown only in 12-hour mode; index 0 is read as AM and index 1 as PM.
        Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(useAmPm, new UIElement[]
{
    amPmSelector
});
    }
    
    public int GetHour24()
	{
		int num = (int)hourSelector.SelectedItem;
		if (useAmPm)
		{
			// Index 0 is AM: 12 AM becomes 0 and other AM hours stay as they are. For PM, hours
			// below 12 gain 12, so 3 PM gives 15 and 12 PM stays 12.
			if (amPmSelector.SelectedIndex == 0)
			{
				if (num == 12)
				{
					num = 0;
				}
			}
			else if (num < 12)
			{
				num += 12;
			}
			return num;
		}
		return (int)hourSelector.SelectedItem;
	}
	
	public void SetHour24(int b)
	{
        if (useAmPm)
        {
            // Midnight shows as 12 AM.
            if (b == 0)
            {
                hourSelector.SelectedItem = 12;
                amPmSelector.SelectedIndex = 0;
                return;
            }

            if (b >= 12)
            {
                // Hours 13 to 23 drop 12, so 15 shows as 3 PM, while noon stays 12 PM.
                hourSelector.SelectedItem = b > 12 ? b - 12 : b;
                amPmSelector.SelectedIndex = 1;
                return;
            }

            hourSelector.SelectedItem = b;
            amPmSelector.SelectedIndex = 0;
            return;
        }

        // In 24-hour mode the hour is selected directly.
        hourSelector.SelectedItem = (int?)b;
    }
	
    public int GetMinute()
	{
		// Parses the selected minute string back to an int.
		return System.Convert.ToInt32(minuteSelector.SelectedItem);
	}
	
    public void SetMinute(int b)
	{
		((global::System.Windows.Controls.Primitives.Selector)minuteSelector).SelectedItem = b.ToString(ResourceStrings.ResolveString(548570490));
	}

    [global::System.Diagnostics.DebuggerNonUserCode, global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
    public void InitializeComponent()
    {
        if (contentLoaded)
        {
            return;
        }

        contentLoaded = true;
        Uri b = new Uri(ResourceStrings.ResolveString(548570481), UriKind.Relative);
        Application.LoadComponent(this, b);
    }

    [global::System.Diagnostics.DebuggerNonUserCode, global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
    internal Delegate CreateEventDelegate(Type b, string d)
    {
        return Delegate.CreateDelegate(b, this, d);
    }

    [global::System.Diagnostics.DebuggerNonUserCode, global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    void global::System.Windows.Markup.IComponentConnector.Connect(int b, object d)
    {
        switch (b)
        {
            case 1:
                this.hourSelector = (GroupedComboBox) d;
                break;
            case 2:
                this.minuteSelector = (GroupedComboBox) d;
                break;
            case 3:
                this.amPmSelector = (GroupedComboBox) d;
                break;
            default:
                this.contentLoaded = true;
                break;
        }
    }
}
