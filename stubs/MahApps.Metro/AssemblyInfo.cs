// Stand-in for MahApps.Metro (assembly attributes): maps the controls xmlns that ElbeBex's xaml uses
// (http://metro.mahapps.com/winfx/xaml/controls) to the stand-in's namespaces, and names where the
// default styles of its controls live (Themes/Generic.xaml).
using System.Windows;
using System.Windows.Markup;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls.Dialogs")]
[assembly: XmlnsPrefix("http://metro.mahapps.com/winfx/xaml/controls", "controls")]
