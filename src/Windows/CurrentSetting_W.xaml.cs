/*
 * Edits LED currents through ChannelValueWindow. CurrentCollection passes straight through to
 * Values, so setting it stores sorted copies and reading it returns the edited copies.
 */
using System.Collections.Generic;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>Edits the instrument's LED current per channel.</summary>
    public partial class CurrentSetting_W : ChannelValueWindow
    {
        public CurrentSetting_W()
        {
            InitializeComponent();
        }

        public List<ChannelValue> CurrentCollection
        {
            get { return Values; }
            set { Values = value; }
        }
    }
}
