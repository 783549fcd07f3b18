// Stand-in for the outside library WPFToolkit.Extended, written from the program's calls.
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
