/*
 * WPF control that shows license options, keeping its main group hidden behind a spinner until the
 * license model has loaded. The constructor copies the default value of each string-typed setting
 * into a dictionary and binds a new LicenseDataModel to the control. Without the footer flag,
 * loading starts at once: Initialize runs asynchronously, then UpdateUI sets each option's
 * visibility from boolean settings and reveals the group. With the flag, the group stays hidden
 * until LoadLocalLicenseData or UpdateUI is called.
 */
using MSZ;
using System.Collections.Generic;
using System.Configuration;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace PelneLor
{
    public partial class UserControl3 : UserControl
    {
        public LicenseDataModel LicenseModel
        {
            get; private set;
        }
        public UserControl3(bool managerMode, bool isFooterUsed = false)
        {
            InitializeComponent();
            mainGroup.Visibility = Visibility.Collapsed;
            ShowBusy(true);

            //create default values
            Dictionary<string, string> data = new Dictionary<string, string>();
            foreach (SettingsProperty item in MSZ.Properties.Settings.Default.Properties)
            {
                // Settings of any other type are left out of the defaults.
                if (item.PropertyType == typeof(string))
                {
                    data.Add(item.Name, item.DefaultValue as string);
                }
            }

            this.LicenseModel = new LicenseDataModel(managerMode) { DefaultValues = data };
            this.DataContext = this.LicenseModel;

            if (isFooterUsed)
            {
                remoteLicenseInfo.Visibility = Visibility.Visible;
            }
            else
            {
                LoadLocalLicenseData();
            }
        }

        public void LoadLocalLicenseData()
        {
            // The continuation runs on the captured UI synchronization context because UpdateUI
            // touches controls. It is queued without any continuation options, so it also runs if
            // Initialize faults.
            this.LicenseModel.Initialize().ContinueWith(x => { this.UpdateUI(); }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public void UpdateUI()
        {
            // do checkboxes
            foreach (string item in LicenseModel.BOptionMap)
            {
                CheckBox cb = this.FindName(item) as CheckBox;
                // In manager mode every option keeps its XAML visibility. Names with no matching
                // CheckBox are skipped.
                if (cb == null || this.LicenseModel.ManagerMode)
                {
                    continue;
                }
                // Each found option needs a boolean setting named with the "Visible" prefix, for
                // example "VisibleOpt1" for item "Opt1", or the cast fails.
                cb.Visibility = (bool)MSZ.Properties.Settings.Default["Visible" + item] ? Visibility.Visible : Visibility.Collapsed;
            }

            foreach (string item in LicenseModel.IOptionMap)
            {
                TextBox textBox = this.FindName(item) as TextBox;
                if (textBox == null || this.LicenseModel.ManagerMode)
                {
                    continue;
                }
                Visibility visibility = (bool)MSZ.Properties.Settings.Default["Visible" + item] ? Visibility.Visible : Visibility.Collapsed;
                textBox.Visibility = visibility;
                // An element named with a "T" prefix, such as "TOpt1", takes the same visibility
                // as its textbox.
                UIElement el = this.FindName(string.Format("T{0}", item)) as UIElement;
                if (el != null)
                {
                    el.Visibility = visibility;
                }
            }

            mainGroup.Visibility = Visibility.Visible;
            ShowBusy(false);
        }
        private void DoMouseDown(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).Focus();
            // Marking the event handled stops it from routing further once the box is focused.
            e.Handled = true;
        }

        private void PTextBox_OnGotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }
        /// <summary>
        /// shows the spinner
        /// </summary>
        /// <param name="flag">Set true to show the spinner.</param>
        private void ShowBusy(bool flag)
        {
            if (flag == true)
            {
                busyControl.Visibility = Visibility.Visible;
                busyContent.Visibility = Visibility.Visible;
            }
            else
            {
                busyControl.Visibility = Visibility.Collapsed;
                busyContent.Visibility = Visibility.Collapsed;
            }
            // Forces a layout pass now instead of waiting for the next one.
            busyControl.UpdateLayout();
            busyContent.UpdateLayout();
        }
    }
}
