using System;
using System.IO;
using PellaRa.BridaRa.I18N;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa
{
    /// <summary>
    /// The program's texts, from the message pack default.conf beside the exe (the language switch
    /// copies en/ or zh/ default.conf over it; it takes effect at the next start).
    /// </summary>
    public static class I18nHelper
    {
        private static MessagePack pack;

        private static MessagePack Pack
        {
            get { return pack ?? (pack = new MessagePack(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "default.conf"))); }
        }

        /// <summary>
        /// The message of the key with {0}, {1}... filled from args; a key the pack lacks gives
        /// the key itself.
        /// </summary>
        public static string GetMessage(string key, params object[] args)
        {
            string text = Pack.Get(key) ?? key;
            if (args == null || args.Length == 0)
            {
                return text;
            }
            try
            {
                return string.Format(text, args);
            }
            catch (FormatException)
            {
                return text;
            }
        }

        /// <summary>The text of an enum member under the key "TypeName.Member", else the member name.</summary>
        public static string GetEnumText(this Enum value)
        {
            return Pack.Get(value.GetType().Name + "." + value) ?? value.ToString();
        }

        /// <summary>The experiment type as the New menu names it; the member name for the others.</summary>
        public static string GetTypeText(this ExperimentType type)
        {
            switch (type)
            {
                case ExperimentType.STANDARD: return GetMessage("HomePage.FileNew.Absolute");
                case ExperimentType.RELATIVE: return GetMessage("HomePage.FileNew.Relative");
                case ExperimentType.SNP: return GetMessage("HomePage.FileNew.Snp");
                case ExperimentType.HRM: return GetMessage("HomePage.FileNew.HRM");
                default: return type.ToString();
            }
        }

        public static bool IsEnglish()
        {
            return Pack.Language == "en";
        }

        public static bool IsChinese()
        {
            return Pack.Language == "zh";
        }
    }
}
