/*
 * Shows the buzzer setting passed in, or the defaults of a new BuzzerAlarmSetting, and on OK
 * replaces AlarmSetting with a new object built from the boxes. The caller's object is not
 * modified; the caller reads AlarmSetting back after a true DialogResult.
 */
using System.Windows;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>Edits when the instrument's buzzer sounds; the caller saves AlarmSetting after OK.</summary>
    public partial class InstrumentAlarmSetting_W : Window
    {
        public InstrumentAlarmSetting_W()
        {
            InitializeComponent();
        }

        public BuzzerAlarmSetting AlarmSetting { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var setting = AlarmSetting ?? new BuzzerAlarmSetting();
            chkOnFinish.IsChecked = setting.IsAlarmOnFinish;
            chkOnError.IsChecked = setting.IsAlarmOnError;
            txtSeconds.Text = setting.AlarmSeconds.ToString();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            int seconds;
            // Zero is accepted; negative or non-numeric seconds keep the window open with a
            // warning.
            if (!int.TryParse(txtSeconds.Text.Trim(), out seconds) || seconds < 0)
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("InstrumentAlarmSetting.InvalidSeconds"));
                return;
            }
            // A new object is built, so cancelling leaves the caller's setting untouched.
            AlarmSetting = new BuzzerAlarmSetting
            {
                IsAlarmOnFinish = chkOnFinish.IsChecked == true,
                IsAlarmOnError = chkOnError.IsChecked == true,
                AlarmSeconds = seconds
            };
            DialogResult = true;
        }
    }
}
