/*
 * Lets a plate view select wells by category. Each click on the given button opens a freshly built
 * context menu with Sample, Target and Task submenus. These list the distinct sample IDs, detector
 * names and task types currently in the plate's wells. Choosing an entry selects every well that
 * matches it. Each top-level item's Tag records its category, and the shared click handler reads
 * that Tag from the parent item. Two static methods copy the selection between the plate grid and
 * the well-info grid in each direction. Flags on the controls stop the change made by one method
 * from being copied back by the other.
 */
using PellaRa.BridaRa.Models;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.View.UI.Controls;
using PellaRa.BridaRa.View.Models.ViewModels;
using System.Collections.Generic;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>
    /// Deriving from DockPanel gives access to FindResource, which looks up the menu item style
    /// here.
    /// </summary>
    public class PlateSelectWellsHelper : DockPanel
    {
        private readonly PlateControl Plate;
        private readonly Button SelectWellsBtn;
        private bool IsMenuEnter;

        /// <summary>
        /// 构造函数
        /// </summary>
        public PlateSelectWellsHelper(PlateControl plate, Button selectWellsBtn, bool isMenuEnter = false)
        {
            this.Plate = plate;
            this.SelectWellsBtn = selectWellsBtn;
            this.IsMenuEnter = isMenuEnter;
            // The handler is attached once. Because Execute rebuilds the menu on every click, the
            // entries always reflect the wells at that moment.
            selectWellsBtn.Click += (sender, e) => Execute();
        }

        /// <summary>
        /// 执行
        /// </summary>
        private void Execute()
        {
            var cm = CreateContextMenu();
            cm.PlacementTarget = SelectWellsBtn;
            cm.IsOpen = true;
        }

        /// <summary>
        /// 创建ContextMenu
        /// </summary>
        private ContextMenu CreateContextMenu()
        {
            var cm = new ContextMenu();
            // The name is both the suffix of the localisation key and the Tag that MenuItem_Click
            // compares against.
            InitializeContextMenu(cm, "Sample", mi => { InitializeSampleMenu(mi); });
            InitializeContextMenu(cm, "Target", mi => { InitializeTargetMenu(mi); });
            InitializeContextMenu(cm, "Task", mi => { InitializeTaskMenu(mi); });
            return cm;
        }

        /// <summary>
        /// 创建ContextMenu的每一个菜单项
        /// </summary>
        private void InitializeContextMenu(ContextMenu cm, string name, Action<MenuItem> initializer)
        {
            var mi = new MenuItem();
            mi.Style = (Style)FindResource("PlateControlContMenuItemImageStyle");
            mi.Header = I18nHelper.GetMessage("Plate.SelectWells." + name);
            mi.Tag = name;
            initializer(mi);
            // A category with no entries is shown disabled. For example, if no well has a sample
            // ID, Sample has no children.
            mi.IsEnabled = mi.HasItems;
            cm.Items.Add(mi);
        }

        /// <summary>
        /// 初始化样本选择菜单
        /// </summary>
        private void InitializeSampleMenu(MenuItem menu)
        {
            // Null and empty IDs are dropped and duplicates collapse to one entry, sorted with the
            // default string comparer.
            var sampleIds = Plate.WellViewModelList.Select(x => x.SampleId).Where(x => !string.IsNullOrEmpty(x)).Distinct().OrderBy(x => x).ToArray();
            foreach (var sampleId in sampleIds)
            {
                var mi = new MenuItem() { Header = sampleId };
                mi.Click += MenuItem_Click;
                mi.Style = (Style)FindResource("PlateControlContMenuItemImageStyle");
                menu.Items.Add(mi);
            }

        }

        /// <summary>
        /// 初始化目标选择菜单
        /// </summary>
        private void InitializeTargetMenu(MenuItem menu)
        {
            // Collects detector names from every target of every well, so a detector used in many
            // wells appears once.
            var detectorNames = Plate.WellViewModelList.SelectMany(well => well.Targets.Select(x => x.DetectorViewModel.Detector.Name)).Distinct().OrderBy(x => x).ToArray();
            foreach (var detectorName in detectorNames)
            {
                var mi = new MenuItem() { Header = detectorName };
                mi.Click += MenuItem_Click;
                mi.Style = (Style)FindResource("PlateControlContMenuItemImageStyle");
                menu.Items.Add(mi);
            }
        }

        /// <summary>
        /// 初始化任务选择菜单
        /// </summary>
        private void InitializeTaskMenu(MenuItem menu)
        {
            // Sorts by the localised text but keeps the enum value in Tag, because the click
            // handler matches on the enum and not on the displayed text.
            var taskTypes = Plate.WellViewModelList.SelectMany(well => well.Targets.Select(x => x.TaskType))
                .Distinct().Select(x => new KeyValuePair<string, AssayTaskType>(I18nHelper.GetEnumText(x), x)).OrderBy(x => x.Key).ToArray();
            foreach (var taskType in taskTypes)
            {
                var mi = new MenuItem() { Header = taskType.Key, Tag=taskType.Value };
                mi.Click += MenuItem_Click;
                mi.Style = (Style)FindResource("PlateControlContMenuItemImageStyle");
                menu.Items.Add(mi);
            }
        }

        /// <summary>
        /// 菜单项选择事件
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var mi = (MenuItem)sender;
            // The clicked item sits under one of the three category items, whose Tag gives the
            // category name.
            var tag = (string)((MenuItem)mi.Parent).Tag;
            if (tag == "Sample")
            {
                string sampleId = (string)mi.Header;
                var items = Plate.WellViewModelList.Where(x => x.SampleId == sampleId).ToList();
                Plate.SetSelectedCells(items);
            }
            else if (tag == "Target")
            {
                string detectorName = (string)mi.Header;
                // A well is selected if any one of its targets uses the chosen detector.
                var items = Plate.WellViewModelList.Where(x => x.Targets.Any(y => y.DetectorViewModel.Detector.Name == detectorName)).ToList();
                Plate.SetSelectedCells(items);
            }
            else if (tag == "Task")
            {
                var taskType = (AssayTaskType)mi.Tag;
                var items = Plate.WellViewModelList.Where(x => x.Targets.Any(y => y.TaskType == taskType)).ToList();
                Plate.SetSelectedCells(items);
            }
        }
        /// <summary>
        ///  从样本设置切换到样本列表视图
        /// </summary>
        public static void WellTable2WellInfoSelect(WellInfoControl ctrlWellInfo, PlateControl ctrlPlate)
        {
            // Returns while WellInfo2WellTableSelect is running, so the plate changes it makes are
            // not copied back to the info grid.
            if (ctrlWellInfo.isWellInfo_SelectedCellsChanging)
                return;
            try
            {
                ctrlWellInfo.iswellTable_SelectedCellsChanging = true;
                // isWellInfoCreating is raised only around Clear, so WellInfo2WellTableSelect
                // ignores the selection change that clearing causes.
                ctrlWellInfo.isWellInfoCreating = true;
                ctrlWellInfo.dgwellInfo.SelectedItems.Clear();
                ctrlWellInfo.isWellInfoCreating = false;
                if (ctrlPlate.HasInvalidCell())
                {
                    ctrlPlate.selectFirstWell();
                }
                if (ctrlWellInfo.WellInfos != null && ctrlWellInfo.isTargetSetting == true)
                {
                    ctrlWellInfo.createWellTables();
                }
                // The loop runs over a copy of the selected cells, so cells added to the plate
                // selection during the loop are not visited.
                foreach (var item in ctrlPlate.dgPlate.SelectedCells.ToList())
                {
                    // Each row view model holds one row of wells, and the column's display index
                    // picks the well within it.
                    var dsCell = ((MyRowWellViewModel)item.Item).RowWells[item.Column.DisplayIndex];
                    // Returning here still runs the finally block, so both flags are reset.
                    if (ctrlWellInfo.WellInfos == null)
                        return;
                    List<WellInfoViewModel> wellinfos = null;
                    // A GroupIndex above zero marks a grouped well. Every info row of that group
                    // is selected. Outside target setting, every well of the group is also added
                    // to the plate and the update runs once per selected grouped cell.
                    if (dsCell.WellViewModel.Well.GroupIndex > 0)
                    {
                        wellinfos = ctrlWellInfo.WellInfos.Where(x => x.Well.Well.GroupIndex == dsCell.WellViewModel.Well.GroupIndex).ToList();
                        if (ctrlWellInfo.isTargetSetting == false)
                        {
                            var groupWells = ctrlWellInfo.WellViewModelList.Where(t => t.Well.GroupIndex == dsCell.WellViewModel.Well.GroupIndex);
                            foreach (var w in groupWells)
                            {
                                ctrlPlate.addPlateSelectCell(w);
                            }
                            ctrlPlate.ExecuteOnWellSelectChangedUpdate();
                        }
                    }
                    else
                    {
                        wellinfos = ctrlWellInfo.WellInfos.Where(x => x.Well.WellIndex == dsCell.WellViewModel.WellIndex).ToList();
                    }
                    foreach (var wellInfo in wellinfos)
                    {
                        // Raised before each add so that WellInfo2WellTableSelect, reacting to the
                        // info-grid change, returns at once. It is cleared in finally.
                        ctrlWellInfo.IsWellToTable = true;
                        ctrlWellInfo.dgwellInfo.SelectedItems.Add(wellInfo);
                    }
                }
            }
            finally
            {
                ctrlWellInfo.IsWellToTable = false;
                ctrlWellInfo.iswellTable_SelectedCellsChanging = false;
            }
        }

        /// <summary>
        /// 从样本列表切换到样本设置视图
        /// </summary>
        public static void WellInfo2WellTableSelect(WellInfoControl ctrlWellInfo, PlateControl ctrlPlate)
        {
            // Does nothing during target setting or while the info grid is being rebuilt or
            // cleared by the other method.
            if (ctrlWellInfo.isTargetSetting || ctrlWellInfo.isWellInfoCreating)
                return;
            if (ctrlWellInfo.IsWellToTable == true)
                return;
            try
            {
                ctrlWellInfo.isWellInfo_SelectedCellsChanging = true;
                // The plate flag is false only while the selection is cleared, so only that
                // clearing is masked. It is true again before cells are added below.
                ctrlPlate._isWellCtrlTableSelectedCellsChangedEnabled = false;
                ctrlPlate.dgPlate.SelectedCells.Clear();
                ctrlPlate._isWellCtrlTableSelectedCellsChangedEnabled = true;
                foreach (var item in ctrlWellInfo.dgwellInfo.SelectedItems)
                {
                    var wellView = (item as WellInfoViewModel).Well;
                    // A grouped well pulls in its whole group. For example, selecting one info row
                    // with GroupIndex 2 selects every well whose GroupIndex is 2.
                    if (wellView.Well.GroupIndex > 0)
                    {
                        var groupWells = ctrlWellInfo.WellViewModelList.Where(t => t.Well.GroupIndex == wellView.Well.GroupIndex);
                        foreach (var w in groupWells)
                        {
                            ctrlPlate.addPlateSelectCell(w);
                        }
                    }
                    else
                    {
                        ctrlPlate.addPlateSelectCell(wellView);
                    }
                }
            }
            finally
            {
                // Reset in finally so an exception cannot leave WellTable2WellInfoSelect blocked
                // on this flag.
                ctrlWellInfo.isWellInfo_SelectedCellsChanging = false;
            }
        }
    }
}
