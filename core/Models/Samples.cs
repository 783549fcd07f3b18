/*
 * Defines the sample model. A Sample keeps one text value per column, keyed by column name, and a
 * SampleCollection is a list of samples that copies each one when cloned. ColumnSetting holds the
 * ordered column definitions and builds a five-column default. Each ColumnDef moves a value
 * between three forms: typed, stored text (written by AsString, culture-invariant) and display
 * text (written by Format). Parse reads display or stored text back into the typed value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace PellaRa.BridaRa.Models
{
    /// <summary>Names of the sample columns the program treats specially.</summary>
    public static class KnownColumns
    {
        /// <summary>
        /// These strings are keys of Sample.Values and the Names of the default columns, so
        /// renaming one means Get no longer finds values stored under the old text.
        /// </summary>
        public const string SampleId = "SampleId";
        public const string SampleName = "SampleName";
        public const string Color = "Color";
        public const string Sex = "Sex";
        public const string Age = "Age";
    }

    /// <summary>A sample: one stored text per column, in the form ColumnDef.AsString gives.</summary>
    public class Sample
    {
        public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Left out of JSON because it only reads and writes the SampleId entry of Values, which is
        /// already serialized.
        /// </summary>
        [JsonIgnore]
        public string SampleId
        {
            get { return Get(KnownColumns.SampleId); }
            set { Set(KnownColumns.SampleId, value); }
        }

        public string Get(string columnName)
        {
            string value;
            // A null column name gives null instead of the exception a null dictionary key would
            // raise, and so does a missing entry; null therefore means "no value".
            return columnName != null && Values.TryGetValue(columnName, out value) ? value : null;
        }

        public void Set(string columnName, string value)
        {
            // Setting null removes the entry, so a cleared column looks the same to Get as one
            // that was never set.
            if (value == null)
                Values.Remove(columnName);
            else
                Values[columnName] = value;
        }

        public Sample DeepClone()
        {
            // Copying the dictionary is enough for a full copy, because its keys and values are
            // immutable strings.
            return new Sample { Values = new Dictionary<string, string>(Values) };
        }
    }

    public class SampleCollection : List<Sample>
    {
        public SampleCollection DeepClone()
        {
            var clone = new SampleCollection();
            // Each sample is cloned, so editing the clone's values leaves the original samples
            // unchanged.
            clone.AddRange(this.Select(s => s.DeepClone()));
            return clone;
        }
    }

    /// <summary>Kept for the program's SampleInfo alias; the sample model is <see cref="Sample"/>.</summary>
    public abstract class SampleInfo
    {
    }

    public class ColumnSetting
    {
        public List<ColumnDef> SampleColumns { get; set; } = new List<ColumnDef>();

        public IEnumerable<ColumnDef> GetSampleColumns()
        {
            return SampleColumns;
        }

        /// <summary>The columns of a new experiment: ID, name, colour, sex and age.</summary>
        public static ColumnSetting CreateDefault()
        {
            var setting = new ColumnSetting();
            setting.SampleColumns.Add(Create(KnownColumns.SampleId, ColumnDataType.String, "Sample ID", "样本编号"));
            setting.SampleColumns.Add(Create(KnownColumns.SampleName, ColumnDataType.String, "Sample Name", "样本名称"));
            setting.SampleColumns.Add(Create(KnownColumns.Color, ColumnDataType.Color, "Color", "颜色"));
            setting.SampleColumns.Add(Create(KnownColumns.Sex, ColumnDataType.String, "Sex", "性别"));
            // Age is an Int column and Color a Color column, so their text goes through the int
            // and hex cases of Parse; the rest are kept as plain text.
            setting.SampleColumns.Add(Create(KnownColumns.Age, ColumnDataType.Int, "Age", "年龄"));
            return setting;
        }

        private static ColumnDef Create(string name, ColumnDataType dataType, string english, string chinese)
        {
            var def = new ColumnDef { Name = name, DataType = dataType };
            // The keys are two-letter language names, so GetLocalizedName matches them for any
            // culture of that language through its fallback.
            def.LocalizedNames["en"] = english;
            def.LocalizedNames["zh"] = chinese;
            return def;
        }
    }

    /// <summary>
    /// A sample column. Values exist in three forms: typed (string, int, double, DateTime,
    /// System.Drawing.Color), stored text (AsString, culture-invariant) and display text (Format).
    /// Parse reads display or stored text back into the typed value.
    /// </summary>
    public class ColumnDef
    {
        private const string DateFormat = "yyyy-MM-dd";
        private const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        public string Name { get; set; }
        public ColumnDataType DataType { get; set; }

        /// <summary>Header text by culture name ("en", "zh-CN", ...).</summary>
        public Dictionary<string, string> LocalizedNames { get; set; } = new Dictionary<string, string>();

        /// <summary>The name for the culture (the current UI culture when null): full culture name first, then its language, else Name.</summary>
        public string GetLocalizedName(CultureInfo culture = null)
        {
            culture = culture ?? CultureInfo.CurrentUICulture;
            string text;
            // Example: for zh-TW, "zh-TW" is missing but "zh" is found, giving the Chinese header;
            // for fr-FR neither key exists, so Name is returned.
            if (LocalizedNames.TryGetValue(culture.Name, out text) || LocalizedNames.TryGetValue(culture.TwoLetterISOLanguageName, out text))
                return text;
            return Name;
        }

        public string AsString(object value)
        {
            if (value == null)
                return null;
            if (value is DateTime)
            {
                var time = (DateTime)value;
                // UtcDateTime columns store the instant in UTC round-trip ("o") form; every other
                // column stores only the date, as yyyy-MM-dd, and drops the time of day.
                return DataType == ColumnDataType.UtcDateTime
                    ? time.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)
                    : time.ToString(DateFormat, CultureInfo.InvariantCulture);
            }
            if (value is Color)
            {
                var c = (Color)value;
                // Stored as #AARRGGBB; opaque red (A 255, R 255, G 0, B 0) becomes "#FFFF0000",
                // which Parse reads back through its eight-digit case.
                return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", c.A, c.R, c.G, c.B);
            }
            var formattable = value as IFormattable;
            // Invariant formatting stores 1.5 as "1.5" even under a culture that uses a decimal
            // comma, matching the invariant reading in Parse.
            return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        public string Format(string storedText)
        {
            if (string.IsNullOrEmpty(storedText))
                return "";
            // Only UtcDateTime columns show text that differs from what is stored: the UTC instant
            // is shown in local time, in the current culture. Stored text that does not parse is
            // shown unchanged.
            if (DataType == ColumnDataType.UtcDateTime)
            {
                var time = Parse(storedText);
                return time == null ? storedText : ((DateTime)time).ToLocalTime().ToString(DateTimeFormat, CultureInfo.CurrentCulture);
            }
            return storedText;
        }

        /// <summary>The typed value, or null for empty text or text that is not of the column's type.</summary>
        public object Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            text = text.Trim();
            var inv = CultureInfo.InvariantCulture;
            switch (DataType)
            {
                case ColumnDataType.Int:
                    int i;
                    // Integer style allows a sign and surrounding spaces but no group separators,
                    // so "1,000" gives null.
                    return int.TryParse(text, NumberStyles.Integer, inv, out i) ? (object)i : null;
                case ColumnDataType.Double:
                    double d;
                    // Float style with the invariant culture reads "1.5" and "2e3", but "1,5"
                    // gives null.
                    return double.TryParse(text, NumberStyles.Float, inv, out d) ? (object)d : null;
                case ColumnDataType.Date1:
                    DateTime date;
                    return TryParseTime(text, DateTimeStyles.None, out date) ? (object)date.Date : null;
                case ColumnDataType.UtcDateTime:
                    DateTime time;
                    // Text without a zone is taken as local time, and text with an offset or Z
                    // keeps it. Either way the result is converted to UTC, so display text from
                    // Format parses back to the stored instant.
                    return TryParseTime(text, DateTimeStyles.AssumeLocal | DateTimeStyles.AdjustToUniversal, out time) ? (object)time : null;
                case ColumnDataType.Color:
                    // The '#' is optional. Six digits get an opaque FF alpha, so "#00FF00" becomes
                    // "FF00FF00", which is opaque green. Any other length, such as three-digit
                    // shorthand, gives null.
                    var hex = text.TrimStart('#');
                    if (hex.Length == 6)
                        hex = "FF" + hex;
                    int argb;
                    return hex.Length == 8 && int.TryParse(hex, NumberStyles.HexNumber, inv, out argb) ? (object)Color.FromArgb(argb) : null;
                default:
                    // String columns, and any type not handled above, keep the trimmed text.
                    return text;
            }
        }

        private static bool TryParseTime(string text, DateTimeStyles styles, out DateTime time)
        {
            // The current culture is tried first so the user's own date order parses; the
            // invariant fallback reads the stored yyyy-MM-dd and round-trip forms.
            return DateTime.TryParse(text, CultureInfo.CurrentCulture, styles, out time)
                || DateTime.TryParse(text, CultureInfo.InvariantCulture, styles, out time);
        }
    }
}
