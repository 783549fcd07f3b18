/*
 * Lists three well-table kinds, Plate, CtResult and MeltResult, with implicit values 0, 1 and 2.
 */
using PellaRa.BridaRa.View.Models.ViewModels;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.View.UI.Controls;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    public enum ReportWellTableKind
    {
        Plate,
        CtResult,
        MeltResult,
    }
}
