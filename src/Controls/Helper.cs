using System.Linq;
using Microsoft.Research.DynamicDataDisplay;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>Chart chores of the report graphs.</summary>
    public static class Helper
    {
        /// <summary>Leaves a plain chart for print: no legend, no wheel zoom, no context menu.</summary>
        public static void RemoveSysControlsFromGraph(ChartPlotter plotter)
        {
            plotter.LegendVisible = false;
            plotter.Legend.ManageEventsOnPlotterChildrenChanged = false;
            plotter.ContextMenu = null;
            var graph = plotter as PcrGraphBase;
            if (graph != null)
            {
                graph.MouseNavigation = false;
            }
        }

        /// <summary>Removes every line and marker graph; axes and placed UI stay.</summary>
        public static void RemoveLineAndPointsFromGrahp(ChartPlotter plotter)
        {
            foreach (var graph in plotter.Children.OfType<PointsGraphBase>().ToList())
            {
                plotter.Children.Remove(graph);
            }
        }
    }
}
