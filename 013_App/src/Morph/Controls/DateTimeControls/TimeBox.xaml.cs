/*
 * Lets the user pick an hour and a minute from combo boxes and exposes them as 24-hour values.
 * When the AM/PM designator is in use, the hour list is 12-hour, a third combo box supplies AM or
 * PM, and Hour converts between the two clocks in both directions. Otherwise the hour list is
 * 24-hour and the AM/PM box is ignored. Minutes are held as two-digit strings and converted on
 * every read and write.
 */
using System;
using System.Windows.Controls;
using System.Linq;
using Morph.CSContracts.Util;

namespace Morph.Controls.DateTimeControls
{
    /// <summary>
    /// Interaction logic for TimeBox.xaml
    /// </summary>
    internal partial class TimeBox : UserControl
    {
        private const string MinuteFormat = "00";
        private readonly bool _useAmPmDesignator;

        public TimeBox()
        {
            InitializeComponent();
            // Read once at construction, so the clock mode stays fixed for the control's lifetime.
            _useAmPmDesignator = HelperUtil.IsAmPmTimeDesignatorInUse();

            if(_useAmPmDesignator)
            {
                cboHour.ItemsSource = CollectionUtil.IntList(1, 12, 1);
            }
            else
            {
                cboHour.ItemsSource = CollectionUtil.IntList(0, 23, 1);
            }

            // Minute items are strings rather than ints, which is why Minute converts in both
            // directions.
            cboMinute.ItemsSource = CollectionUtil.IntList(0, 55, 5).Select(obj => obj.ToString(MinuteFormat));

            // Initialize default values
            cboHour.SelectedIndex = 0;
            cboMinute.SelectedIndex = 0;
            cboAmPm.SelectedIndex = 0;

            WpfUtil.SetVisibility(_useAmPmDesignator, cboAmPm);
        }

        public int Hour
        {
            get
            {
                int x = (int)cboHour.SelectedItem;

                if(_useAmPmDesignator)
                {
                    // Index 0 is AM, where 12 maps to 0 and other hours stay as they are. In PM, 1
                    // to 11 become 13 to 23 while 12 stays 12, so 3 PM gives 15.
                    if(cboAmPm.SelectedIndex == 0) // AM
                    {
                        if(x == 12)
                        {
                            x = 0;
                        }
                    }
                    else if(x < 12)
                    {
                        x += 12;
                    }

                    return x;
                }

                return (int)cboHour.SelectedItem;
            }

            set
            {
                // Maps 0 to 12 AM, 12 to 12 PM and 13 to 23 to 1 to 11 PM. For example, 15 becomes 3 PM. Any
                // other value is selected as is with AM.
                if(_useAmPmDesignator)
                {
                    if(value == 0)
                    {
                        cboHour.SelectedItem = 12;
                        cboAmPm.SelectedIndex = 0;
                    }
                    else if(value > 12)
                    {
                        cboHour.SelectedItem = value - 12;
                        cboAmPm.SelectedIndex = 1;
                    }
                    else
                    {
                        cboHour.SelectedItem = value;
                        cboAmPm.SelectedIndex = value == 12 ? 1 : 0;
                    }
                }
                else
                {
                    cboHour.SelectedItem = value;
                }
            }
        }

        public int Minute
        {
            get
            {
                return Convert.ToInt32(cboMinute.SelectedItem);
            }
            set
            {
                // Formats with two digits to match the items, so 5 selects "05".
                cboMinute.SelectedItem = value.ToString(MinuteFormat);
            }
        }
    }
}
