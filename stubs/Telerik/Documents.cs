// Stand-in for Telerik UI for WPF: the XAML data provider of the rich text box, written from its callers
// in this tree. It shows a document given in the RadDocument XAML form that FontPlayerViewModel writes
// (RadDocument, Section, Paragraph, Span, Break) in a RadRichTextBox, and writes the user's edits back
// in the same form.
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml.Linq;

namespace Telerik.Windows.Controls
{
    public class XamlDataProvider : FrameworkElement
    {
        const string ModelNamespace = "clr-namespace:Telerik.Windows.Documents.Model;assembly=Telerik.Windows.Documents";

        public static readonly DependencyProperty RichTextBoxProperty =
            DependencyProperty.Register("RichTextBox", typeof(RadRichTextBox), typeof(XamlDataProvider),
                new PropertyMetadata((d, e) => ((XamlDataProvider)d).Attach((RadRichTextBox)e.OldValue, (RadRichTextBox)e.NewValue)));

        public static readonly DependencyProperty XamlProperty =
            DependencyProperty.Register("Xaml", typeof(string), typeof(XamlDataProvider),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((XamlDataProvider)d).Show()));

        bool writing;

        public XamlDataProvider()
        {
            Visibility = Visibility.Collapsed;
        }

        public RadRichTextBox RichTextBox
        {
            get { return (RadRichTextBox)GetValue(RichTextBoxProperty); }
            set { SetValue(RichTextBoxProperty, value); }
        }

        public string Xaml
        {
            get { return (string)GetValue(XamlProperty); }
            set { SetValue(XamlProperty, value); }
        }

        void Attach(RadRichTextBox oldBox, RadRichTextBox newBox)
        {
            if (oldBox != null)
                oldBox.TextChanged -= OnTextChanged;
            if (newBox != null)
                newBox.TextChanged += OnTextChanged;
            Show();
        }

        void Show()
        {
            if (writing || RichTextBox == null)
                return;
            writing = true;
            try
            {
                RichTextBox.Document = string.IsNullOrEmpty(Xaml) ? new FlowDocument() : Read(Xaml);
            }
            finally
            {
                writing = false;
            }
        }

        void OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (writing)
                return;
            writing = true;
            try
            {
                SetCurrentValue(XamlProperty, Write(RichTextBox.Document));
            }
            finally
            {
                writing = false;
            }
        }

        /// <summary>
        /// Reads only Section, Paragraph, Span and Break elements and a few of their attributes,
        /// and skips any other element, whereas Telerik's XAML format covers the whole RadDocument
        /// model, such as tables, lists and images.
        /// </summary>
        static FlowDocument Read(string xaml)
        {
            var root = XElement.Parse(xaml);
            var document = new FlowDocument();
            if ((string)root.Attribute("LayoutMode") == "FlowNoWrap")
                document.PageWidth = 10000;
            var after = Number(root.Attribute("ParagraphDefaultSpacingAfter"));
            var before = Number(root.Attribute("ParagraphDefaultSpacingBefore"));

            foreach (var sectionElement in root.Elements().Where(e => e.Name.LocalName == "Section"))
            {
                var section = new Section();
                foreach (var paragraphElement in sectionElement.Elements().Where(e => e.Name.LocalName == "Paragraph"))
                {
                    var paragraph = new Paragraph { Margin = new Thickness(0, before ?? 0, 0, after ?? 0) };
                    var alignment = (string)paragraphElement.Attribute("TextAlignment");
                    if (alignment != null)
                        paragraph.TextAlignment = (TextAlignment)Enum.Parse(typeof(TextAlignment), alignment, true);
                    foreach (var inline in paragraphElement.Elements())
                    {
                        if (inline.Name.LocalName == "Break")
                        {
                            paragraph.Inlines.Add(new LineBreak());
                            continue;
                        }
                        if (inline.Name.LocalName != "Span")
                            continue;
                        var run = new Run((string)inline.Attribute("Text") ?? string.Empty);
                        var color = (string)inline.Attribute("ForeColor");
                        if (color != null)
                            run.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
                        var size = Number(inline.Attribute("FontSize"));
                        if (size != null)
                            run.FontSize = size.Value;
                        var weight = (string)inline.Attribute("FontWeight");
                        if (weight != null)
                            run.FontWeight = (FontWeight)new FontWeightConverter().ConvertFromInvariantString(weight);
                        var family = (string)inline.Attribute("FontFamily");
                        if (family != null)
                            run.FontFamily = new FontFamily(family);
                        paragraph.Inlines.Add(run);
                    }
                    section.Blocks.Add(paragraph);
                }
                document.Blocks.Add(section);
            }
            return document;
        }

        static double? Number(XAttribute attribute)
        {
            return attribute == null ? (double?)null : double.Parse(attribute.Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes paragraphs (at any depth) with their runs and line breaks; runs keep the size,
        /// weight, family and colour set on them.
        /// </summary>
        static string Write(FlowDocument document)
        {
            // Puts all paragraphs into a single Section and writes neither LayoutMode nor the
            // default paragraph spacing, so these do not come back through Read; Telerik's export
            // writes the document's sections and settings as they are.
            XNamespace t = ModelNamespace;
            var paragraphs = document.Blocks.SelectMany(Paragraphs);
            var root = new XElement(t + "RadDocument",
                new XAttribute(XNamespace.Xmlns + "t", ModelNamespace),
                new XAttribute("version", "1.4"),
                new XElement(t + "Section",
                    paragraphs.Select(p => new XElement(t + "Paragraph",
                        p.TextAlignment == TextAlignment.Left ? null : new XAttribute("TextAlignment", p.TextAlignment),
                        p.Inlines.SelectMany(Inlines).Select(i => i is LineBreak
                            ? new XElement(t + "Break", new XAttribute("BreakType", "LineBreak"))
                            : Span(t, (Run)i))))));
            return root.ToString();
        }

        static XElement Span(XNamespace t, Run run)
        {
            var span = new XElement(t + "Span", new XAttribute("Text", run.Text));
            if (run.ReadLocalValue(TextElement.FontSizeProperty) != DependencyProperty.UnsetValue)
                span.Add(new XAttribute("FontSize", run.FontSize.ToString(CultureInfo.InvariantCulture)));
            if (run.ReadLocalValue(TextElement.FontWeightProperty) != DependencyProperty.UnsetValue)
                span.Add(new XAttribute("FontWeight", run.FontWeight.ToString()));
            if (run.ReadLocalValue(TextElement.FontFamilyProperty) != DependencyProperty.UnsetValue)
                span.Add(new XAttribute("FontFamily", run.FontFamily.Source));
            if (run.Foreground is SolidColorBrush brush)
                span.Add(new XAttribute("ForeColor", brush.Color.ToString()));
            return span;
        }

        static System.Collections.Generic.IEnumerable<Paragraph> Paragraphs(Block block)
        {
            if (block is Paragraph paragraph)
                return new[] { paragraph };
            if (block is Section section)
                return section.Blocks.SelectMany(Paragraphs);
            return Enumerable.Empty<Paragraph>();
        }

        static System.Collections.Generic.IEnumerable<Inline> Inlines(Inline inline)
        {
            if (inline is Run || inline is LineBreak)
                return new[] { inline };
            if (inline is System.Windows.Documents.Span span)
                return span.Inlines.SelectMany(Inlines);
            return Enumerable.Empty<Inline>();
        }
    }
}
