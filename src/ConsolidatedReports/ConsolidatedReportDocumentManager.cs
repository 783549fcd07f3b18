/*
 * Builds a paginated WPF FixedDocument for a consolidated report from a list of report item types.
 * Each type is mapped to a display control, which is reused from a per-type cache or created on
 * demand. Cached amplification and relative-quantity controls are refreshed when their graph
 * settings differ from the snapshot taken after the last document. Controls are stacked onto
 * ReportPageControl pages by measured height, and paging table controls are split by rows across
 * pages with a fresh control instance per page. Afterwards every page receives its number and the
 * page total, and the curve settings just used are recorded for the next change check.
 */
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports
{
    /// <summary>
    /// 综合报告Document管理器
    /// </summary>
    internal class ConsolidatedReportDocumentManager
    {
        /// <summary> 图表标题控件高度 </summary>
        private const int CtrlTitleHeight = 20;

        /// <summary> 页纸宽 </summary>
        private const int PageWidth = 720;

        /// <summary>
        /// Passed to every created report control and page control, so all pages of a document show
        /// the same experiment.
        /// </summary>
        private readonly ExperimentViewModel experModel;
        private readonly string experFileName;

        public AmpCurveSettingViewModel AmpCurveSetting { get; set; }
        #region 变化判断
        /// <summary>
        /// Graph type in effect when the last document containing AmpCurve was built; null until
        /// then, so the first check always reports a change.
        /// </summary>
        private AmpCurveSettingViewModel _lastAmpCurveSetting;
        /// <summary>
        /// Only GraphType is compared, so changing any other property of AmpCurveSetting leaves a
        /// cached amplification control as it was.
        /// </summary>
        public bool IsAmpCurveSettingChanged()
        {
            if (_lastAmpCurveSetting == null)
            {
                return true;
            }
            if (_lastAmpCurveSetting.GraphType != AmpCurveSetting.GraphType)//图形样式改变
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Called by CreateDocument after layout, copying only GraphType into the snapshot that
        /// IsAmpCurveSettingChanged compares against.
        /// </summary>
        private void AcceptAmpCurveSettingChange()
        {
            if (_lastAmpCurveSetting == null)
            {
                _lastAmpCurveSetting = new AmpCurveSettingViewModel();
            }
            _lastAmpCurveSetting.GraphType = AmpCurveSetting.GraphType;
        }
        #endregion

        #region 图表Rq控件设置
        public RqCurveSettingViewModel RqCurveSetting { get; set; }
        #region 变化判断
        /// <summary>
        /// Snapshot of GraphType and PlotType from the last document that contained
        /// PlotRelativeResult; null means no such document has been built yet.
        /// </summary>
        private RqCurveSettingViewModel _lastRqCurveSetting;
        /// <summary>
        /// Reports a change when either GraphType or PlotType differs from the snapshot; other
        /// settings are not compared.
        /// </summary>
        public bool IsRqCurveSettingChanged()
        {
            if (_lastRqCurveSetting == null)
            {
                return true;
            }
            if (_lastRqCurveSetting.GraphType != RqCurveSetting.GraphType) //图形样式改变
            {
                return true;
            }
            if (_lastRqCurveSetting.PlotType != RqCurveSetting.PlotType)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Records both compared fields so the next IsRqCurveSettingChanged call sees no change
        /// until one of them is edited.
        /// </summary>
        private void AcceptRqCurveSettingChange()
        {
            if (_lastRqCurveSetting == null)
            {
                _lastRqCurveSetting = new RqCurveSettingViewModel();
            }
            _lastRqCurveSetting.GraphType = RqCurveSetting.GraphType;
            _lastRqCurveSetting.PlotType = RqCurveSetting.PlotType;
        }
        #endregion
        #endregion

        /// <summary> 综合报告各类型控件缓存 </summary>
        private Dictionary<ConsolidatedReportItemType, FrameworkElement> _ctrlCaches = new Dictionary<ConsolidatedReportItemType, FrameworkElement>();

        /// <summary>
        /// 初始化Document管理器
        /// </summary>
        /// <param name="experModel">实验ViewModel</param>
        /// <param name="experFileName">实验名</param>
        public ConsolidatedReportDocumentManager(ExperimentViewModel experModel, string experFileName)
        {
            this.experModel = experModel;
            this.experFileName = experFileName;
        }

        /// <summary>
        /// 产生Document
        /// </summary>
        /// <param name="itemTypes">要产生Document的展示控件类型</param>
        /// <param name="isSizeTest">确认各控件大小，不用分页</param>
        /// <returns></returns>
        public FixedDocument CreateDocument(IEnumerable<ConsolidatedReportItemType> itemTypes, bool isSizeTest = false)
        {
            //Document
            FixedDocument doc = new FixedDocument();
            //根据综合报告控件类型，产生对应的设置控件，并保存至Cache
            var itemCtrls = itemTypes.Select(x => new KeyValuePair<ConsolidatedReportItemType, FrameworkElement>(x, GetControl(x))).ToArray();
            //添加控件至Document页纸
            if (isSizeTest)
            {
                AddToDocForSizeTest(doc, itemCtrls);
            }
            else
            {
                AddToDoc(doc, itemCtrls);
            }
            //更新各Page总计多少页
            var pageIndex = 0;
            // Each page's FixedPage holds its ReportPageControl as child 0, as CreatePageControl
            // builds it; with three pages the calls are (3,1), (3,2) and (3,3).
            foreach (PageContent page in doc.Pages)
            {
                var reportPageCtrl = (ReportPageControl)page.Child.Children[0];
                reportPageCtrl.SetPageInfo(doc.Pages.Count, ++pageIndex);
            }
            //处理设置后续改动不影响前一份报告
            if (itemTypes.Contains(ConsolidatedReportItemType.AmpCurve))
            {
                // The snapshot is updated only when the item was part of this document, so a
                // setting edited while its item was absent still counts as changed when the item
                // returns.
                AcceptAmpCurveSettingChange();
            }
            if (itemTypes.Contains(ConsolidatedReportItemType.PlotRelativeResult))
            {
                AcceptRqCurveSettingChange();
            }
            return doc;
        }

        /// <summary>
        /// 获取已有的展示控件(如缓存没有，则先创建，保存至缓存)
        /// </summary>
        /// <param name="itemType">展示控件类型</param>
        /// <returns></returns>
        private FrameworkElement GetControl(ConsolidatedReportItemType itemType)
        {
            // Cached controls are reused across documents, which is why the layout methods first
            // detach them from earlier pages.
            if (_ctrlCaches.ContainsKey(itemType))
            {
                //如果存在缓存，检查控件是否需要更新，并返回
                var ctrl = _ctrlCaches[itemType];
                // Only the amplification and relative-quantity controls are refreshed from
                // settings; all other cached controls keep the view they were created with.
                if (itemType == ConsolidatedReportItemType.AmpCurve)
                {
                    if (this.IsAmpCurveSettingChanged())
                    {
                        ((ReportAmplificationCurveControl)ctrl).UpdateView(this.AmpCurveSetting);
                    }
                }
                else if (itemType == ConsolidatedReportItemType.PlotRelativeResult)
                {
                    if (this.IsRqCurveSettingChanged())
                    {
                        ((ReportRelativeControl)ctrl).UpdateView(this.RqCurveSetting);
                    }
                }
                return ctrl;
            }
            else
            {
                //产生控件
                var ctrl = CreateReportControl(itemType);
                //分页控件不保存到缓存
                if (!(ctrl is IReportPagingControl))
                {
                    // Paging controls stay out of the cache because layout narrows their visible
                    // row range and creates extra instances for continuation pages.
                    _ctrlCaches.Add(itemType, ctrl);
                }
                return ctrl;
            }
        }

        /// <summary>
        /// 将控件添加至Document页纸(无分页，用于控件大小计算)
        /// </summary>
        /// <param name="doc">Document目标</param>
        /// <param name="itemCtrls">控件</param>
        private void AddToDocForSizeTest(FixedDocument doc, KeyValuePair<ConsolidatedReportItemType, FrameworkElement>[] itemCtrls)
        {
            // Each control gets its own page of unbounded height, so nothing is split and controls
            // can be measured at full size.
            foreach (var keyValue in itemCtrls)
            {
                var itemCtrl = keyValue.Value;
                var itemType = keyValue.Key;
                
                // A WPF element can have only one parent, and a cached control may still sit on a
                // page of an earlier document.
                RemoveFromParent(itemCtrl);

                string ctrlTitle = GetControlTitle(itemType);

                var pageCtrl = CreatePageControl(doc);
                pageCtrl.Height = double.MaxValue;//参与自动页面高比例计算
                pageCtrl.AddChildElement(itemCtrl, ctrlTitle);
            }
        }

        /// <summary>
        /// 将控件添加至Document页纸
        /// </summary>
        /// <param name="doc">Document目标</param>
        /// <param name="itemCtrls">控件</param>
        private void AddToDoc(FixedDocument doc, KeyValuePair<ConsolidatedReportItemType, FrameworkElement>[] itemCtrls)
        {
            // pageCtrl stays null until the first page is created; availablePageBodyHeight is the
            // body height still free on the current page.
            ReportPageControl pageCtrl = null;
            double availablePageBodyHeight = 0;

            foreach (var keyValue in itemCtrls)
            {
                var itemCtrl = keyValue.Value;
                var itemType = keyValue.Key;

                //从以前的页面中去除
                RemoveFromParent(itemCtrl);
                //图标内容重置
                var pagingCtrl = itemCtrl as IReportPagingControl;
                // A paging control may still show a partial row range from an earlier split, so it
                // is reset to show all rows before it is measured.
                if (pagingCtrl != null)
                {
                    pagingCtrl.UpdateView(0, pagingCtrl.GetTotalCount());
                }

                string ctrlTitle = GetControlTitle(itemType);

                double ctrlTitleHeight;
                // The returned height already includes the title spacing, which is also reported
                // separately through ctrlTitleHeight.
                var neededHeight = GetControlDesiredHeight(itemCtrl, ctrlTitle, out ctrlTitleHeight);

                if (pagingCtrl == null)
                {
                    // A plain control is never split. It goes whole onto the current page if it
                    // fits, else onto a new page. Example: with 300 left and 350 needed, a new
                    // page is opened and its body height minus 350 becomes the remaining space. A
                    // control taller than a page leaves a negative remainder, so the next item
                    // starts a new page.
                    if (pageCtrl != null && availablePageBodyHeight >= neededHeight)
                    {
                        pageCtrl.AddChildElement(itemCtrl, ctrlTitle);
                        availablePageBodyHeight -= neededHeight;
                    }
                    else
                    {
                        pageCtrl = CreatePageControl(doc);
                        pageCtrl.AddChildElement(itemCtrl, ctrlTitle);
                        availablePageBodyHeight = pageCtrl.GetPageBodyHeight() - neededHeight;
                    }
                }
                else
                {
                    // Per-row height is the measured height minus title and header, divided by the
                    // row count. Example: 535 needed, 35 title, 30 header and 20 rows give 23.5.
                    var rowHeight = (neededHeight - ctrlTitleHeight - pagingCtrl.GetHeaderHeight()) / pagingCtrl.GetTotalCount();
                    AddPagingCtrlToPageCtrl(doc, itemType, pagingCtrl, ctrlTitle, ref pageCtrl, ref availablePageBodyHeight, rowHeight, ctrlTitleHeight, 0);
                }
            }
        }

        /// <summary>
        /// Places rows from index onward, filling the current page and recursing with a new control
        /// instance and a new page until every row is placed; pageCtrl and availablePageBodyHeight
        /// are passed by ref so later items continue on the last page used.
        /// </summary>
        private void AddPagingCtrlToPageCtrl(FixedDocument doc, ConsolidatedReportItemType itemType, IReportPagingControl pagingCtrl, string ctrlTitle, ref ReportPageControl pageCtrl, ref double availablePageBodyHeight, double rowHeight, double ctrlTitleHeight, int index)
        {
            // Height still required for the rows from index to the end, plus header and title.
            var neededHeight = pagingCtrl.GetHeaderHeight() + rowHeight * (pagingCtrl.GetTotalCount() - index) + ctrlTitleHeight;
            var availableBaseHeight = availablePageBodyHeight - ctrlTitleHeight - pagingCtrl.GetHeaderHeight();//可以使用的最大高度(基础)
            // A new page is opened when the current one cannot hold the title, the header and at
            // least three rows.
            if (pageCtrl == null || availableBaseHeight < rowHeight * 3)//余下高度不足时，重新申请页纸
            {
                pageCtrl = CreatePageControl(doc);
                availablePageBodyHeight = pageCtrl.GetPageBodyHeight();
                availableBaseHeight = availablePageBodyHeight - ctrlTitleHeight - pagingCtrl.GetHeaderHeight();
            }
            // All remaining rows fit, so the control is added with the row range it already has.
            if (availablePageBodyHeight >= neededHeight)//空高足够
            {
                pageCtrl.AddChildElement((FrameworkElement)pagingCtrl, ctrlTitle);
                availablePageBodyHeight -= neededHeight;
            }
            else //空高不足
            {
                // Rows that fit below title and header, clamped to the rows left. Example: 400
                // free at 23.5 per row gives 17 rows. After the three-row check this is at least
                // three before clamping.
                var count = (int)(availableBaseHeight / rowHeight);
                if (count + index > pagingCtrl.GetTotalCount())
                {
                    count = pagingCtrl.GetTotalCount() - index;
                }
                pagingCtrl.UpdateView(index, count);
                pageCtrl.AddChildElement((FrameworkElement)pagingCtrl, ctrlTitle);
                index += count;
                if (index >= pagingCtrl.GetTotalCount())//已添加完毕，后续终止
                {
                    return;
                }

                // Clearing pageCtrl makes the recursive call open a new page for the continuation
                // rows.
                pageCtrl = null;
                // The continuation instance comes straight from CreateReportControl and is not
                // cached.
                pagingCtrl = (IReportPagingControl)CreateReportControl(itemType);
                pagingCtrl.UpdateView(index, pagingCtrl.GetTotalCount() - index);
                AddPagingCtrlToPageCtrl(doc, itemType, pagingCtrl, ctrlTitle, ref pageCtrl, ref availablePageBodyHeight, rowHeight, ctrlTitleHeight, index);
            }
        }

        /// <summary>
        /// 取得展示控件的标题
        /// </summary>
        /// <param name="itemType">展示控件类型</param>
        /// <returns></returns>
        private static string GetControlTitle(ConsolidatedReportItemType itemType)
        {
            // Titles are looked up by the localization key "ConsolidatedReportItemType." plus the
            // enum name; the experiment base info item is shown without a title.
            string title = I18nHelper.GetMessage("ConsolidatedReportItemType." + itemType.ToString());
            if (itemType == ConsolidatedReportItemType.ExperimentBaseInfo)
            {
                title = null;
            }
            return title;
        }

        /// <summary>
        /// 取得控件的大小
        /// </summary>
        /// <param name="ctrl">需要布局的控件，并确认运行在UI线程上</param>
        /// <param name="ctrlTitle">标题</param>
        /// <param name="ctrlTitleHeight">设置的标题控件高度</param>
        /// <returns></returns>
        private static double GetControlDesiredHeight(FrameworkElement ctrl, string ctrlTitle, out double ctrlTitleHeight)
        {
            // Title spacing is 15 with no title and 35 with one. A control that was already laid
            // out, such as a cached one, reports ActualHeight; otherwise it is measured at page
            // width with unbounded height.
            var space = String.IsNullOrEmpty(ctrlTitle) ? 15:35;
            if (ctrl.ActualHeight > 0)
            {
                ctrlTitleHeight = space;
                return ctrl.ActualHeight + ctrlTitleHeight;
            }
            else
            {
                ctrl.Measure(new Size(PageWidth, double.MaxValue));
                ctrlTitleHeight = space;
                return ctrl.DesiredSize.Height + ctrlTitleHeight;
            }
        }

        /// <summary>
        /// 在Document中新添加页纸
        /// </summary>
        /// <param name="doc">Document</param>
        /// <returns></returns>
        private ReportPageControl CreatePageControl(FixedDocument doc)
        {
            // Each page gets fixed margins and a single ReportPageControl of PageWidth by 1000;
            // CreateDocument relies on that control being child 0 of the FixedPage.
            var pageContent = new PageContent();
            var page = new FixedPage
            {
                Margin = new Thickness(40, 35, 10, 10),
                HorizontalAlignment = HorizontalAlignment.Left,
                IsHitTestVisible = false
            };
            var pageCtrl = new ReportPageControl(experModel) { Width = PageWidth, Height = 1000 };
            page.Children.Add(pageCtrl);
            pageContent.Child = page;
            doc.Pages.Add(pageContent);
            return pageCtrl;
        }

        /// <summary>
        /// 从父控件上移除控件
        /// </summary>
        /// <param name="ctrl">待移除的控件</param>
        private static void RemoveFromParent(FrameworkElement ctrl)
        {
            //如果已有父控件，移除
            if (ctrl.Parent != null)
            {
                //Viewbox
                var viewbox = ctrl.Parent as Viewbox;
                // Viewbox, FixedPage and Panel parents are handled; for a parent of any other type
                // the control stays attached.
                if (viewbox != null)
                {
                    viewbox.Child = null;
                    return;
                }
                //FixedPage
                var fixedPage = ctrl.Parent as FixedPage;
                if (fixedPage != null)
                {
                    fixedPage.Children.Remove(ctrl);
                    return;
                }
                //other Panels
                var panel = ctrl.Parent as Panel;
                if (panel != null)
                {
                    panel.Children.Remove(ctrl);
                }
            }
        }

        /// <summary>
        /// Returns a new control for every call. Table controls get PageWidth as minimum grid
        /// width, most graph controls get a height of 720 and the relative-quantity graph 400. The
        /// melt and HRM pairs differ only in the flag passed to UpdateView.
        /// </summary>
        private FrameworkElement CreateReportControl(ConsolidatedReportItemType itemType)
        {
            if (itemType == ConsolidatedReportItemType.ExperimentBaseInfo)
            {
                var ctrl = new ReportExperimentBaseInfoControl();
                ctrl.UpdateView(this.experModel, this.experFileName);
                return ctrl;
            }
            else if (itemType == ConsolidatedReportItemType.Detector)
            {
                var ctrl = new ReportDetectorControl { ExperimentViewModel = this.experModel };
                ctrl.UpdateView();
                return ctrl;
            }
            else if (itemType == ConsolidatedReportItemType.Sample)
            {
                var ctrl = new ReportSampleControl();
                ctrl.SetDataGridMinWidth(PageWidth);
                ctrl.ExperimentViewModel = this.experModel;
                return ctrl;
            }
            else if (itemType == ConsolidatedReportItemType.PlotPlate)
            {
                var ctrl = new ReportPlateControl { ExperimentViewModel = this.experModel };
                ctrl.SetDataGridMinWidth(PageWidth);
                ctrl.UpdateView();
                return ctrl;
            }
            else if (itemType == ConsolidatedReportItemType.TablePlate)
            {
                var ctrl = new ReportWellTableControl { ExperimentViewModel = this.experModel };
                ctrl.SetDataGridMinWidth(PageWidth);
                ctrl.WellTableKind = ReportWellTableKind.Plate;
                ctrl.Initialize();
                return ctrl;
            }
            else if (itemType == ConsolidatedReportItemType.TableQuanResult)
            {
                var ctrl = new ReportWellTableControl { ExperimentViewModel = this.experModel };
                ctrl.SetDataGridMinWidth(PageWidth);
                ctrl.WellTableKind = ReportWellTableKind.CtResult;
                ctrl.Initialize();
                return ctrl;
            }
            else if (itemType == ConsolidatedReportItemType.MeltResult)
            {
                var ctrl = new ReportWellTableControl { ExperimentViewModel = this.experModel };
                ctrl.SetDataGridMinWidth(PageWidth);
                ctrl.WellTableKind = ReportWellTableKind.MeltResult;
                ctrl.Initialize();
                return ctrl;
            }
            else if (itemType == ConsolidatedReportItemType.AmpCurve)
            {
                var ctrl = new ReportAmplificationCurveControl { Height = 720, ExperimentViewModel = this.experModel };
                ctrl.UpdateView(this.AmpCurveSetting);
                return ctrl;
            }
            else if (itemType == ConsolidatedReportItemType.RunProgram)
            {
                var ctrl = new ReportRunProgramControl();
                ctrl.UpdateView(this.experModel);
                return ctrl;
            }
            else if (itemType == ConsolidatedReportItemType.MeltingCurve)
            {
                var ctrl = new ReportMeltGraphControl { Height = 720, ExperimentViewModel = this.experModel };
                ctrl.UpdateView(true);
                return ctrl;
            }
            else if (itemType == ConsolidatedReportItemType.DerivativeMeltingCurve)
            {
                var ctrl = new ReportMeltGraphControl { Height = 720, ExperimentViewModel = this.experModel };
                ctrl.UpdateView(false);
                return ctrl;
            }
            else if (itemType == ConsolidatedReportItemType.HRMAlignedResult)
            {
                var ctrl = new ReportHRMGraphControl { Height = 720, ExperimentViewModel = this.experModel };
                ctrl.UpdateView(true);
                return ctrl;
            }
            else if (itemType == ConsolidatedReportItemType.HRMDifferenceResult)
            {
                var ctrl = new ReportHRMGraphControl { Height = 720, ExperimentViewModel = this.experModel };
                ctrl.UpdateView(false);
                return ctrl;
            }
            else if (itemType == ConsolidatedReportItemType.StandardCurve)
            {
                var ctrl = new ReportStandardControl { Height = 720, ExperimentViewModel = this.experModel };
                ctrl.UpdateView();
                return ctrl;
            }
            else if (itemType == ConsolidatedReportItemType.PlotSnpResult)
            {
                var ctrl = new ReportSnpGraphControl { Height = 720, ExperimentViewModel = this.experModel };
                ctrl.UpdateView();
                return ctrl;
            }
            else if (itemType == ConsolidatedReportItemType.PlotRelativeResult)
            {
                var ctrl = new ReportRelativeControl { Height = 400, ExperimentViewModel = this.experModel };
                ctrl.UpdateView(this.RqCurveSetting);
                return ctrl;
            }
            else if (itemType == ConsolidatedReportItemType.TableRelativeResult)
            {
                var ctrl = new ReportRqAnalysisResultTableControl { ExperimentViewModel = this.experModel };
                ctrl.SetDataGridMinWidth(PageWidth);
                return ctrl;
            }
            else if (itemType == ConsolidatedReportItemType.TableSnpResult)
            {
                var ctrl = new ReportSnpAnalysisResultTableControl { ExperimentViewModel = this.experModel };
                ctrl.SetDataGridMinWidth(PageWidth);
                return ctrl;
            }
            else
            {
                // An item type without a branch here ends document creation with this exception.
                throw new System.NotImplementedException(itemType.ToString());
            }
        }
    }
}
