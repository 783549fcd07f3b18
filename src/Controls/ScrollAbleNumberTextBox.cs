using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Input;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>A text box for a non-negative number: it takes digits and one point, and the mouse wheel steps the number by Increment.</summary>
    public class ScrollAbleNumberTextBox : TextBox
    {
        public double Increment { get; set; } = 0.1;

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            e.Handled = e.Text.Length > 0 && !(char.IsDigit(e.Text[0]) || (e.Text == "." && !Text.Contains(".")));
            base.OnPreviewTextInput(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            double value;
            if (IsKeyboardFocusWithin && !IsReadOnly && double.TryParse(Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                value = Math.Max(0, Math.Round(value + Math.Sign(e.Delta) * Increment, 1));
                Text = value.ToString(CultureInfo.InvariantCulture);
                e.Handled = true;
            }
            base.OnMouseWheel(e);
        }
    }
}
