// Stand-in of Caliburn.Micro's XAML namespace (WPF platform part) for the BrasaRio client's views.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]
[assembly: XmlnsPrefix("http://www.caliburnproject.org", "cal")]
