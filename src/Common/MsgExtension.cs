using System;
using System.Windows.Markup;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>A text of the message pack in XAML, e.g. Text="{common:Msg RunView.Start}".</summary>
    [MarkupExtensionReturnType(typeof(string))]
    public class MsgExtension : MarkupExtension
    {
        public MsgExtension(string key)
        {
            Key = key;
        }

        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return I18nHelper.GetMessage(Key);
        }
    }
}
