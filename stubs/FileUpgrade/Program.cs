// Stand-in for the product's file-upgrade tool (Tools › Upgrade old files starts FileUpgrade.exe beside the program):
// a separate program, not in this project, whose old file formats are unknown here. It only says so and exits.
using System.Windows.Forms;

namespace FileUpgrade
{
    internal static class Program
    {
        private static void Main()
        {
            MessageBox.Show("This is the stand-in for the file-upgrade tool: it upgrades no files.", "FileUpgrade");
        }
    }
}
