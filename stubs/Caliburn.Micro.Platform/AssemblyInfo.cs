// Stand-in for Caliburn.Micro 3 (WPF platform): the xaml namespace the views name as xmlns:cal.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]
