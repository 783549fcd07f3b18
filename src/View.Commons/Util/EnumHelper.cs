using System;

namespace PellaRa.BridaRa.View.Commons.Util
{
    public static class EnumHelper
    {
        /// <summary>The member's text in the current language (message key "EnumType.Member").</summary>
        public static string GetLocalizationString(Enum value)
        {
            return value.GetEnumText();
        }
    }
}
