/*
 * Loads the default positive/negative rule from the user settings into two radio buttons and two
 * boxes; on OK it reads the boxes back and stores them. Show and Read are static and take the
 * controls as parameters, so other windows can reuse them. Stored numbers use the invariant
 * culture and the boxes use the current culture, so the stored text does not depend on the system
 * while the user types with the local decimal separator.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.ConfigStorage;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// The positive/negative rule new experiments start with, kept in the user settings as
    /// "negative_judgement.judgement", ".reference_ct" and ".reference_concentration".
    /// </summary>
    public partial class DefaultNegativeJudgementSetting_W : Window
    {
        /// <summary>
        /// Prefix of the three setting keys.
        /// </summary>
        private const string Key = "negative_judgement.";

        public DefaultNegativeJudgementSetting_W()
        {
            InitializeComponent();
            Show(LoadDefault(), rdoCt, rdoConcentration, txtReferenceCt, txtReferenceConcentration);
        }

        /// <summary>The stored default rule; Ct without a reference when none is stored.</summary>
        internal static NegativeJudgementSetting LoadDefault()
        {
            Func<string, string> config = AppHelper.UserConfig.GetValue;
            // Anything other than the exact text "Concentration", including a missing value, reads
            // as Ct. A reference that is missing or cannot be parsed reads as null.
            return new NegativeJudgementSetting
            {
                Judgement = config(Key + "judgement") == NegativeJudgementTargets.Concentration.ToString()
                    ? NegativeJudgementTargets.Concentration : NegativeJudgementTargets.Ct,
                ReferenceCt = Number(config(Key + "reference_ct")),
                ReferenceConcentration = Number(config(Key + "reference_concentration"))
            };
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            NegativeJudgementSetting setting = Read(rdoConcentration, txtReferenceCt, txtReferenceConcentration);
            if (setting == null)
            {
                return;
            }
            // Set is reached through GenericUserConfig; the direct cast throws if UserConfig is of
            // another type.
            var config = (GenericUserConfig)AppHelper.UserConfig;
            config.Set(Key + "judgement", setting.Judgement.ToString());
            // An empty reference is stored as an empty string, which Number reads back as null.
            config.Set(Key + "reference_ct", Text(setting.ReferenceCt, CultureInfo.InvariantCulture));
            config.Set(Key + "reference_concentration", Text(setting.ReferenceConcentration, CultureInfo.InvariantCulture));
            DialogResult = true;
        }

        internal static void Show(NegativeJudgementSetting setting, RadioButton ct, RadioButton concentration, TextBox referenceCt, TextBox referenceConcentration)
        {
            // Any judgement other than Concentration checks the Ct button.
            ct.IsChecked = setting.Judgement != NegativeJudgementTargets.Concentration;
            concentration.IsChecked = setting.Judgement == NegativeJudgementTargets.Concentration;
            referenceCt.Text = Text(setting.ReferenceCt, CultureInfo.CurrentCulture);
            referenceConcentration.Text = Text(setting.ReferenceConcentration, CultureInfo.CurrentCulture);
        }

        /// <summary>The rule in the boxes (empty: no reference), or null after telling the user a value is not a number above 0.</summary>
        internal static NegativeJudgementSetting Read(RadioButton concentration, TextBox referenceCt, TextBox referenceConcentration)
        {
            double? ct, conc;
            // Both boxes are checked even when only one judgement is chosen, so a bad value in the
            // unused box still blocks OK.
            if (!TryParse(referenceCt.Text, out ct) || !TryParse(referenceConcentration.Text, out conc))
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("NegativeJudgement.InvalidReference"));
                return null;
            }
            return new NegativeJudgementSetting
            {
                Judgement = concentration.IsChecked == true ? NegativeJudgementTargets.Concentration : NegativeJudgementTargets.Ct,
                ReferenceCt = ct,
                ReferenceConcentration = conc
            };
        }

        /// <summary>
        /// Blank text is valid and gives null. Otherwise the text must parse in the current culture
        /// and be above 0, and the negated test also rejects NaN. With an en-US culture, "32.5"
        /// gives 32.5, while "0" and "-1" fail.
        /// </summary>
        private static bool TryParse(string text, out double? value)
        {
            value = null;
            double number;
            if (string.IsNullOrWhiteSpace(text))
            {
                return true;
            }
            if (!double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out number) || !(number > 0))
            {
                return false;
            }
            value = number;
            return true;
        }

        private static double? Number(string text)
        {
            double number;
            // Text that is missing or cannot be parsed gives null; TryParse returns false for a
            // null string.
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : (double?)null;
        }

        private static string Text(double? value, CultureInfo culture)
        {
            // "R" round-trips the double, so a value saved and reloaded compares equal: 0.1 stays
            // 0.1.
            return value.HasValue ? value.Value.ToString("R", culture) : "";
        }
    }
}
