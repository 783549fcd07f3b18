/*
 * Builds and caches the list of report sections an experiment can offer, and turns a chosen set of
 * section types into a printable fixed document. The list is derived once from the experiment's
 * samples, quantification and melt results and its experiment type. The same item objects are
 * handed out on every call, so their selection state is shared with whoever shows them. Document
 * building goes to a manager created on first use, which gets the current curve settings before
 * each build.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports
{
    internal class ConsolidatedReportHelper
    {
        public ExperimentViewModel ExperModel
        {
            get
            {
                return this._experModel;
            }
            set
            {
                this._experModel = value;
            }
        }

        public string ExperFileName
        {
            get
            {
                return this._experFileName;
            }
            set
            {
                this._experFileName = value;
            }
        }

        /// <summary>
        /// Reads through ExperModel, so ExperModel must be assigned before GetReportItems is first
        /// called or this throws a NullReferenceException.
        /// </summary>
        public Experiment Exper
        {
            get
            {
                return this.ExperModel.Experiment;
            }
        }

        public AmpCurveSettingViewModel AmpCurveSetting { get; set; }

        /// <summary>
        /// Before the first CreateDocument call there is no manager to compare against, so true is
        /// returned and a selected amplification curve counts as changed.
        /// </summary>
        public bool IsAmpCurveSettingChanged()
        {
            if (this._docMgr == null)
            {
                return true;
            }
            return this._docMgr.IsAmpCurveSettingChanged();
        }

        public RqCurveSettingViewModel RqCurveSetting { get; set; }

        /// <summary>
        /// Same rule as IsAmpCurveSettingChanged, for the relative-quantification plot settings.
        /// </summary>
        public bool IsRqCurveSettingChanged()
        {
            if (this._docMgr == null)
            {
                return true;
            }
            return this._docMgr.IsRqCurveSettingChanged();
        }

        public ConsolidatedReportHelper()
        {
            this._reportItems = new List<ConsolidatedReportItem>();
        }

        /// <summary>
        /// Builds the list on the first call and then returns the same cached instances. The static
        /// overload always yields at least five items, so the list is built only once.
        /// </summary>
        public IEnumerable<ConsolidatedReportItem> GetReportItems()
        {
            if (this._reportItems.Count == 0)
            {
                foreach (ConsolidatedReportItem item in GetReportItems(this.Exper))
                {
                    this._reportItems.Add(item);
                }
            }
            return this._reportItems;
        }

        public void Print(DocumentViewer docViewer)
        {
            docViewer.Print();
        }

        /// <summary>
        /// The manager is created once with the model and file name current at that moment, so
        /// later changes to ExperModel or ExperFileName do not reach it. The two curve settings are
        /// copied in again on every call.
        /// </summary>
        public FixedDocument CreateDocument(IEnumerable<ConsolidatedReportItemType> itemTypes, bool isSizeTest = false)
        {
            if (this._docMgr == null)
            {
                this._docMgr = new ConsolidatedReportDocumentManager(this._experModel, this._experFileName);
            }
            this._docMgr.AmpCurveSetting = this.AmpCurveSetting;
            this._docMgr.RqCurveSetting = this.RqCurveSetting;
            return this._docMgr.CreateDocument(itemTypes, isSizeTest);
        }

        /// <summary>
        /// Builds a document of only the detector, run program and plate plot sections, with
        /// isSizeTest set.
        /// </summary>
        public FixedDocument CreateDocumentForNeedActualHeight()
        {
            List<ConsolidatedReportItemType> list = new List<ConsolidatedReportItemType>();
            list.Add(ConsolidatedReportItemType.Detector);
            list.Add(ConsolidatedReportItemType.RunProgram);
            list.Add(ConsolidatedReportItemType.PlotPlate);
            return this.CreateDocument(list, true);
        }

        /// <summary>
        /// The order of adding sets both the checkbox order and the order of selected types the
        /// window compares. Example: a relative-quantification experiment with samples,
        /// quantification results, one standard result with three valid standards and no melt
        /// result gets 5 + 1 + 2 + 1 + 2 = 11 items.
        /// </summary>
        private static IEnumerable<ConsolidatedReportItem> GetReportItems(Experiment exper)
        {
            List<ConsolidatedReportItem> list = new List<ConsolidatedReportItem>();
            // Created unselectable, so this section stays selected and its checkbox is disabled.
            list.Add(ConsolidatedReportHelper.CreateItem(ConsolidatedReportItemType.ExperimentBaseInfo, false, true));
            list.Add(ConsolidatedReportHelper.CreateItem(ConsolidatedReportItemType.RunProgram, true, true));
            list.Add(ConsolidatedReportHelper.CreateItem(ConsolidatedReportItemType.Detector, true, true));
            list.Add(ConsolidatedReportHelper.CreateItem(ConsolidatedReportItemType.PlotPlate, true, true));
            list.Add(ConsolidatedReportHelper.CreateItem(ConsolidatedReportItemType.TablePlate, true, true));
            if (exper.Sample_Collection.Count > 0)
            {
                list.Add(ConsolidatedReportHelper.CreateItem(ConsolidatedReportItemType.Sample, true, true));
            }
            if (exper.HasQuanResult())
            {
                list.Add(ConsolidatedReportHelper.CreateItem(ConsolidatedReportItemType.AmpCurve, true, true));
                list.Add(ConsolidatedReportHelper.CreateItem(ConsolidatedReportItemType.TableQuanResult, true, true));
                // Offered only when at least one standard result has two or more valid standards.
                if ((from x in exper.Analysis.Result.StandardResults
                     where x.NumberOfValidStandard > 1
                     select x).Count<StandardCurveResult>() > 0)
                {
                    list.Add(ConsolidatedReportHelper.CreateItem(ConsolidatedReportItemType.StandardCurve, true, true));
                }
                if (exper.Experiment_Property.ExperimentType == ExperimentType.SnpGenotyping)
                {
                    list.Add(ConsolidatedReportHelper.CreateItem(ConsolidatedReportItemType.PlotSnpResult, true, true));
                    list.Add(ConsolidatedReportHelper.CreateItem(ConsolidatedReportItemType.TableSnpResult, true, true));
                }
                else if (exper.Experiment_Property.ExperimentType == ExperimentType.RelativeQuantification)
                {
                    list.Add(ConsolidatedReportHelper.CreateItem(ConsolidatedReportItemType.PlotRelativeResult, true, true));
                    list.Add(ConsolidatedReportHelper.CreateItem(ConsolidatedReportItemType.TableRelativeResult, true, true));
                }
            }
            if (exper.HasMeltResult())
            {
                list.Add(ConsolidatedReportHelper.CreateItem(ConsolidatedReportItemType.MeltingCurve, true, true));
                list.Add(ConsolidatedReportHelper.CreateItem(ConsolidatedReportItemType.DerivativeMeltingCurve, true, true));
                list.Add(ConsolidatedReportHelper.CreateItem(ConsolidatedReportItemType.MeltResult, true, true));
                if (exper.Experiment_Property.ExperimentType == ExperimentType.HighResolutionMelt)
                {
                    list.Add(ConsolidatedReportHelper.CreateItem(ConsolidatedReportItemType.HRMAlignedResult, true, true));
                    list.Add(ConsolidatedReportHelper.CreateItem(ConsolidatedReportItemType.HRMDifferenceResult, true, true));
                }
            }
            return list;
        }

        /// <summary>
        /// The display text is looked up by enum name, for example under the key
        /// ConsolidatedReportItemType.AmpCurve.
        /// </summary>
        private static ConsolidatedReportItem CreateItem(ConsolidatedReportItemType itemType, bool selectable, bool selected = true)
        {
            return new ConsolidatedReportItem(selected, selectable)
            {
                ItemType = itemType,
                Text = I18nHelper.GetMessage("ConsolidatedReportItemType." + itemType.ToString(), new object[0])
            };
        }

        private ExperimentViewModel _experModel;

        private string _experFileName;

        /// <summary>
        /// Stays null until the first CreateDocument call, and both change checks depend on that.
        /// </summary>
        private ConsolidatedReportDocumentManager _docMgr;

        private readonly IList<ConsolidatedReportItem> _reportItems;
    }
}
