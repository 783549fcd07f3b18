/*
 * A PMT editor for each channel. It reuses the per-channel value editing of its base window and
 * adds only a PMT-named property for the list.
 */
using System.Collections.Generic;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>Edits the instrument's PMT value per channel.</summary>
    public partial class PMTSetting_W : ChannelValueWindow
    {
        public PMTSetting_W()
        {
            InitializeComponent();
        }

        /// <summary>
        /// An alias for the base Values: the getter and setter forward to it and add no checks.
        /// </summary>
        public List<ChannelValue> PMTInfoCollection
        {
            get { return Values; }
            set { Values = value; }
        }
    }
}
