/*
 * Holds one report section: its type, display text and a selection flag that can be locked.
 */
namespace PellaRa.BridaRa.View.UI.ConsolidatedReports
{
    internal class ConsolidatedReportItem
    {
        public ConsolidatedReportItemType ItemType { get; set; }
        public string Text { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Writes are ignored for unselectable items. The constructor sets the field
                // directly, so such an item keeps its initial state.
                if (IsSelectable)
                {
                    _isSelected = value;
                }
            }
        }

        public readonly bool IsSelectable = true;

        public ConsolidatedReportItem(bool selected, bool selectable)
        {
            this._isSelected = selected;
            this.IsSelectable = selectable;
        }
    }
}
