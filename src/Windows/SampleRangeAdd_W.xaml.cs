using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// A run of sample IDs: the first one and how many (at most the samples that can still be
    /// added). "S008" and 3 give S008, S009, S010.
    /// </summary>
    public partial class SampleRangeAdd_W : Window
    {
        public SampleRangeAdd_W(int maxCount)
        {
            InitializeComponent();
            udCount.Maximum = maxCount;
        }

        public string StartSampleId
        {
            get { return txtStartId.Text.Trim(); }
            set { txtStartId.Text = value; }
        }

        public List<string> SampleIds { get; private set; } = new List<string>();

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (StartSampleId.Length == 0)
            {
                txtStartId.Focus();
                return;
            }
            int count = udCount.Value ?? 1;
            SampleIds = new[] { StartSampleId }.Concat(SampleHelper.GenerateSampleId(StartSampleId, count - 1)).ToList();
            DialogResult = true;
        }
    }
}
