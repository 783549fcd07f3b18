/*
 * A fluorescence-proportion editor for each channel. It reuses the per-channel value editing of
 * its base window and adds only a proportion-named property for the list.
 */
using System.Collections.Generic;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>Edits the instrument's fluorescence proportion per channel.</summary>
    public partial class ProportionSetting_W : ChannelValueWindow
    {
        public ProportionSetting_W()
        {
            InitializeComponent();
        }

        /// <summary>
        /// An alias for the base Values: the getter and setter forward to it and add no checks.
        /// </summary>
        public List<ChannelValue> ProportionCollection
        {
            get { return Values; }
            set { Values = value; }
        }
    }
}
