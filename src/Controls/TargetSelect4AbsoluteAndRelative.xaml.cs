using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// The targets to put on the selected wells: one row per assay, with its tick, task and
    /// standard quantity. A change by the user is told through the On* events while fireEvents is
    /// set; the set* methods change a row without telling. A dilution factor ("1/10×") picked
    /// below the list is handed on for a standard series.
    /// </summary>
    public partial class TargetSelect4AbsoluteAndRelative : UserControl
    {
        public bool fireEvents = true;
        private DetectorViewModels detectors;
        private bool everyRowSelectable;

        public TargetSelect4AbsoluteAndRelative()
        {
            InitializeComponent();
        }

        public event Action<TargetSelectViewModel> OnTargetCheckChanged;
        public event Action<TargetSelectViewModel> OnTargetQuantityChanged;
        public event Action<TargetSelectViewModel> OnTargetTaskChanged;
        public event Action<string> OnStandardGradientSelectionChanged;

        public ObservableCollection<TargetSelectViewModel> DetectorList { get; private set; } = new ObservableCollection<TargetSelectViewModel>();

        /// <summary>The tasks a target can have in a well.</summary>
        public List<KeyValuePair<AssayTaskType, string>> TaskChoices { get; } = Enum.GetValues(typeof(AssayTaskType)).Cast<AssayTaskType>()
            .Where(t => t != AssayTaskType.None).Select(t => new KeyValuePair<AssayTaskType, string>(t, t.GetEnumText())).ToList();

        /// <summary>Lists the experiment's assay rows, and again whenever targets are added or removed.</summary>
        public void InitDataBind(DetectorViewModels detectorViewModels)
        {
            if (detectors != null)
            {
                detectors.CollectionChanged -= Detectors_CollectionChanged;
            }
            detectors = detectorViewModels;
            detectors.CollectionChanged += Detectors_CollectionChanged;
            Detectors_CollectionChanged(null, null);
        }

        /// <summary>Qualitative and SNP experiments: every row is ticked on its own and there are no standards.</summary>
        public void SetColumnDisPlay()
        {
            everyRowSelectable = true;
            colQuantity.Visibility = Visibility.Collapsed;
            panelGradient.Visibility = Visibility.Collapsed;
            foreach (var item in DetectorList)
            {
                item.Visible = true;
            }
        }

        public void setItemTaskType(TargetSelectViewModel item, AssayTaskType taskType)
        {
            Quietly(() => item.TaskType = taskType);
        }

        public void setItemQuantity(TargetSelectViewModel item, double quantity)
        {
            Quietly(() => item.Quantity = quantity);
        }

        public void setItemCheckStatus(TargetSelectViewModel item, bool isChecked)
        {
            Quietly(() => item.IsChecked = isChecked);
        }

        /// <summary>Ends an edit in the list, the quantity typed last included.</summary>
        public void CommitEdit()
        {
            dgTargets.CommitEdit();
            (Keyboard.FocusedElement as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
        }

        private void Quietly(Action change)
        {
            bool fire = fireEvents;
            fireEvents = false;
            try
            {
                change();
            }
            finally
            {
                fireEvents = fire;
            }
        }

        private void Detectors_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            foreach (var item in DetectorList)
            {
                item.PropertyChanged -= Item_PropertyChanged;
            }
            DetectorList = new ObservableCollection<TargetSelectViewModel>(detectors.Select(r => new TargetSelectViewModel(r)));
            foreach (var item in DetectorList)
            {
                item.Visible = everyRowSelectable || item.Visible == true;
                item.PropertyChanged += Item_PropertyChanged;
            }
            dgTargets.ItemsSource = DetectorList;
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!fireEvents)
            {
                return;
            }
            var item = (TargetSelectViewModel)sender;
            switch (e.PropertyName)
            {
                case nameof(TargetSelectViewModel.IsChecked):
                    OnTargetCheckChanged?.Invoke(item);
                    break;
                case nameof(TargetSelectViewModel.TaskType):
                    OnTargetTaskChanged?.Invoke(item);
                    break;
                case nameof(TargetSelectViewModel.Quantity):
                    OnTargetQuantityChanged?.Invoke(item);
                    break;
            }
        }

        private void cmbGradient_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = cmbGradient.SelectedItem as ComboBoxItem;
            if (item == null)
            {
                return;
            }
            OnStandardGradientSelectionChanged?.Invoke((string)item.Content);
            // Cleared, so the same factor can be picked again for the next series.
            cmbGradient.SelectedIndex = -1;
        }
    }
}
