/*
 * Shows and edits an experiment's sample list as a grid page inside the main PCR setup window.
 * Setting MainPage binds the grid to the document's sample view model: it aliases that model's
 * sample collection, rebuilds the columns from the experiment's column settings and shows the
 * model's sample table. Samples can be added by typing an ID or as a range, removed singly or all
 * at once, imported from or exported to CSV, and given colours or bulk values through a context
 * menu. Removing a sample also clears it from any plate well that refers to its ID. Dispose
 * detaches the main window, user and view model events that the constructor and MainPage setter
 * attach.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.MsgBoxHelper;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.ExperimentEditHelpers;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.UI.Windows;
using Microsoft.Windows.Controls;

using Color = System.Drawing.Color;
using ComboBoxItem = System.Windows.Controls.ComboBoxItem;
using DataGridColumn = Microsoft.Windows.Controls.DataGridColumn;
using Label = System.Windows.Controls.Label;
using Path = System.IO.Path;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>
    /// SetupSampleInfo_P.xaml 的交互逻辑
    /// </summary>
    public partial class SetupSampleInfo_P : UserControl, IPcrSubPage, IDisposable
    {
        /// <summary>
        /// Bindable read-only flag for the page, false by default; nothing in this class reads it.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(SetupSampleInfo_P), new UIPropertyMetadata(false));

        ObservableCollection<SampleViewModel> SourceSample = new ObservableCollection<SampleViewModel>();
        private IPcrMainPage _MainPage;

        /// <summary>
        /// Sample页面
        /// </summary>
        public SetupSampleInfo_P()
        {
            // The page subscribes to the main window and user events; Dispose removes both.
            InitializeComponent();
            (App.Current.MainWindow as MainWindow).OnSampleAutoCompleteColumnChanged += forceRefreshCmbItemsSource;
            UserManager.Instance.UserLoginChanged += Instance_UserLoginChanged;
        }

        /// <summary>
        /// Turns the export button on or off when a user logs in or out, depending on whether that
        /// user holds the EditSample permission.
        /// </summary>
        private void Instance_UserLoginChanged(object sender, CustomEventArgs<AppUser> e)
        {
            if (!UserManager.Instance.HasPermission(PermissionItems.EditSample))
            {
                this.btnExportSamlpe.IsEnabled = false;
            }
            else
            {
                this.btnExportSamlpe.IsEnabled = true;
            }
        }

        /// <summary>
        /// Detaches both events attached in the constructor; call it before dropping the page,
        /// because the main window and user manager otherwise keep it alive through those handlers.
        /// </summary>
        public void Dispose()
        {
            (App.Current.MainWindow as MainWindow).OnSampleAutoCompleteColumnChanged -= forceRefreshCmbItemsSource;
            UserManager.Instance.UserLoginChanged -= Instance_UserLoginChanged;
            MainPage = null; // detaches the document's import handler
        }

        /// <summary>
        /// Relays the main window's change of auto-complete columns to the sample view model, which
        /// reloads the combo box item lists.
        /// </summary>
        void forceRefreshCmbItemsSource(object sender, EventArgs e)
        {
            MainPage.BaseDocument.ExperimentViewModel.SampleInfoViewModel.ForceRefreshCmbItemsSource();
        }

        /// <summary>
        /// Rebuilds every grid column from the experiment's sample column definitions, in their
        /// order; the context menu code relies on that order, since it maps a column's DisplayIndex
        /// back to its definition. Each binding path is the column name plus ".Value", because each
        /// table cell holds an EditableSampleCellWrap rather than a raw value.
        /// </summary>
        private void BuildGrid2TableColumns()
        {
            this.DataGrid_Sample.Columns.Clear();
            // Columns listed by SelectableColumnHelper get an editable drop-down; a name matching
            // zero entries or more than one falls through to the data-type columns.
            var selectColumns = SelectableColumnHelper.Load();
            DataGridColumn col = null;
            // 基本样本信息列
            foreach (var cd in MainPage.BaseDocument.Experiment.ColumnSetting.GetSampleColumns())
            {
                // Colour, Sex and Age are checked by name before anything else, so their data type
                // never picks their column kind.
                if (cd.Name == KnownColumns.Color)
                {
                    col = CreateColorColumn(cd);
                    DataGrid_Sample.Columns.Add(col);
                }
                else if (cd.Name == KnownColumns.Sex)
                {
                    // Sex uses a fixed, non-editable drop-down list.
                    var sex = createComboBox(cd);
                    DataGrid_Sample.Columns.Add(sex);
                }
                else if (cd.Name == KnownColumns.Age)
                {
                    col = DataGridColumnHelper.CreateTextColumn(cd.Name + ".Value", cd.GetLocalizedName());
                    DataGrid_Sample.Columns.Add(col);
                }
                else if (selectColumns.Where(it => it.ColumnName == cd.Name).Count() == 1)
                {
                    col = createComboBox(cd, true);
                    DataGrid_Sample.Columns.Add(col);
                }
                else
                {
                    if (cd.DataType == ColumnDataType.Date1)
                    {
                        col = DataGridColumnHelper.CreateDateColumn(cd.Name + ".Value", cd.GetLocalizedName());
                    }
                    else if (cd.DataType == ColumnDataType.UtcDateTime)
                    {
                        col = DataGridColumnHelper.CreateDateColumn(cd.Name + ".Value", cd.GetLocalizedName());
                    }
                    else if (cd.DataType == ColumnDataType.Int)
                    {
                        col = DataGridColumnHelper.CreateIntegerColumn(cd.Name + ".Value", cd.GetLocalizedName());
                    }
                    else
                    {
                        col = DataGridColumnHelper.CreateTextColumn(cd.Name + ".Value", cd.GetLocalizedName());
                    }

                    // Only the sample ID column is locked, because the ID is what links rows to
                    // SampleViewModel objects and to plate wells.
                    if (cd.Name == KnownColumns.SampleId)
                    {
                        col.IsReadOnly = true;
                    }
                    else
                    {
                        col.IsReadOnly = false;
                    }

                    DataGrid_Sample.Columns.Add(col);
                }
            }


            // 为每一列设置一个最小的宽度
            foreach (var c in DataGrid_Sample.Columns)
            {
                // Every column gets the same minimum width of 108, whatever kind it is.
                c.MinWidth = 108;
            }
        }

        /// <summary>
        /// Item lists for the auto-complete drop-downs, keyed by column name, owned by the sample
        /// view model.
        /// </summary>
        private Dictionary<string, ObservableCollection<string>> comboxItemDic => MainPage.BaseDocument.ExperimentViewModel.SampleInfoViewModel.ComboxItemDic;

        /// <summary>
        /// For Sex, builds a new list of three localized choices on each call; for any other key,
        /// returns the view model's shared list, so later edits to that list show up in the
        /// drop-down. An unknown key throws instead of returning an empty list.
        /// </summary>
        private ObservableCollection<string> getInitItemSource(string key)
        {
            if (KnownColumns.Sex == key)
            {
                return new ObservableCollection<string>()
                {
                    I18nHelper.GetMessage("Setup.SampleSetup.SexUnknow"),
                    I18nHelper.GetMessage("Setup.SampleSetup.SexMale"),
                    I18nHelper.GetMessage("Setup.SampleSetup.SexFemale"),
                };
            }
            else
            {
                if (!comboxItemDic.ContainsKey(key))
                {
                    throw new Exception("不存在样本自动提示列："+key);
                }
                return comboxItemDic[key];
            }
        }

        // 创建一个样本类型的下拉列
        private DataGridColumn createComboBox(ColumnDef cd,bool canEdit=false)
        {
            // The value and the text of the drop-down both bind to the same cell path, so a typed
            // entry in an editable combo is written back as well as a picked one.
            var selectedBingPath = cd.Name + ".Value";
            // Resolved once when the column is built, so every cell in the column shares this item
            // list.
            var itemsource = getInitItemSource(cd.Name);
            return DataGridColumnHelper.CreateComboBoxColumn(selectedBingPath, delegate (DataGridColumn col, FrameworkElementFactory fef)
            {
                col.Header = cd.GetLocalizedName();
                fef.SetValue(Control.ForegroundProperty, Brushes.DimGray);
                fef.SetValue(ItemsControl.ItemsSourceProperty, itemsource);
                fef.SetValue(ComboBox.IsEditableProperty, canEdit);

                // 选中的项绑定值，TwoWay 双向绑定
                var selectvalueBind = new Binding(selectedBingPath);
                // Writes back only when the cell loses focus, not on each keystroke or selection
                // change.
                selectvalueBind.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
                fef.SetBinding(Selector.SelectedValueProperty, selectvalueBind);

                // 将当前单元格的值绑定到 ComboBox 的 Text 属性
                var textBind = new Binding(selectedBingPath);
                textBind.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
                fef.SetValue(ComboBox.TextProperty, textBind);
            });
        }

        // 创建颜色的那一列
        private DataGridCustomTemplateColumn CreateColorColumn(ColumnDef cd)
        {
            // The cell's look comes from the colorDataTemplate resource; the binding on
            // Color.Value supplies the value the template shows.
            var col = new DataGridCustomTemplateColumn();

            DataTemplate cellTemplate = (DataTemplate)this.TryFindResource("colorDataTemplate");
            col.CellTemplate = cellTemplate;
            var b = new Binding();
            b.Path = new PropertyPath(KnownColumns.Color + ".Value");
            col.Binding = b;
            col.Header = cd.GetLocalizedName();

            return col;
        }

        /// <summary>
        /// Leaving the ID box with text in it adds the sample, the same as pressing Enter.
        /// </summary>
        private void txtInputSampleId_LostFocus(object sender, RoutedEventArgs e)
        {
            var sampleId = txtInputSampleId.Text;
            if (string.IsNullOrEmpty(sampleId))
            {
                return;
            }

            AddIfNotExists(sampleId);
        }

        private void txtInputSampleId_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                var sampleId = txtInputSampleId.Text;
                if (string.IsNullOrEmpty(sampleId))
                {
                    return ;
                }

                AddIfNotExists(sampleId);
            }
        }

        private void btnRangeAdd_Click(object sender, RoutedEventArgs e)
        {
            // Room left under MaxSampleAddCount; for example a maximum of 96 with 90 samples gives
            // 6, and a full list opens no dialog at all.
            var canAddCount = MaxMinValueConsts.MaxSampleAddCount - SourceSample.Count;
            if (canAddCount <= 0)
            {
                return;
            }

            var win = new SampleRangeAdd_W(canAddCount);
            var lastSampleId = "";
            // With existing samples, the dialog starts from the last of the two IDs that
            // SampleHelper.GenerateSampleId returns for the last sample's ID; with none, it starts
            // empty.
            if (SourceSample.Count > 0)
            {
                lastSampleId = SourceSample.Last().SampleId;
                lastSampleId = SampleHelper.GenerateSampleId(lastSampleId, 2).Last();
            }
            win.Owner = Application.Current.MainWindow;
            win.StartSampleId = lastSampleId;
            if (win.ShowDialog() == true)
            {
                // Each ID goes through AddIfNotExists, so duplicates and IDs past the limit are
                // skipped one by one.
                foreach (var sampleId in win.SampleIds)
                {
                    AddIfNotExists(sampleId);
                }
            }
        }

        /// <summary>
        /// Adds a new sample to the shared collection and returns true; returns false, changing
        /// nothing, when the list is already at MaxSampleAddCount or the ID is already present. The
        /// ID box is cleared only after a successful add.
        /// </summary>
        private bool AddIfNotExists(string sampleId, bool selectAddtem = true)
        {
            if (SourceSample.Count >= MaxMinValueConsts.MaxSampleAddCount)
            {
                return false;
            }

            if (SourceSample.Any(s => s.SampleId == sampleId))
            {
                return false;
            }

            // The sample is created against the experiment so that it carries the experiment's
            // columns.
            var sample = ExperimentEditor.CreateSample(MainPage.BaseDocument.Experiment, sampleId);
            SourceSample.Add(new SampleViewModel(sample));
            if (selectAddtem)
            {
                // Scrolls the grid to the new row.
                selectAddedItem(sample.SampleId);
            }
            txtInputSampleId.Text = "";
            return true;
        }

        // 选中 添加/导入 成功的项在列表的可见位置
        private void selectAddedItem(string spId)
        {
            // Finds the new row in the sample table and scrolls its DataRowView into view. This
            // takes the row's index in Rows as its index in DefaultView, so both must share one
            // order. Any failure is shown to the user rather than thrown.
            try
            {
                var vm = MainPage.BaseDocument.ExperimentViewModel.SampleInfoViewModel;
                var newRow = vm.GetRowWithId(spId);
                var rowView = vm.SampleTable.DefaultView[vm.SampleTable.Rows.IndexOf(newRow)];

                this.DataGrid_Sample.ScrollIntoView(rowView);
            }
            catch (Exception ex)
            {
                MsgBox.ShowError(ex.Message);
            }
        }

        private void btnDelSelected_Click(object sender, RoutedEventArgs e)
        {
            deleteSeletedSample();
        }

        /// <summary>
        /// Asks for confirmation, then removes every row that has at least one selected cell.
        /// </summary>
        private void deleteSeletedSample()
        {
            if (this.DataGrid_Sample.SelectedItem == null)
            {
                MsgBox.ShowInformation(I18nHelper.GetMessage("SetupView.Sample.SelectLine"));
                return;
            }

            if (MsgBox.ShowYesNoCancel(I18nHelper.GetMessage("SureToDelete")) != MsgBoxResult.Yes)
            {
                return;
            }

            // Several selected cells in one row give the same item, so Distinct makes each row
            // count once.
            var items = this.DataGrid_Sample.SelectedCells.Select(x => x.Item).Distinct().ToList();

            for (int i = 0; i < items.Count; i++)
            {
                var cellValue = items[i];

                // Rows whose ID has no matching SampleViewModel are skipped.
                var sampleVM = GetCurrentSampleViewModel(cellValue as DataRowView);
                if (sampleVM == null) continue;
                SourceSample.Remove(sampleVM);
                // 从孔板更移除保存的样本ID
                removeSampleFromPlate(sampleVM.SampleId);
            }


        }

        /// <summary>
        /// Maps a grid row to its SampleViewModel through the text of the row's SampleId cell;
        /// returns null for a null row or an unknown ID, and reports a failed read of the cell as
        /// an error before returning null.
        /// </summary>
        private SampleViewModel GetCurrentSampleViewModel(DataRowView currentItem)
        {
            if (currentItem == null)
            {
                return null;
            }

            try
            {
                var sampleId = ((currentItem.Row[KnownColumns.SampleId] as EditableSampleCellWrap).Value).ToString();
                return SourceSample.FirstOrDefault(s => s.SampleId == sampleId);
            }
            catch (Exception ex)
            {
                MsgBox.ShowError(ex.Message);
                return null;
            }
        }

        private void btnClearAll_Click(object sender, RoutedEventArgs e)
        {
            // After confirmation, empties every well's sample, then runs the per-ID well clearing
            // for each sample, and only then empties the list, since the loop needs the IDs still
            // in it.
            if (MsgBox.ShowYesNoCancel(I18nHelper.GetMessage("SetupView.Sample.ClearAllWillClearInfoSettedOnPlate")) == MsgBoxResult.Yes)
            {
                foreach (var wr in MainPage.BaseDocument.ExperimentViewModel.PlateSettingViewModel.Wells)
                {
                    foreach (var w in wr.RowWells)
                    {
                        w.Sample = null;
                    }
                }

                foreach (var s in SourceSample)
                {
                    // 去掉加到样本上的样本ID
                    removeSampleFromPlate(s.SampleId);
                }

                SourceSample.Clear();
            }
        }

        /// <summary>
        ///  清除在孔中保存的产品/样本ID
        /// </summary>
        /// <param name="sampleId"></param>
        private void removeSampleFromPlate(string sampleId)
        {
            // Walks every well of every plate row and unsets the sample wherever the well's sample
            // ID equals the given one; wells with no sample are left alone.
            foreach (var wr in MainPage.BaseDocument.ExperimentViewModel.PlateSettingViewModel.Wells)
            {
                foreach (var w in wr.RowWells)
                {
                    if (w.Sample != null && w.SampleId == sampleId)
                    {
                        w.Sample = null;
                    }
                }
            }
        }

        private void btnImportSamlpe_Click(object sender, RoutedEventArgs e)
        {
            var experiment = MainPage.BaseDocument.Experiment;
            // A deep copy of the experiment's samples, put back if the import throws.
            var oldSamples = experiment.Sample_Collection.DeepClone();

            var fname = FileDlgHelper.Open(I18nHelper.GetMessage("SampleCsvFileFilter")).GetFilename();
            if (string.IsNullOrEmpty(fname))
            {
                return;
            }

            try
            {
                // The experiment's collection is emptied before reading the file; each path that
                // leaves the try without throwing writes the view data back through
                // SaveViewDataToExperiment, and the catch block restores the copy.
                experiment.Sample_Collection.Clear();
                var samples = SampleHelper.GetSamplesFromCsv(MainPage.BaseDocument.Experiment.ColumnSetting.GetSampleColumns(), fname);
                bool isOverwrite = true;
                // The question is asked only when at least one imported ID matches an existing
                // sample. Yes overwrites the matching samples, No keeps them and adds only the new
                // IDs, and Cancel leaves the import with the experiment's samples written back.
                if (SourceSample.Any(s => samples.Any(sp => sp.SampleId == s.SampleId)))
                {
                    var re = MsgBox.ShowYesNoCancel(I18nHelper.GetMessage("SetupView.Sample.SameSampleIdIsExisted"));
                    if (re == MsgBoxResult.Yes)
                    {
                        isOverwrite = true;
                    }
                    else if (re == MsgBoxResult.No)
                    {
                        isOverwrite = false;
                    }
                    else
                    {
                        MainPage.BaseDocument.ExperimentViewModel.SampleInfoViewModel.SaveViewDataToExperiment();
                        return;
                    }
                }

                // For example, with existing IDs S1 and S2 and a file holding S2 and S3, S3 is
                // always appended, while S2 is replaced only if the user chose Yes.
                foreach (var item in samples)
                {

                    var matchedSample = SourceSample.FirstOrDefault(ss => ss.SampleId == item.SampleId);
                    if (matchedSample != null)
                    {
                        // 和原来文件中的某个Sample在ID一样了
                        if (isOverwrite)
                        {
                            // Replaces the sample held by the existing view model, so the grid row
                            // stays in place.
                            matchedSample.Sample = item;
                        }
                    }
                    else
                    {
                        SourceSample.Add(new SampleViewModel(item));
                    }

                }

                // Writes the merged list back into the experiment first, then refreshes the view
                // from it.
                MainPage.BaseDocument.ExperimentViewModel.SampleInfoViewModel.SaveViewDataToExperiment();
                MainPage.BaseDocument.ExperimentViewModel.SampleInfoViewModel.UpdateView();
            }
            catch (Exception ex)
            {
                experiment.Sample_Collection.Clear();
                foreach (var s in oldSamples)
                {
                    experiment.Sample_Collection.Add(s);
                }

                AppHelper.Logger.Error(ex);
                MsgBox.ShowError(ex.Message);
            }

        }

        private void btnExportSamlpe_Click(object sender, RoutedEventArgs e)
        {
            // Exports the experiment's stored samples, not the grid, to the chosen CSV file; a
            // cancelled dialog does nothing, and errors are logged and shown.
            var fname = FileDlgHelper.Save(I18nHelper.GetMessage("SampleCsvFileFilter")).GetFilename();
            if (string.IsNullOrEmpty(fname))
            {
                return;
            }
            try
            {
                SampleHelper.ExportSampleToCsv(MainPage.BaseDocument.Experiment, fname);
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBox.ShowError(ex.Message);
            }
        }

        // 颜色位置双击响应函数
        private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Opens the colour picker next to the double-clicked label, offering the sample colour
            // table converted to WPF colours.
            var ColorSelect = new ColorSelect_W(sender as FrameworkElement, 12, 420);
            var cs = new List<System.Windows.Media.Color>();
            foreach (var item in ColorTables.SampleColors)
            {
                cs.Add(item.DrawingColor2MediaColor());
            }
            ColorSelect.ColorSource = cs;
            ColorSelect.Owner = App.Current.MainWindow;
            // The picked colour lands in the label's Background; it goes into the row's colour cell.
            var row = TreeHelper.FindVisualAncestor<Microsoft.Windows.Controls.DataGridRow>((DependencyObject)sender)?.Item as DataRowView;
            if (ColorSelect.ShowDialog() == true && row != null)
            {
                // The WPF colour is copied channel by channel into a System.Drawing colour, which
                // is the type the colour cell holds.
                var brush = (SolidColorBrush)((Label)sender).Background;
                ((EditableSampleCellWrap)row[KnownColumns.Color]).Value = Color.FromArgb(brush.Color.A, brush.Color.R, brush.Color.G, brush.Color.B);
            }
        }

        // 重新加载界面的显示
        private void initDataSource()
        {
            // Called whenever the page gets a main page or the document imports setup options.
            // SourceSample is swapped for the view model's own collection, so every add and remove
            // on this page acts on the document's data.
            var sampleVM = MainPage.BaseDocument.ExperimentViewModel.SampleInfoViewModel;
            SourceSample = sampleVM.Samples;
            BuildGrid2TableColumns();
            this.DataGrid_Sample.ItemsSource = MainPage.BaseDocument.ExperimentViewModel.SampleInfoViewModel.SampleTable.DefaultView;
            // Edit rights are taken from the document each time the data is reloaded.
            this.IsEnabled = _MainPage.BaseDocument.IsDocumentEditAble;
        }

        

        #region IPcrSubPage 成员

        /// <summary>
        /// Assigning a main page binds the page to that document and loads its data; assigning null
        /// only detaches. The old handler has to be removed before the field is replaced, since
        /// only the old value reaches the old view model.
        /// </summary>
        public IPcrMainPage MainPage
        {
            get
            {
                return _MainPage;
            }
            set
            {
                if (_MainPage != null)
                {
                    _MainPage.BaseDocument.ExperimentViewModel.SampleInfoViewModel.OnSetupOptionsImported -= vm_OnSetupOptionsImported;
                }
                _MainPage = value;
                if (_MainPage == null)
                {
                    return;
                }
                MainPage.BaseDocument.ExperimentViewModel.SampleInfoViewModel.OnSetupOptionsImported += vm_OnSetupOptionsImported;
                initDataSource();
            }
        }

        /// <summary>
        /// An import of setup options may change the sample columns, so the whole grid is rebuilt.
        /// </summary>
        private void vm_OnSetupOptionsImported(object sender, EventArgs e)
        {
            initDataSource();
        }

        public object Data_Context
        {
            get
            {
                return this.DataContext;
            }
            set
            {
                this.DataContext = value;
            }
        }

        public void PageNavigated()
        {

        }

        /// <summary>
        /// Commits any open cell edit before raising the content-changed event, so the last typed
        /// value is counted; leaving the page is never blocked.
        /// </summary>
        public bool RequireNavigateOut()
        {
            this.DataGrid_Sample.CommitEdit();
            MainPage.BaseDocument.ExperimentViewModel.OnContentChanged();
            return true;
        }

        public bool RequireNavigateIn()
        {
            return true;
        }
        #endregion

        /// <summary>
        /// Offers a menu that sets the selected cells to a value already used in their column, or
        /// clears them. It opens only over cell text or a Border with some cells selected, never
        /// over a header, never for the sample ID or colour column, and only when every selected
        /// cell is in the current cell's column.
        /// </summary>
        private void DataGrid_Sample_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (e.OriginalSource is TextBlock ||
                e.OriginalSource.GetType().Name == "Border")
            {
                if (this.DataGrid_Sample.SelectedCells.Count == 0)
                {
                    e.Handled = true;
                    return;
                }
            }
            else
            {
                e.Handled = true;
                return;
            }

            if (e.OriginalSource is TextBlock)
            {
                // A TextBlock whose grandparent is a DataGridHeaderBorder is header text, not cell
                // text.
                if (VisualTreeHelper.GetParent(VisualTreeHelper.GetParent((DependencyObject)e.OriginalSource)) is DataGridHeaderBorder)
                {
                    e.Handled = true;
                    return;
                }
            }


            var col = this.DataGrid_Sample.CurrentCell.Column;
            // The column's definition is found by DisplayIndex, which matches the definition order
            // only while the columns keep the order in which BuildGrid2TableColumns added them.
            var fieldDef = MainPage.BaseDocument.Experiment.ColumnSetting.GetSampleColumns().Skip(col.DisplayIndex).First();

            if (fieldDef.Name == KnownColumns.SampleId ||
                fieldDef.Name == KnownColumns.Color)
            {
                e.Handled = true;
                return;
            }

            var sameColumnSelected = DataGrid_Sample.SelectedCells.Where(x => x.Column == col).ToList();
            if (sameColumnSelected.Count != DataGrid_Sample.SelectedCells.Count)
            {
                e.Handled = true;
                return;
            }

            var Cms = this.DataGrid_Sample.ContextMenu;
            Cms.Items.Clear();
            // The Tag marks the clear entry; value entries carry no Tag, which is how mi_Click
            // tells them apart.
            Cms.Items.Add(new MenuItem() { Header = I18nHelper.GetMessage("SetupSampleInfoPage.ClearSelection"), Tag = "clear" });

            var table = ((DataView)this.DataGrid_Sample.ItemsSource).Table;
            var valueList = new List<string>();
            // Collects each distinct, non-empty formatted value of this column over all table
            // rows; for example the values A, empty, B, A give the menu Clear, a separator, A and
            // B.
            foreach (DataRow row in table.Rows)
            {
                var sampleCellWrap = (EditableSampleCellWrap)row[fieldDef.Name];

                var sv = fieldDef.Format(fieldDef.AsString(sampleCellWrap.Value));
                if (!string.IsNullOrEmpty(sv) &&
                    !valueList.Contains(sv))
                {
                    valueList.Add(sv);
                }
            }

            if (valueList.Count > 0)
            {
                Cms.Items.Add(new Separator());
            }

            foreach (var item in valueList)
            {
                Cms.Items.Add(new MenuItem() { Header = item });
            }

            // Every entry, the clear entry included, shares one click handler.
            foreach (var item in Cms.Items.OfType<MenuItem>())
            {
                item.Click += mi_Click;
            }
        }

        /// <summary>
        /// Sets each selected cell to the chosen entry's value, parsed back from its text by the
        /// column definition; for the clear entry both the value and the text stay null.
        /// </summary>
        private void mi_Click(object sender, RoutedEventArgs e)
        {
            var mi = (MenuItem)sender;
            var col = this.DataGrid_Sample.CurrentCell.Column;
            var fieldDef = MainPage.BaseDocument.Experiment.ColumnSetting.GetSampleColumns().Skip(col.DisplayIndex).First();
            object targetValue = null;

            string txt = null;
            if (mi.Tag == null)
            {
                // 不是清除事件触发的
                txt = (string)mi.Header;
                targetValue = fieldDef.Parse(txt);
            }

            // The table gives each row's index, which locates the cell's visual for the text
            // update.
            var table = ((DataView)this.DataGrid_Sample.ItemsSource).Table;

            foreach (var sc in this.DataGrid_Sample.SelectedCells)
            {
                var cellWrap = (EditableSampleCellWrap)(sc.Item as DataRowView)[fieldDef.Name];
                cellWrap.Value = targetValue;

                var tmpRowIndex = table.Rows.IndexOf((sc.Item as DataRowView).Row);
                // Follows the first-child chain down from the cell's visual to the first TextBlock
                // and sets its text directly, so the cell shows the new value at once.
                var tcell = System.Windows.Media.VisualTreeHelper.GetChild(DataGridHelper.GetCell(DataGrid_Sample, tmpRowIndex, sc.Column.DisplayIndex), 0);

                while (tcell != null && !(tcell is TextBlock))
                {
                    tcell = System.Windows.Media.VisualTreeHelper.GetChild(tcell, 0);
                }

                if (tcell != null && tcell is TextBlock)
                {
                    (tcell as TextBlock).Text = txt;
                }
            }
        }

        /// <summary>
        /// The Delete key removes the rows of the selected cells like the delete button, but
        /// without asking first.
        /// </summary>
        private void DataGrid_Sample_KeyDown(object sender, KeyEventArgs e)
        {
            // A Delete while a cell's text is edited stays in the text.
            if (e.Key == Key.Delete && !(e.OriginalSource is TextBox))
            {
                if (this.DataGrid_Sample.SelectedItem == null)
                {
                    MsgBox.ShowInformation(I18nHelper.GetMessage("SetupView.Sample.SelectLine"));
                    return;
                }

                var items = this.DataGrid_Sample.SelectedCells.Select(x => x.Item).Distinct().ToList();

                for (int i = 0; i < items.Count; i++)
                {
                    var cellValue = items[i];
                    var sampleVM = GetCurrentSampleViewModel(cellValue as DataRowView);
                    if (sampleVM == null) continue;
                    SourceSample.Remove(sampleVM);
                    // 从孔板更移除保存的样本ID
                    removeSampleFromPlate(sampleVM.SampleId);
                }
            }
        }


    }
}
