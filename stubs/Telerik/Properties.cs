// Stand-in for Telerik UI for WPF: maps the XAML namespace the tree's views use to the stand-in's namespaces.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
