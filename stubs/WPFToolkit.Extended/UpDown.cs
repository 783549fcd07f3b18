// Stand-in for the outside library WPFToolkit.Extended, written from the program's calls.
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Microsoft.Windows.Controls
{
    /// <summary>
    /// A text box with up and down buttons. Typed text is read when the box loses focus or on
    /// Enter; the arrow keys and the buttons step the value.
    /// </summary>
    public abstract class UpDownBase : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(UpDownBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((UpDownBase)d).OnTextChanged()));

        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register(
            "FormatString", typeof(string), typeof(UpDownBase), new FrameworkPropertyMetadata(null, (d, e) => ((UpDownBase)d).SyncText()));

        public static readonly DependencyProperty ShowButtonSpinnerProperty = DependencyProperty.Register(
            "ShowButtonSpinner", typeof(bool), typeof(UpDownBase), new PropertyMetadata(true));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase));

        private TextBox textBox;
        private bool syncing;

        static UpDownBase()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UpDownBase), new FrameworkPropertyMetadata(typeof(UpDownBase)));
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        public bool ShowButtonSpinner
        {
            get { return (bool)GetValue(ShowButtonSpinnerProperty); }
            set { SetValue(ShowButtonSpinnerProperty, value); }
        }

        protected int CaretIndex => textBox?.CaretIndex ?? 0;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            textBox = GetTemplateChild("PART_TextBox") as TextBox;
            foreach (var name in new[] { "PART_Up", "PART_Down" })
            {
                var button = GetTemplateChild(name) as ButtonBase;
                if (button != null)
                {
                    button.Click += (s, e) => Spin(name == "PART_Up" ? 1 : -1);
                }
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Spin(e.Key == Key.Up ? 1 : -1);
                e.Handled = true;
            }
            else if (e.Key == Key.Enter)
            {
                CommitText();
            }
        }

        /// <summary>Shows the value as text in FormatString, keeping the caret where it was.</summary>
        protected void SyncText()
        {
            var caret = CaretIndex;
            syncing = true;
            Text = FormatValue();
            syncing = false;
            if (textBox != null)
            {
                textBox.CaretIndex = Math.Min(caret, textBox.Text.Length);
            }
        }

        /// <summary>Sets the value from the text; empty text clears it.</summary>
        protected abstract void ParseText(string text);

        protected abstract string FormatValue();

        protected abstract void Step(int sign);

        private void Spin(int sign)
        {
            CommitText();
            Step(sign);
        }

        private void CommitText()
        {
            textBox?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
        }

        /// <summary>Unreadable text is replaced by the current value.</summary>
        private void OnTextChanged()
        {
            if (!syncing)
            {
                ParseText(Text);
                SyncText();
            }
        }
    }

    /// <summary>An up-down box for a value of type T, held within Minimum and Maximum when they are set.</summary>
    public abstract class UpDownBase<T> : UpDownBase where T : struct, IComparable<T>, IFormattable
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(T?), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceToRange));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(T?), typeof(UpDownBase<T>), new PropertyMetadata(null, (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(T?), typeof(UpDownBase<T>), new PropertyMetadata(null, (d, e) => d.CoerceValue(ValueProperty)));

        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public T? Minimum
        {
            get { return (T?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public T? Maximum
        {
            get { return (T?)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        protected override string FormatValue()
        {
            return Value.HasValue ? Value.Value.ToString(FormatString, CultureInfo.CurrentCulture) : string.Empty;
        }

        protected override void ParseText(string text)
        {
            T value;
            if (string.IsNullOrWhiteSpace(text))
            {
                Value = null;
            }
            else if (TryParse(text.Trim(), out value))
            {
                Value = value;
            }
        }

        protected override void Step(int sign)
        {
            Value = StepValue(Value ?? default(T), sign);
        }

        protected abstract bool TryParse(string text, out T value);

        protected abstract T StepValue(T value, int sign);

        private static object CoerceToRange(DependencyObject d, object value)
        {
            var box = (UpDownBase<T>)d;
            var v = (T?)value;
            if (v.HasValue && box.Minimum.HasValue && v.Value.CompareTo(box.Minimum.Value) < 0)
            {
                return box.Minimum;
            }
            if (v.HasValue && box.Maximum.HasValue && v.Value.CompareTo(box.Maximum.Value) > 0)
            {
                return box.Maximum;
            }
            return value;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (UpDownBase<T>)d;
            box.SyncText();
            box.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }
    }

    /// <summary>A number box that steps by Increment.</summary>
    public abstract class NumericUpDown<T> : UpDownBase<T> where T : struct, IComparable<T>, IFormattable, IConvertible
    {
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
            "Increment", typeof(T), typeof(NumericUpDown<T>), new PropertyMetadata(Convert.ChangeType(1, typeof(T))));

        public T Increment
        {
            get { return (T)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        protected override T StepValue(T value, int sign)
        {
            var stepped = value.ToDouble(CultureInfo.InvariantCulture) + sign * Increment.ToDouble(CultureInfo.InvariantCulture);
            return (T)Convert.ChangeType(stepped, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public class IntegerUpDown : NumericUpDown<int>
    {
        protected override bool TryParse(string text, out int value)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value);
        }
    }

    public class DoubleUpDown : NumericUpDown<double>
    {
        protected override bool TryParse(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out value);
        }
    }

    /// <summary>A date and time box; the arrows step the part of FormatString that holds the caret.</summary>
    public class DateTimeUpDown : UpDownBase<DateTime>
    {
        /// <summary>
        /// The toolkit's DateTimeUpDown picks its pattern through a Format property (a
        /// DateTimeFormat value) and uses FormatString only when Format is Custom. This stub has no
        /// Format property: it reads FormatString alone, which defaults to "G".
        /// </summary>
        static DateTimeUpDown()
        {
            FormatStringProperty.OverrideMetadata(typeof(DateTimeUpDown), new FrameworkPropertyMetadata("G"));
        }

        /// <summary>FormatString with a one-letter standard format spelled out.</summary>
        private string Pattern
        {
            get
            {
                var format = FormatString ?? "G";
                return format.Length == 1 ? CultureInfo.CurrentCulture.DateTimeFormat.GetAllDateTimePatterns(format[0])[0] : format;
            }
        }

        /// <summary>A pattern without a date keeps the date of the current value.</summary>
        protected override bool TryParse(string text, out DateTime value)
        {
            var culture = CultureInfo.CurrentCulture;
            if (!DateTime.TryParseExact(text, Pattern, culture, DateTimeStyles.None, out value) &&
                !DateTime.TryParse(text, culture, DateTimeStyles.None, out value))
            {
                return false;
            }
            if (Value.HasValue && !Pattern.Any(c => c == 'y' || c == 'M' || c == 'd'))
            {
                value = Value.Value.Date + value.TimeOfDay;
            }
            return true;
        }

        protected override DateTime StepValue(DateTime value, int sign)
        {
            try
            {
                switch (PartAtCaret())
                {
                    case 'y': return value.AddYears(sign);
                    case 'M': return value.AddMonths(sign);
                    case 'd': return value.AddDays(sign);
                    case 'h':
                    case 'H': return value.AddHours(sign);
                    case 't': return value.AddHours(12 * sign);
                    case 'm': return value.AddMinutes(sign);
                    default: return value.AddSeconds(sign);
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                return value;
            }
        }

        /// <summary>
        /// The letter of the pattern part that holds the caret. The text is walked beside the
        /// pattern: a run of one letter matches a run of digits or of letters, any other character
        /// matches itself. E.g. in "mm:ss" with the caret in "02:30" after the colon, 's'.
        /// </summary>
        private char PartAtCaret()
        {
            string pattern = Pattern, text = Text ?? string.Empty;
            int caret = CaretIndex, t = 0;
            for (int p = 0; p < pattern.Length;)
            {
                char c = pattern[p];
                if (!char.IsLetter(c))
                {
                    p++;
                    t++;
                    continue;
                }
                int start = t;
                while (p < pattern.Length && pattern[p] == c)
                {
                    p++;
                }
                bool digits = t < text.Length && char.IsDigit(text[t]);
                while (t < text.Length && (digits ? char.IsDigit(text[t]) : char.IsLetter(text[t])))
                {
                    t++;
                }
                if (caret >= start && caret <= t)
                {
                    return c;
                }
            }
            return 's';
        }
    }

    /// <summary>
    /// The toolkit's TimePicker also offers a drop-down list of times. This stub has no drop-down
    /// and is only a DateTimeUpDown with the pattern "HH:mm:ss".
    /// </summary>
    public class TimePicker : DateTimeUpDown
    {
        static TimePicker()
        {
            FormatStringProperty.OverrideMetadata(typeof(TimePicker), new FrameworkPropertyMetadata("HH:mm:ss"));
        }
    }
}
