/*
 * Lets the user assign targets and samples to the selected wells of a plate, shown either as a
 * plate grid (ctrlPlate) or as a well table (ctrlWellInfo). Setting MainPage subscribes to
 * document events and calls initDataSource, which fills the target panel, the sample panel and the
 * display-column boxes; the first Page_Loaded after that binds the wells and selects a first cell.
 * Whenever the selection changes, SampleAndTargetSelectReflect copies the wells' targets and
 * samples into the panel ticks. Ticks made in the panels are written back to every selected well.
 * The page keeps some shared state: the GroupIndex counter, the targetChangeTrigger flag that
 * mutes the sample handler, and the cached allWells list. Dispose detaches the document handlers
 * by clearing MainPage.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Controls;
using PellaRa.BridaRa.View.UI.Common;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PellaRa.BridaRa.MsgBoxHelper;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using System.ComponentModel;

namespace PellaRa.BridaRa.View.UI.Views
{
    public partial class SetupPlateSetting_P : UserControl, IPcrSubPage, IDisposable
    {
        /// <summary>
        /// Makes registerAbsEvents attach the four target-panel handlers at most once. Without it,
        /// each later call of initDataSource would add another copy, because that method runs on
        /// every MainPage assignment and on every setup import.
        /// </summary>
        private bool eventAbsRegisted = false;

        /// <summary>
        /// Running group counter. initPlateWells seeds it with the highest GroupIndex already on
        /// the plate, and each group filled in the target-check handler takes the next value, so
        /// new groups do not reuse existing numbers.
        /// </summary>
        private int _groupindex;

        /// <summary>
        /// Filled lazily by allWells from ctrlPlate.WellViewModelList on first read; this class
        /// does not reassign it once set.
        /// </summary>
        private List<WellViewModel> _allWells;

        private IPcrMainPage _MainPage;

        public SetupPlateSetting_P()
        {
            InitializeComponent();

            // Wells start editable; controlPlateEnable may later lock them according to the
            // experiment purpose and run state.
            ctrlPlate.IsWellEditable = true;
            ctrlWellInfo.IsWellEditable = true;

            // Plate selection events are the main trigger for mirroring the selected wells into
            // the target and sample panels.
            ctrlPlate.OnWellSelectChanged += ctrlPlate_OnWellSelectChanged;
            ctrlPlate.OnWellSelectChangedUpdate += ctrlPlate_OnWellSelectChangedUpdate;
            ctrlPlate.EventActive = true;

            ctrlPlate.OnTabChanged += ctrlPlate_OnTabChanged;

            ctrlPlate.chkModeGrid.Height = 42;

            SampleSelectCtrl.Sample_Checked += SampleSelectCtrl_Checked;
            // The sample panel calls checkSampleCanAdd before accepting a sample tick, so a sample
            // is refused while the selected wells hold conflicting task settings.
            SampleSelectCtrl.CheckCanSelect = checkSampleCanAdd;

            // Selection made in the well table is mirrored back to the plate grid by
            // dgwellInfo_SelectedCellsChanged.
            ctrlWellInfo.dgwellInfo.SelectedCellsChanged += dgwellInfo_SelectedCellsChanged;
            ctrlWellInfo.IsForAnalysis = true;
            ctrlWellInfo.IsForAnalysis = false;

            // The plate's context menu items are handled here because paste and clear must also
            // rebuild the well table and the panel ticks.
            ctrlPlate.miPaste.Click += miPaste_Click;
            ctrlPlate.miClearTarget.Click += miClearTarget_Click;
            ctrlPlate.miClearAll.Click += miClearAll_Click;
        }

        public int GroupIndex
        {
            get { return _groupindex; }
            set { _groupindex = value; }
        }

        /// <summary>
        /// True for absolute quantification, SNP and qualitative detection. It reads MainPage on
        /// every access, so MainPage must be set first.
        /// </summary>
        private bool IsAbsoluteSnpOrQualitative
        {
            get
            {
                return MainPage.BaseDocument.Experiment.Experiment_Property.ExperimentType == ExperimentType.AbsoluteQuantification
                    || MainPage.BaseDocument.Experiment.Experiment_Property.ExperimentType == ExperimentType.SNP
                    || MainPage.BaseDocument.Experiment.Experiment_Property.ExperimentType == ExperimentType.QualitativeDetection;
            }
        }

        /// <summary>
        /// Locks or unlocks the target/sample grid and well editing together, so a user cannot edit
        /// wells through one while the other is locked.
        /// </summary>
        private void setPlateEnable(bool enable)
        {
            gridTargetAndSample.IsEnabled = enable;
            ctrlPlate.IsWellEditable = enable;
        }

        /// <summary>
        /// The order of the tests decides the outcome. A baseline measurement is always locked, and
        /// a normal experiment is always editable, even while running or after results exist. Any
        /// other purpose is locked only while running or once results exist.
        /// </summary>
        private void controlPlateEnable(PcrDocument doc)
        {
            if (ExperimentPurpose.IsBaselineMeasurement(doc.Experiment))
            {
                setPlateEnable(false);
                return;
            }
            if (ExperimentPurpose.IsNormalExperiment(doc.Experiment))
            {
                setPlateEnable(true);
                return;
            }
            if (doc.IsRunning || doc.Experiment.HasResult())
            {
                setPlateEnable(false);
                return;
            }
            setPlateEnable(true);
        }

        /// <summary>
        /// Called from initDataSource, which can run many times; the flag keeps each handler
        /// subscribed once.
        /// </summary>
        private void registerAbsEvents()
        {
            if (!eventAbsRegisted)
            {
                ctrlTargetSelect4Absolute.OnTargetCheckChanged += ctrlTargetSelect4Absolute_OnTargetCheckChanged;
                ctrlTargetSelect4Absolute.OnTargetQuantityChanged += ctrlTargetSelect4Absolute_OnTargetQuantityChanged;
                ctrlTargetSelect4Absolute.OnTargetTaskChanged += ctrlTargetSelect4Absolute_OnTargetTaskChanged;
                ctrlTargetSelect4Absolute.OnStandardGradientSelectionChanged += ctrlTargetSelect4Absolute_OnStandardGradientSelectionChanged;
                eventAbsRegisted = true;
            }
        }

        /// <summary>
        /// For every selected well, each target that matches the changed panel item by detector
        /// name and equal assay gets the new task type. A non-standard task zeroes the quantity. A
        /// standard task whose quantity is zero, negative or already the default is set to the
        /// default concentration. Each change is then copied to other wells holding the same
        /// sample.
        /// </summary>
        private void ctrlTargetSelect4Absolute_OnTargetTaskChanged(TargetSelectViewModel changedTarget)
        {
            foreach (WellViewModel wellvm in ctrlPlate.SelectCell)
            {
                foreach (var target in wellvm.Targets)
                {
                    if (target.DetectorViewModel.Detector.Name == changedTarget.DetectorViewModel.Detector.Name && target.DetectorViewModel.Assay.AreEqual(changedTarget.DetectorViewModel.Assay))
                    {
                        ctrlTargetSelect4Absolute.setItemTaskType(target, changedTarget.TaskType);
                        if (changedTarget.TaskType != AssayTaskType.Standard)
                        {
                            ctrlTargetSelect4Absolute.setItemQuantity(target, 0);
                            changedTarget.Quantity = 0;
                        }
                        else if (changedTarget.TaskType == AssayTaskType.Standard && (changedTarget.Quantity <= 0 || changedTarget.Quantity == ConcentrationHelper.DefaultStandardConcentration))
                        {
                            changedTarget.Quantity = ConcentrationHelper.DefaultStandardConcentration;
                            ctrlTargetSelect4Absolute.setItemQuantity(target, ConcentrationHelper.DefaultStandardConcentration);
                        }
                        updataeTargetsWithSameSampleId(target);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the panel's new quantity onto each matching target in the selected wells,
        /// matching by detector name and assay. Each change is then spread to wells with the same
        /// sample id.
        /// </summary>
        private void ctrlTargetSelect4Absolute_OnTargetQuantityChanged(TargetSelectViewModel changedTarget)
        {
            foreach (WellViewModel wellvm in ctrlPlate.SelectCell)
            {
                foreach (var target in wellvm.Targets)
                {
                    if (target.DetectorViewModel.Detector.Name == changedTarget.DetectorViewModel.Detector.Name && target.DetectorViewModel.Assay.AreEqual(changedTarget.DetectorViewModel.Assay))
                    {
                        ctrlTargetSelect4Absolute.setItemQuantity(target, changedTarget.Quantity);
                        updataeTargetsWithSameSampleId(target);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a dilution series over the selected standards. The "×" sign is stripped, and the
        /// rest is parsed either as a fraction or as a plain number. Example: "×1/10" becomes
        /// "1/10", giving a gradient of 0.1.
        /// </summary>
        private void ctrlTargetSelect4Absolute_OnStandardGradientSelectionChanged(string value)
        {
            string strV = value.Replace("×", "");

            double gradient = 1;
            if (strV.Contains("/"))
            {
                var fractionParts = strV.Split('/');
                gradient = double.Parse(fractionParts[0]) / double.Parse(fractionParts[1]);
            }
            else
            {
                gradient = double.Parse(strV);
            }

            List<WellViewModel> wvs = new List<WellViewModel>(ctrlPlate.SelectCell);
            // Wells are walked in WellIndex order, so the series follows plate order rather than
            // the order in which the wells were clicked.
            wvs.Sort((a, b) => a.WellIndex.CompareTo(b.WellIndex));

            double firstQuantity = 0;
            string firstTargetName = null;
            foreach (var well in wvs)
            {
                foreach (var target in well.Targets)
                {
                    if (target.TaskType == AssayTaskType.Standard)
                    {
                        // The first standard with a nonzero quantity seeds the series. A standard
                        // holding 0 leaves firstQuantity at 0, so the next standard becomes the
                        // seed instead.
                        if (firstQuantity == 0)
                        {
                            firstQuantity = target.Quantity;
                            firstTargetName = target.AlleleDspName;
                        }
                        else if (firstTargetName == target.AlleleDspName)
                        {
                            // Each later standard with the same display name gets the previous
                            // value times the gradient. Example: seed 1000 in A1 with gradient 0.1
                            // gives A2 100 and A3 10. Standards with another display name are left
                            // unchanged.
                            firstQuantity = firstQuantity * gradient;
                            ctrlTargetSelect4Absolute.setItemQuantity(target, firstQuantity);
                            updataeTargetsWithSameSampleId(target);
                        }
                    }
                }
            }
        }

        private void ctrlTargetSelect4Absolute_OnTargetCheckChanged(TargetSelectViewModel changedTarget)
        {
            // Absolute and relative quantification fill wells tube by tube in groups; every other
            // type toggles the target well by well in the else branch.
            if (MainPage.BaseDocument.Experiment.Experiment_Property.ExperimentType == ExperimentType.AbsoluteQuantification || MainPage.BaseDocument.Experiment.Experiment_Property.ExperimentType == ExperimentType.RelativeQuantification)
            {
                //getSelectTargetInfo
                var changedTargets = ctrlTargetSelect4Absolute.DetectorList.Where(x => x.TargetName == changedTarget.TargetName).ToList();
                // Each distinct tube among the panel entries with this target name needs its own
                // well. Example: 3 tubes with 2 wells selected triggers the warning, while 2 tubes
                // with 3 wells passes.
                int tubeCount = changedTargets.GroupBy(x => x.TubeName).Count();
                var tubeNames = changedTargets.Select(x => x.TubeName).Distinct().ToList();
                int wellCount = ctrlPlate.SelectCell.Count;
                if (tubeCount > wellCount)
                {
                    //提示孔位数量不够
                    MsgBox.ShowWarning(I18nHelper.GetMessage("SetupView.Message.selectHoleNotEnough"));

                    //取消选择
                    ctrlTargetSelect4Absolute.fireEvents = false;
                    // The tick is reverted with the panel's fireEvents switched off around it, so
                    // the revert is not handled as a new user change.
                    ctrlTargetSelect4Absolute.DetectorList.FirstOrDefault(x => x.TargetName == changedTarget.TargetName && x.Visible.GetValueOrDefault()).IsChecked = false;
                    ctrlTargetSelect4Absolute.fireEvents = true;

                    return;

                }
                //clear all
                foreach (var well in ctrlPlate.SelectCell)
                {
                    // Every selected well is wiped before any refill: its group is reset to 0, its
                    // targets are removed and their panel entries are cleared. Unticking therefore
                    // empties the selection, and ticking replaces whatever was there.
                    well.Well.GroupIndex = 0;
                    if (well.Targets.Count > 0)
                    {
                        foreach (var target in well.Targets)
                        {
                            //clear pannel中的选中样式
                            clearSelectTargets(ctrlTargetSelect4Absolute.DetectorList, ctrlTargetSelect4Absolute.DetectorList.Where(x => x.TargetName == target.TargetName && x.Channel == target.Channel).ToArray());
                        }
                        well.Targets.Clear();
                    }
                }
                //如果是选中
                if (changedTarget.IsChecked == true)
                {
                    // The fill works on a copy, so sorting it does not reorder ctrlPlate's own
                    // selection list.
                    var wellList = ctrlPlate.SelectCell.ToList();
                    List<WellViewModel> allSelectList = new List<WellViewModel>();
                    foreach (var item in wellList)
                    {
                        allSelectList.Add(item);
                    }
                    //如果列排序则按照列
                    if (MainPage.BaseDocument.Experiment.Detector_Collection.SingleOrDefault(x => x.Name == changedTarget.TargetName).TubeArrangement == "Vertical")
                    {
                        // When the target's detector arranges its tubes "Vertical", wells are
                        // ordered by CComparer (ColCount first, then WellIndex). Otherwise the
                        // selection order is kept.
                        allSelectList.Sort(new CComparer());
                    }

                    int currentWellIndex = 0;
                    // Integer division, so surplus wells stay empty. Example: 7 wells and 2 tubes
                    // give 3 groups; 6 wells are filled and the seventh is left without targets.
                    int wellGroupCount = allSelectList.Count / tubeCount;//wellGroupCount 代表在这次操作中每个分组都会被赋值的次数，所以他就是groupIndex 刷新的数量

                    for (int g = 0; g < wellGroupCount; g++)
                    {
                        // Each group takes the next counter value, and every well in that group
                        // (one per tube) is stamped with it.
                        GroupIndex++;
                        foreach (var tubeName in tubeNames)
                        {
                            //这里可能有时s，a所以先找一些然后放到一个个的可用的well 里面
                            var waitForAddTargets = changedTargets.Where(x => x.TubeName == tubeName).ToList();

                            // currentWellIndex advances once per tube across all groups. Because
                            // wellGroupCount times tubeCount is never more than the well count, it
                            // stays in range.
                            var currentWell = allSelectList[currentWellIndex];
                            currentWell.Well.GroupIndex = GroupIndex;
                            foreach (var waitForAddTarget in waitForAddTargets)
                            {
                                // The new well target may inherit task and quantity from other
                                // wells with the same sample. When it differs from the panel item,
                                // the panel is updated to show the inherited values.
                                TargetSelectViewModel targetInWell = createTsvmRqAndAbs(currentWell, waitForAddTarget);
                                currentWell.Targets.Add(targetInWell);
                                if (waitForAddTarget.TaskType != targetInWell.TaskType)
                                {
                                    ctrlTargetSelect4Absolute.setItemTaskType(waitForAddTarget, targetInWell.TaskType);
                                    if (targetInWell.TaskType == AssayTaskType.Standard)
                                    {
                                        ctrlTargetSelect4Absolute.setItemQuantity(waitForAddTarget, targetInWell.Quantity);
                                    }
                                }
                            }
                            currentWellIndex++;
                        }
                    }
                }
            }
            else
            {
                foreach (WellViewModel wellvm in ctrlPlate.SelectCell)
                {
                    // Looked up by target name only; it is used by the SNP branch to tell whether
                    // the well already holds this target.
                    var targetInWell = wellvm.Targets.FirstOrDefault(x => x.TargetName == changedTarget.TargetName);
                    //实验不属于相对和绝对定量
                    if (MainPage.BaseDocument.Experiment.Experiment_Property.ExperimentType == ExperimentType.AbsoluteQuantification || MainPage.BaseDocument.Experiment.Experiment_Property.ExperimentType == ExperimentType.QualitativeDetection)
                    {
                        // 孔内有选中的noCp位点或者没选中
                        if (wellvm.Targets.Count > 0)
                        {
                            // For the types tested here, a channel holds one target. The first
                            // well target in the changed target's channel is removed and its panel
                            // entries are cleared, whether the change is a check or an uncheck.
                            // The loop stops right after Remove, so at most one target per well is
                            // removed.
                            foreach (var target in wellvm.Targets)
                            {
                                if (target.Channel == changedTarget.Channel)
                                {
                                    //清除与这个target 有关的全部的target
                                    clearSelectTargets(ctrlTargetSelect4Absolute.DetectorList, ctrlTargetSelect4Absolute.DetectorList.Where(x => x.TargetName == target.TargetName && x.Channel == target.Channel).ToArray());
                                    wellvm.Targets.Remove(target);
                                    break;
                                }
                            }
                        }
                    }
                    else if (MainPage.BaseDocument.Experiment.Experiment_Property.ExperimentType == ExperimentType.SNP)
                    {
                        // For SNP, a channel conflict is resolved only when ticking a target the
                        // well does not yet have. The replaced target's panel entries are cleared
                        // across all channels with that name.
                        if (changedTarget.IsChecked == true && targetInWell == null)
                        {
                            foreach (var target in wellvm.Targets)
                            {
                                if (target.Channel == changedTarget.Channel)
                                {
                                    //清除与这个target 有关的全部的target
                                    clearSelectTargets(ctrlTargetSelect4Absolute.DetectorList, ctrlTargetSelect4Absolute.DetectorList.Where(x => x.TargetName == target.TargetName).ToArray());
                                    wellvm.Targets.Remove(target);
                                    break;
                                }
                            }
                        }
                    }
                    //snp 定量前设定这个
                    DetectorDisplayViewModels ddvm = changedTarget.DetectorViewModel;
                    // The common add/remove step matches by detector name and dye name, which is
                    // stricter than the name-only lookup used above.
                    var targetRqOrAbs = wellvm.Targets.FirstOrDefault(x => x.TargetName == ddvm.Assay.Detector.Name && x.DyeName == ddvm.Assay.DyeName);
                    if (changedTarget.IsChecked == true && targetRqOrAbs == null)
                    {

                        // A channel reserved for the passive reference dye is refused. Setting
                        // IsChecked to false then reverts the tick in the panel.
                        if (checkCanAddTarget(wellvm, ddvm.Assay.ChannelIndex))
                        {
                            TargetSelectViewModel newTarget = createTsvmRqAndAbs(wellvm, changedTarget);
                            wellvm.Targets.Add(newTarget);
                            if (changedTarget.TaskType != newTarget.TaskType)
                            {
                                ctrlTargetSelect4Absolute.setItemTaskType(changedTarget, newTarget.TaskType);
                                if (newTarget.TaskType == AssayTaskType.Standard)
                                {
                                    ctrlTargetSelect4Absolute.setItemQuantity(changedTarget, newTarget.Quantity);
                                }
                            }
                        }
                        else
                        {
                            changedTarget.IsChecked = false;
                        }
                    }
                    else if (changedTarget.IsChecked == false && targetRqOrAbs != null)
                    {
                        // Unticking removes the well's target and zeroes the panel quantity; a
                        // tick or untick that matches the well's current state does nothing here.
                        wellvm.Targets.Remove(targetRqOrAbs);
                        ctrlTargetSelect4Absolute.setItemQuantity(changedTarget, 0);
                    }
                }

            }
            // The flag is raised on the well-info control only for the time of this plate-to-table
            // sync.
            ctrlWellInfo.isTargetSetting = true;
            PlateSelectWellsHelper.WellTable2WellInfoSelect(ctrlWellInfo, ctrlPlate);
            ctrlWellInfo.isTargetSetting = false;

        }

        /// <summary>
        /// Clones the panel item for this well. If the well has a sample id, other wells with that
        /// sample whose first target has the same name are searched. The first of their targets in
        /// the same channel supplies task type and quantity, so one sample keeps one setting per
        /// target. Otherwise the task is Unknown with quantity 0.
        /// </summary>
        private TargetSelectViewModel createTsvmRqAndAbs(WellViewModel wvm, TargetSelectViewModel changedTarget)
        {
            TargetSelectViewModel tsvmRqorAbs = changedTarget.Clone(wvm);
            tsvmRqorAbs.Well = wvm;

            bool findSameSampleTarget = false;
            if (!string.IsNullOrEmpty(wvm.SampleId))
            {
                List<WellViewModel> wellWithSameSample = getAllWellWithSameSampleIdAndTarget(wvm.WellIndex, changedTarget.TargetName, wvm.SampleId);
                if (wellWithSameSample.Count > 0)
                {
                    IEnumerable<TargetSelectViewModel> targetInWellWithSameSample = wellWithSameSample.SelectMany(w => w.Targets.Where(t => t.Channel == changedTarget.Channel));
                    if (targetInWellWithSameSample.Count() > 0)
                    {
                        tsvmRqorAbs.TaskType = targetInWellWithSameSample.ElementAt(0).TaskType;
                        tsvmRqorAbs.Quantity = targetInWellWithSameSample.ElementAt(0).Quantity;
                        findSameSampleTarget = true;
                    }
                }
            }

            if (!findSameSampleTarget)
            {
                tsvmRqorAbs.Quantity = 0;
                tsvmRqorAbs.TaskType = AssayTaskType.UnKnown;
            }
            return tsvmRqorAbs;
        }

        /// <summary>
        /// Unticks each given panel item and resets its task to None and its quantity to 0. A null
        /// array does nothing.
        /// </summary>
        private void clearSelectTargets(ObservableCollection<TargetSelectViewModel> list, params TargetSelectViewModel[] targets)
        {
            if (targets == null)
            {
                return;
            }
            foreach (var target in targets)
            {
                ctrlTargetSelect4Absolute.setItemCheckStatus(target, false);
                ctrlTargetSelect4Absolute.setItemTaskType(target, AssayTaskType.None);
                ctrlTargetSelect4Absolute.setItemQuantity(target, 0);
            }
        }

        /// <summary>
        /// Rebuilds every panel entry from the selection. The first selected well that holds a
        /// matching target (same detector name and equal assay) decides the tick and task, so with
        /// mixed wells the earliest one wins. A quantity is shown only for Standard tasks. Entries
        /// found in no selected well are reset.
        /// </summary>
        private void onWellSelectedWhenAbsAndRq()
        {
            foreach (var targetSelect in ctrlTargetSelect4Absolute.DetectorList)
            {
                TargetSelectViewModel targetInWell = null;
                foreach (WellViewModel wellvm in ctrlPlate.SelectCell)
                {
                    targetInWell = wellvm.Targets.FirstOrDefault(t => t.DetectorViewModel.Detector.Name == targetSelect.DetectorViewModel.Detector.Name && t.DetectorViewModel.Assay.AreEqual(targetSelect.DetectorViewModel.Assay));
                    if (targetInWell != null)
                    {
                        break;
                    }
                }
                if (targetInWell != null)
                {
                    ctrlTargetSelect4Absolute.setItemCheckStatus(targetSelect, true);
                    ctrlTargetSelect4Absolute.setItemTaskType(targetSelect, targetInWell.TaskType);
                    if (targetInWell.TaskType == AssayTaskType.Standard)
                    {
                        ctrlTargetSelect4Absolute.setItemQuantity(targetSelect, targetInWell.Quantity);
                    }
                    else
                    {
                        ctrlTargetSelect4Absolute.setItemQuantity(targetSelect, 0);
                    }
                }
                else
                {
                    ctrlTargetSelect4Absolute.setItemTaskType(targetSelect, AssayTaskType.None);
                    ctrlTargetSelect4Absolute.setItemQuantity(targetSelect, 0);
                    ctrlTargetSelect4Absolute.setItemCheckStatus(targetSelect, false);
                }
            }
        }

        private void dgwellInfo_SelectedCellsChanged(object sender, Microsoft.Windows.Controls.SelectedCellsChangedEventArgs e)
        {
            // Ignored while the table is being built or is already changing its selection, which
            // stops plate and table from echoing each other.
            if (ctrlWellInfo.isWellInfoCreating || ctrlWellInfo.iswellTable_SelectedCellsChanging)
            {
                return;
            }

            // One event after a target add or delete is swallowed, and the flag is reset so the
            // next event is handled.
            if (ctrlWellInfo.IsTargetAddedOrDeleted)
            {
                ctrlWellInfo.IsTargetAddedOrDeleted = false;
                return;
            }

            if (!ctrlPlate._isWellCtrlTableSelectedCellsChangedEnabled)
            {
                return;
            }

            // The plate's flag blocks re-entry during the sync. The finally block re-enables it
            // even if the sync throws.
            ctrlPlate._isWellCtrlTableSelectedCellsChangedEnabled = false;
            try
            {
                PlateSelectWellsHelper.WellInfo2WellTableSelect(ctrlWellInfo, ctrlPlate);
                if (!ctrlWellInfo.iswellTable_SelectedCellsChanging)
                {
                    ctrlPlate.ExecuteWellCtrlTableSelectedCellsChanged();
                }
            }
            finally
            {
                ctrlPlate._isWellCtrlTableSelectedCellsChangedEnabled = true;
            }
        }

        /// <summary>
        /// Pasting a single copied well writes it into every selected well. Pasting several keeps
        /// their layout, offset so that the first copied well lands on the first selected well.
        /// Example: copied wells 0, 1 and 2 with well 10 selected first paste into 10, 11 and 12.
        /// </summary>
        private void miPaste_Click(object sender, RoutedEventArgs e)
        {
            if (!ctrlPlate.canFill())
            {
                return;
            }
            if (ctrlPlate.copyedList.Count == 1)
            {
                foreach (WellViewModel wellvm in ctrlPlate.SelectCell)
                {
                    ctrlPlate.Paste(ctrlPlate.copyedList[0], wellvm);
                }
                ctrlWellInfo.createWellTables();
                PlateSelectWellsHelper.WellTable2WellInfoSelect(ctrlWellInfo, ctrlPlate);
            }
            else
            {
                int forward = ctrlPlate.SelectCell[0].WellIndex - ctrlPlate.copyedList[0].WellIndex;
                ushort WellCount = ctrlPlate.plateViewModel.PlateViewModel.ExperimentViewModel.Experiment.Plate.PlateType.WellCount;

                for (int i = 0; i < ctrlPlate.copyedList.Count; i++)
                {
                    WellViewModel copiedWell = ctrlPlate.copyedList[i];
                    // Empty copied wells are skipped, so they do not overwrite target wells.
                    // Destinations at or past the plate's WellCount are dropped.
                    if (!ctrlPlate.isWellEmpty(copiedWell))
                    {
                        int idxEnd = ctrlPlate.copyedList[i].WellIndex + forward;
                        if (idxEnd < WellCount)
                        {
                            WellViewModel wvmEnd = ctrlPlate.plateViewModel.PlateViewModel.GetWellByIndex(idxEnd);
                            ctrlPlate.Paste(copiedWell, wvmEnd);
                            ctrlWellInfo.createWellTables();
                            PlateSelectWellsHelper.WellTable2WellInfoSelect(ctrlWellInfo, ctrlPlate);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes targets and group numbers from the selected wells and blanks the Target of their
        /// table rows; samples are kept. The panels are then rebuilt from the new well state.
        /// </summary>
        private void miClearTarget_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in ctrlPlate.SelectCell)
            {
                item.Targets.Clear();
                item.Well.GroupIndex = 0;
                foreach (var info in ctrlWellInfo.WellInfos.Where(x => x.Well.WellIndex == item.WellIndex).ToList())
                {
                    info.Target = null;
                }
            }
            SampleAndTargetSelectReflect();
        }

        /// <summary>
        /// Same as clearing targets, but each selected well's sample is also removed.
        /// </summary>
        private void miClearAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in ctrlPlate.SelectCell)
            {
                item.Targets.Clear();
                item.Well.GroupIndex = 0;
                item.Sample = null;
                foreach (var info in ctrlWellInfo.WellInfos.Where(x => x.Well.WellIndex == item.WellIndex).ToList())
                {
                    info.Target = null;
                }
            }
            SampleAndTargetSelectReflect();

        }

        /// <summary>
        /// ChannelIndex is zero-based, so 1 is added before comparing with the channel of the
        /// passive reference dye. Example: ChannelIndex 1 is channel 2; if that dye sits on channel
        /// 2, an error is shown and false is returned. With no passive reference dye set, this
        /// always returns true.
        /// </summary>
        private bool checkCanAddTarget(WellViewModel wvm, int addChannelIndex)
        {
            int newTargetChannel = addChannelIndex + 1;
            var currentExperiment = MainPage.BaseDocument.Experiment;
            if (!string.IsNullOrWhiteSpace(currentExperiment.Experiment_Property.PassiveReferenceDyeName))
            {
                //获取Unknown 的dyename 与所在的通道
                var passiveReferenceChannel = currentExperiment.Dye_Collection.GetChannelByDye(currentExperiment.Experiment_Property.PassiveReferenceDyeName);
                if (newTargetChannel == passiveReferenceChannel)
                {
                    MsgBox.ShowError(string.Format(I18nHelper.GetMessage("SetupView.SetupPlate.ChannelXHasBeUsedAsPassiveReference"), newTargetChannel));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Page_Loaded binds wells only on the first load that happens after MainPage is set; the
        /// flag then flips to false.
        /// </summary>
        private bool _isFristLoad = true;
        /// <summary>
        /// While false, SampleSelectCtrl_Checked does nothing. ctrlPlate_OnWellSelectChanged clears
        /// it around SampleAndTargetSelectReflect.
        /// </summary>
        private bool targetChangeTrigger = true;

        /// <summary>
        /// Both checks show the same message: a sample is refused when the selection, or the
        /// selection compared with the sample's other wells, would give one target two task
        /// settings.
        /// </summary>
        private bool checkSampleCanAdd(SampleSelectViewModel ssvm)
        {
            string message = I18nHelper.GetMessage("SetupView.SetupPlate.SameTargetCannotSetDifferentTask");
            if (!checkAssayTaskTypeIsSame())
            {
                MsgBox.ShowError(message);
                return false;
            }

            if (!checkUnselectedDetectorTaskIsSameWithSelected(ssvm))
            {
                MsgBox.ShowError(message);
                return false;
            }

            return true;
        }

        private bool checkUnselectedDetectorTaskIsSameWithSelected(SampleSelectViewModel ssvm)
        {
            // Collects every target already set in the wells that hold this sample.
            List<TargetSelectViewModel> ts = allWells.Where(w => w.Targets.Count > 0 && w.SampleId == ssvm.SampleId).SelectMany(wt => wt.Targets).ToList();
            if (ts.Count > 0)
            {
                foreach (WellViewModel wellvm in ctrlPlate.SelectCell)
                {
                    if (wellvm.Targets.Count > 0)
                    {
                        foreach (var target in wellvm.Targets)
                        {
                            //如果这个样本中含有选中的位点
                            TargetSelectViewModel sameTarget = ts.FirstOrDefault(w => w.TargetName == target.TargetName && w.Channel == target.Channel);
                            if (sameTarget != null)
                            {
                                // A conflict is a different task type for the same name and
                                // channel. For Standard targets with the same assay name, a
                                // different quantity is also a conflict.
                                if (sameTarget.TaskType != target.TaskType || ((target.TaskType == AssayTaskType.Standard) && (target.AssayName == sameTarget.AssayName) && sameTarget.Quantity != target.Quantity))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Checks consistency inside the selection. The first target seen for each name and channel
        /// becomes the reference. Example: well A Standard 100 and well B Standard 10 with the same
        /// assay returns false.
        /// </summary>
        private bool checkAssayTaskTypeIsSame()
        {
            List<TargetSelectViewModel> tsList = new List<TargetSelectViewModel>();
            foreach (WellViewModel wellvm in ctrlPlate.SelectCell)
            {
                if (wellvm.Targets.Count > 0)
                {
                    foreach (var target in wellvm.Targets)
                    {
                        //如果已经添加了位点那么要校验位点id的一致性
                        TargetSelectViewModel sameTarget = tsList.FirstOrDefault(t => t.TargetName == target.TargetName && t.Channel == target.Channel);
                        if (sameTarget == null)
                        {
                            tsList.Add(target);
                        }
                        else
                        {
                            //当这两个选中的位置的任务类型不同时
                            if (sameTarget.TaskType != target.TaskType)
                            {
                                return false;
                            }
                            else if ((target.TaskType == AssayTaskType.Standard) && (target.AssayName == sameTarget.AssayName) && sameTarget.Quantity != target.Quantity)
                            {
                                return false;
                            }
                        }
                    };
                }
            }

            return true;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Binding needs MainPage and the PlateSettingViewModel DataContext, so it waits for
            // the first load after MainPage is set.
            if (MainPage != null && _isFristLoad)
            {
                initPlateWells();
                ctrlPlate.SelectFirstCell();
                _isFristLoad = !_isFristLoad;

            }

            // The target and sample panels are usable only while some well is selected.
            if (ctrlPlate.SelectCell == null || ctrlPlate.SelectCell.Count == 0)
            {
                ctrlTargetSelect4Absolute.IsEnabled = false;
                SampleSelectCtrl.IsSampleEnabled = false;
            }
            else
            {
                ctrlTargetSelect4Absolute.IsEnabled = true;
                SampleSelectCtrl.IsSampleEnabled = true;
            }


            if (ctrlPlate.SelectCell != null && ctrlPlate.SelectCell.Count == 0)
            {
                ctrlPlate.selectFirstWell();
            }
            // Starts in the plate view; rdPlate_Checked shows the grid and hides the table.
            rdPlate.IsChecked = true;

        }

        private void initPlateWells()
        {
            // Data_Context must hold a PlateSettingViewModel whose Wells is a sequence of rows.
            PlateViewModel plateViewmodel = (this.Data_Context as PlateSettingViewModel).Wells;
            // Seeds the counter with the highest group on the plate. Example: existing groups 0, 3
            // and 5 give 5, so the next filled group becomes 6.
            GroupIndex = plateViewmodel.Max(x => x.RowWells.Max(y => y.Well.GroupIndex));
            ctrlPlate.InitDataBind(plateViewmodel);
            ctrlWellInfo.InitDataBind(plateViewmodel);
        }

        private void SampleSelectCtrl_Checked(object sender, RoutedEventArgs e)
        {

            // Skipped while the panel is being synced from the selection, so a programmatic tick
            // does not rewrite wells.
            if (targetChangeTrigger)
            {
                var sample = SampleSelectCtrl.CheckSample;
                if (sample.IsChecked == true)
                {
                    // Samples are single-choice: ticking one unticks the rest, and the ticked
                    // sample is assigned to every selected well.
                    foreach (var item in SampleSelectCtrl.SampleList.Where(x => x != sample))
                    {
                        item.IsChecked = false;
                    }
                    //选中选中
                    foreach (WellViewModel wellvm in ctrlPlate.SelectCell)
                    {
                        wellvm.Sample = sample.Sample;
                    }
                }
                else if (sample.IsChecked == false)
                {

                    foreach (WellViewModel wellvm in ctrlPlate.SelectCell)
                    {
                        // Unticking clears only the selected wells that hold that sample; wells
                        // with another sample keep theirs.
                        if (wellvm.Sample != null && wellvm.Sample.SampleId == sample.Sample.SampleId)
                        {
                            wellvm.Sample = null;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Cached on first read, so it must not be read before ctrlPlate's wells are bound.
        /// </summary>
        private List<WellViewModel> allWells
        {
            get
            {
                if (_allWells == null)
                {
                    _allWells = ctrlPlate.WellViewModelList;
                }

                return _allWells;
            }
        }

        /// <summary>
        /// Copies the task type to each target with the same name and channel in other wells with
        /// the same sample. The quantity is copied only when the assay name matches and the task is
        /// Standard. A well without a sample id changes nothing.
        /// </summary>
        private void updataeTargetsWithSameSampleId(TargetSelectViewModel currentTarget)
        {
            if (string.IsNullOrEmpty(currentTarget.Well.SampleId))
            {
                return;
            }
            foreach (WellViewModel well in allWells)
            {
                if (well.WellIndex != currentTarget.Well.WellIndex && well.SampleId == currentTarget.Well.SampleId)
                {
                    foreach (TargetSelectViewModel target in well.Targets)
                    {
                        if (currentTarget.TargetName == target.TargetName && currentTarget.Channel == target.Channel)
                        {
                            target.TaskType = currentTarget.TaskType;
                            if (currentTarget.AssayName == target.AssayName && (target.TaskType == AssayTaskType.Standard))
                            {
                                target.Quantity = currentTarget.Quantity;
                            }
                        }
                    }
                }
            }
        }

        private WellViewModel getFirstWellWithSameSampleIdAndTarget(int currentWellIdx, string targetName, string sampleId)
        {
            if (string.IsNullOrEmpty(targetName) || string.IsNullOrEmpty(sampleId))
            {
                return null;
            }
            // Only each well's first target is compared with the name, so a matching target stored
            // later in a well is not found.
            return allWells.FirstOrDefault(w => w.WellIndex != currentWellIdx && w.SampleId == sampleId && w.Targets.Count > 0 && w.Targets[0].TargetName == targetName);
        }

        private List<WellViewModel> getAllWellWithSameSampleIdAndTarget(int currentWellIdx, string targetName, string sampleId)
        {
            if (string.IsNullOrEmpty(targetName) || string.IsNullOrEmpty(sampleId))
            {
                return null;
            }
            // Returns null, not an empty list, for an empty name or sample id. As above, only a
            // well's first target name is compared.
            return allWells.Where(w => w.WellIndex != currentWellIdx && w.SampleId == sampleId && w.Targets.Count > 0 && w.Targets[0].TargetName == targetName).ToList();
        }

        private void ctrlPlate_OnWellSelectChanged(object sender, Microsoft.Windows.Controls.SelectedCellsChangedEventArgs e)
        {


            // Panels are enabled only while some well is selected.
            if (ctrlPlate.SelectCell == null || ctrlPlate.SelectCell.Count == 0)
            {
                ctrlTargetSelect4Absolute.IsEnabled = false;
                SampleSelectCtrl.IsSampleEnabled = false;
            }
            else
            {
                ctrlTargetSelect4Absolute.IsEnabled = true;
                SampleSelectCtrl.IsSampleEnabled = true;
            }

            // Muting the sample handler before the sync stops SampleAndTargetSelectReflect from
            // writing samples back into the wells it is reading.
            targetChangeTrigger = false;
            if (ctrlPlate.SelectCell.FirstOrDefault() == null)
            {
                ctrlTargetSelect4Absolute.IsEnabled = false;
                SampleSelectCtrl.IsSampleEnabled = false;
                return;
            }

            SampleAndTargetSelectReflect();
            targetChangeTrigger = true;

            // After the panels, the table selection is synced and refreshed to match the plate.
            PlateSelectWellsHelper.WellTable2WellInfoSelect(ctrlWellInfo, ctrlPlate);
            ctrlWellInfo.SelectionChanged();
        }

        /// <summary>
        /// Refreshes only the panel ticks, without touching the well table selection.
        /// </summary>
        private void ctrlPlate_OnWellSelectChangedUpdate(object sender, Microsoft.Windows.Controls.SelectedCellsChangedEventArgs e)
        {
            SampleAndTargetSelectReflect();

        }

        /// <summary>
        /// Rebuilds the target panel, then ticks each sample held by at least one selected well.
        /// Example: three wells selected and only one holding sample S still ticks S.
        /// </summary>
        public void SampleAndTargetSelectReflect()
        {
            onWellSelectedWhenAbsAndRq();

            foreach (SampleSelectViewModel ssvm in SampleSelectCtrl.SampleList)
            {
                int cnt = 0;
                foreach (WellViewModel wellvm in ctrlPlate.SelectCell)
                {
                    if (wellvm.Sample != null && wellvm.Sample.SampleId == ssvm.SampleId)
                    {
                        cnt++;
                    }
                }
                if (cnt > 0)
                {
                    SampleSelectCtrl.SetSampleCheckStatus(ssvm, true);
                }
                else if (cnt == 0)
                {
                    SampleSelectCtrl.SetSampleCheckStatus(ssvm, false);
                }
            }
        }

        /// <summary>
        /// The sample and target panels can be used only while the plate's first tab is shown.
        /// </summary>
        private void ctrlPlate_OnTabChanged(object sender, EventArgs e)
        {
            TabControl tc = (TabControl)sender;
            SampleSelectCtrl.IsEnabled = tc.SelectedIndex == 0;
            ctrlTargetSelect4Absolute.IsEnabled = tc.SelectedIndex == 0;
        }

        private void BaseDocument_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of IsRunning re-evaluates the lock; other document properties are
            // ignored.
            if (e.PropertyName == "IsRunning")
            {
                PcrDocument selectedDocument = sender as PcrDocument;
                controlPlateEnable(selectedDocument);
            }
        }

        /// <summary>
        /// Read from the current document each time, so MainPage must be set.
        /// </summary>
        IEnumerable<ColumnDef> SampleColumns { get { return MainPage.BaseDocument.Experiment.ColumnSetting.GetSampleColumns(); } }

        private void initSampleColComboBox()
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach (var coldef in SampleColumns)
            {
                // Keys are column names and values are localized captions. The sample id and color
                // columns cannot be chosen as display columns.
                if (coldef.Name != KnownColumns.SampleId && coldef.Name != KnownColumns.Color)
                {
                    dictionary.Add(coldef.Name, coldef.GetLocalizedName());
                }
            }

            //定量样本选择那里删除color，SampleID 灰
            cmbDisplayCols.ItemsSource = dictionary;

            //  SampleSelectControl DisplayCol为空要读作业的配置， 不空为已经在界面配置了。 
            if (string.IsNullOrEmpty(SampleSelectCtrl.DisplayCol))
            {
                //初始显示列，首先读cbs文件，cbs文件没有配置的话就用默认的sample name
                var displayCol = ViewStateHelper.GetPlateSampleColumnName(MainPage.BaseDocument.Experiment.ViewState);
                if (string.IsNullOrEmpty(displayCol))
                {
                    displayCol = KnownColumns.SampleName;

                }
                SampleSelectCtrl.DisplayCol = displayCol;
                // The index comes from the dictionary's key order; a saved column not in the list
                // gives -1, which leaves nothing selected.
                cmbDisplayCols.SelectedIndex = dictionary.Keys.ToList().IndexOf(SampleSelectCtrl.DisplayCol);
            }

            //wellinfo 的顺序选择框， 根据Horizontal 和 Vertical来选择
            List<KeyValuePair<string, string>> displayVh = new List<KeyValuePair<string, string>>();
            // The keys "1" and "2" are what cmbDisplayVH_SelectionChanged passes to
            // ctrlWellInfo.Sort.
            var item1 = new KeyValuePair<string, string>("1", I18nHelper.GetMessage("SetupView.Target.Horizontal"));
            var item2 = new KeyValuePair<string, string>("2", I18nHelper.GetMessage("SetupView.Target.Vertical"));
            displayVh.Add(item1);
            displayVh.Add(item2);
            cmbDisplayVH.SelectedValuePath = "Key";
            cmbDisplayVH.DisplayMemberPath = "Value";
            cmbDisplayVH.ItemsSource = displayVh;
            cmbDisplayVH.SelectedIndex = 0;

        }

        /// <summary>
        /// The chosen column is applied to both the plate and the sample panel, then stored in the
        /// view state so the next initSampleColComboBox restores it.
        /// </summary>
        private void cmbDisplayCols_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            string colName = ((KeyValuePair<string, string>)e.AddedItems[0]).Key;

            ctrlPlate.DisplayColumn = colName;

            SampleSelectCtrl.DisplayCol = colName;

            //save the SampleColName
            ViewStateHelper.SetPlateSampleColumnName(MainPage.BaseDocument.Experiment.ViewState, colName);
        }

        /// <summary>
        /// Rebinds the panels from the current document. The lock from controlPlateEnable is
        /// applied last, so it has the final word on well editing.
        /// </summary>
        public void initDataSource()
        {
            ctrlTargetSelect4Absolute.Visibility = Visibility.Visible;
            ctrlTargetSelect4Absolute.InitDataBind(MainPage.BaseDocument.ExperimentViewModel.BaseInfoViewModel.Detectors);
            registerAbsEvents();

            // Qualitative detection and SNP get the panel's alternate column display.
            if(MainPage.BaseDocument.Experiment.Experiment_Property.ExperimentType == ExperimentType.QualitativeDetection || MainPage.BaseDocument.Experiment.Experiment_Property.ExperimentType == ExperimentType.SNP)
            {
                ctrlTargetSelect4Absolute.SetColumnDisPlay();
            }

            SampleSelectCtrl.InitDataBind(MainPage.BaseDocument.ExperimentViewModel);

            initSampleColComboBox();

            ctrlPlate.SampleList = this.MainPage.BaseDocument.ExperimentViewModel.SampleInfoViewModel.Samples;

            // A document that cannot be edited disables the whole page, no matter how the later
            // lock turns out.
            this.IsEnabled = _MainPage.BaseDocument.IsDocumentEditAble;

            //viewmodel中通过MainPage.BaseDocument.Experiment.Experiment_Property.ExperimentType来获取样本列表，基因分型时为samples，
            if (!ExperimentPurpose.IsNormalExperiment(_MainPage.BaseDocument.Experiment))
            {
                //基因分型隐藏样本
                gridSample.Visibility = Visibility.Collapsed;
                // Outside normal experiments the sample row is hidden and its height set to 0, so
                // it takes no space.
                this.gridTargetAndSample.RowDefinitions[2].Height = new GridLength(0);
            }

            controlPlateEnable(_MainPage.BaseDocument);
        }

        //导入site信息后会发生的内容
        private void PlateSettingViewModel_OnSetupOptionsImported(object sender, EventArgs e)
        {
            // An import can replace detectors, samples and wells, so the panels are rebound before
            // the wells.
            initDataSource();

            initPlateWells();

            ctrlPlate.SetPlateAsRenderSize();
        }

        /// <summary>
        /// The setter subscribes to document events and fills the panels, so it must be set before
        /// the page is used. Each assignment first removes the subscriptions to the previous page.
        /// </summary>
        public IPcrMainPage MainPage
        {
            get { return _MainPage; }
            set
            {
                // Detaches from the previous document first, so an old document does not keep
                // calling this page.
                if (_MainPage != null)
                {
                    _MainPage.BaseDocument.ExperimentViewModel.PlateSettingViewModel.OnSetupOptionsImported -= this.PlateSettingViewModel_OnSetupOptionsImported;
                    _MainPage.BaseDocument.PropertyChanged -= BaseDocument_PropertyChanged;
                }
                _MainPage = value;
                if (_MainPage == null) return;
                // Subscribes to imports before filling the panels; the run-state handler is
                // attached after initDataSource.
                _MainPage.BaseDocument.ExperimentViewModel.PlateSettingViewModel.OnSetupOptionsImported += new System.EventHandler(this.PlateSettingViewModel_OnSetupOptionsImported);
                initDataSource();
                _MainPage.BaseDocument.PropertyChanged += BaseDocument_PropertyChanged;
            }
        }

        public object Data_Context
        {
            get { return this.DataContext; }
            set
            {
                this.DataContext = value;
            }
        }

        /// <summary>The target and sample lists may have been rebuilt on the other pages: their ticks follow the selected wells again.</summary>
        public void PageNavigated()
        {
            // With nothing selected, the ticks are left as they are.
            if (ctrlPlate.SelectCell != null && ctrlPlate.SelectCell.Count > 0)
            {
                SampleAndTargetSelectReflect();
            }
        }

        public bool RequireNavigateOut()
        {

            // Pending dispatcher work is processed first, so the edit commit below sees the latest
            // UI state.
            DispatcherHelper.DoEvents();
            this.ctrlTargetSelect4Absolute.CommitEdit();
            MainPage.BaseDocument.ExperimentViewModel.OnContentChanged();
            // Analysis-setting changes are announced only when the experiment already has results.
            // Navigation is never blocked.
            if (MainPage.BaseDocument.Experiment.HasResult() && MainPage.BaseDocument.ExperimentViewModel.AnalysisSettingInfoModel.IsSettingChanged())
            {
                MainPage.BaseDocument.ExperimentViewModel.AnalysisSettingInfoModel.FireSettingChanged();
            }
            return true;
        }

        public bool RequireNavigateIn()
        {
            return true;
        }

        private void rdPlate_Checked(object sender, RoutedEventArgs e)
        {
            // The null checks cover a Checked event raised before the named controls exist.
            if (rdPlate != null && ctrlPlate != null)
            {
                ctrlPlate.Visibility = Visibility.Visible;
                ctrlWellInfo.Visibility = Visibility.Hidden;
                cmbDisplayVH.Visibility = Visibility.Hidden;
                Style selectedStyle = (Style)this.FindResource("CustomBlueFontStyle");
                txtPlate.Style = selectedStyle;
                Style unselectedStyle = (Style)this.FindResource("CustomGrayFontStyle");
                txtWell.Style = unselectedStyle;
            }
        }

        private void rdWell_Checked(object sender, RoutedEventArgs e)
        {
            if (rdWell != null && ctrlPlate != null)
            {
                ctrlPlate.Visibility = Visibility.Hidden;
                ctrlWellInfo.Visibility = Visibility.Visible;
                cmbDisplayVH.Visibility = Visibility.Visible;
                Style selectedStyle = (Style)this.FindResource("CustomBlueFontStyle");
                txtWell.Style = selectedStyle;
                Style unselectedStyle = (Style)this.FindResource("CustomGrayFontStyle");
                txtPlate.Style = unselectedStyle;
                // The table view refreshes its selection when it becomes visible.
                ctrlWellInfo.SelectionChanged();
            }
        }

        public void Dispose()
        {
            ctrlPlate.Dispose();
            // Clearing MainPage runs the setter's detach step for the import and PropertyChanged
            // handlers.
            MainPage = null; // detaches the document's handlers
        }

        /// <summary>
        /// Orders wells by ColCount, then by WellIndex. It never returns 0, so two distinct wells
        /// always get a definite order.
        /// </summary>
        public class CComparer : IComparer<WellViewModel>
        {
            public int Compare(WellViewModel left, WellViewModel right)
            {
                if (left.ColCount > right.ColCount)
                {
                    return 1;
                }
                else if (left.ColCount == right.ColCount)
                {
                    if (left.WellIndex > right.WellIndex)
                    {
                        return 1;
                    }
                    else
                    {
                        return -1;
                    }
                }
                else
                {
                    return -1;
                }
            }
        }

        private void cmbDisplayVH_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            string colName = ((KeyValuePair<string, string>)e.AddedItems[0]).Key;

            // The selected key ("1" horizontal or "2" vertical) decides the order in which the
            // well table lists its rows.
            ctrlWellInfo.Sort(colName);
        }
    }
}
