// Stand-in for System.Windows.Interactivity (assembly attributes): the xmlns under which xaml names
// the Interaction attached property.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]
[assembly: XmlnsPrefix("http://schemas.microsoft.com/expression/2010/interactivity", "i")]
