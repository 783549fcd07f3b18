using Microsoft.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>The program's integer box: the toolkit's IntegerUpDown, styled by the pages.</summary>
    public class MyIntegerUpDown : IntegerUpDown
    {
    }
}
