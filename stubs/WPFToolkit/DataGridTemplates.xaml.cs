// Stand-in for the outside library WPFToolkit, written from the program's calls.
using System;
using System.Windows.Controls;

namespace Microsoft.Windows.Controls
{
    internal partial class DataGridTemplates
    {
        [ThreadStatic]
        private static DataGridTemplates instance;

        private DataGridTemplates()
        {
            InitializeComponent();
        }

        public static DataGridTemplates Instance => instance ?? (instance = new DataGridTemplates());

        public ControlTemplate Grid => (ControlTemplate)this["Grid"];

        public ControlTemplate Row => (ControlTemplate)this["Row"];

        public ControlTemplate ColumnHeadersPresenter => (ControlTemplate)this["ColumnHeadersPresenter"];

        public ControlTemplate ColumnHeader => (ControlTemplate)this["ColumnHeader"];
    }
}
