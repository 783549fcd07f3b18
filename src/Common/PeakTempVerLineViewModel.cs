/*
 * Holds one string Value and raises a "Value" change notification on every assignment, even when
 * the value is unchanged.
 */
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.UI.Common
{
    public class PeakTempVerLineViewModel:ViewModelBase
    {
        private string _value;
        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }
    }
}
