/*
 * Renders sample documents for a list of fonts and steps through that list by hand or on a timer.
 * Font lists and set changes arrive as aggregator events, which reset the list, the index and the
 * panel. Choosing a preview picks one of five XAML RadDocument templates, which is written into
 * DisplayText for display. A DispatcherTimer, whose interval comes from Speed, calls the same
 * forward step as the right arrow and wraps at the end. A foreground colour change is applied by
 * string replacement across all templates; player set membership is read from the database on each
 * query, and changes to it are published as events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using static Eldalor.Core.Enums;
using Eldalor.Core.Events;
using Eldalor.Orm;
using Eldalor.Properties;
using Eldalor.UI.Properties;
using log4net;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents.UI;


namespace FontModule.ViewModels
{
    /// <summary>
    /// Keeps currentIndex pointing into the inherited Fonts list, with CurrentFont equal to
    /// Fonts[currentIndex] after every step. previewIndex selects the template that DisplayText is
    /// built from, and its values 0 to 4 follow the order of Previews.
    /// </summary>
    public class FontPlayerViewModel : FontListViewModelBase
    {
        #region Private
        /// <summary>
        /// Position of CurrentFont in Fonts; it is reset to 0 on each new font selection and
        /// wrapped by OnLeft and OnRight.
        /// </summary>
        private int currentIndex;
        private FaFont currentFont;
        /// <summary>
        /// Index into previews of the chosen sample; values 3 and 4 make DisplayText rebuild itself
        /// on read. It becomes -1 when a name not in the list is selected.
        /// </summary>
        private int previewIndex = 0;
        /// <summary>
        /// Backing XAML string for DisplayText; it starts null, and the setter stores String.Empty
        /// instead of null.
        /// </summary>
        private string displayText;
        private bool isInPlayerSet;
        /// <summary>
        /// Order matters: PreviewText and the DisplayText accessors identify samples by position,
        /// so ABC123 is 0, Paragraph 1, Waterfall 2, Custom Text 3 and Specimen Sheet 4.
        /// </summary>
        private List<string> previews = new List<string> { "ABC123", "Paragraph", "Waterfall", "Custom Text", "Specimen Sheet" };
        /// <summary>
        /// Each template embeds its text colour as the string form of a Color, which for black is
        /// #FF000000. OnForegroundColor later swaps that string in place, so these fields change at
        /// runtime. The ampersand is written as &amp;amp; to keep the XAML valid.
        /// </summary>
        private string abcdText = "<t:RadDocument xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" \r\n" +
                "                xmlns:t=\"clr-namespace:Telerik.Windows.Documents.Model;assembly=Telerik.Windows.Documents\" \r\n" +
                "                xmlns:s=\"clr-namespace:Telerik.Windows.Documents.Model.Styles;assembly=Telerik.Windows.Documents\" \r\n" +
                "                xmlns:r=\"clr-namespace:Telerik.Windows.Documents.Model.Revisions;assembly=Telerik.Windows.Documents\" \r\n" +
                "                xmlns:n=\"clr-namespace:Telerik.Windows.Documents.Model.Notes;assembly=Telerik.Windows.Documents\" \r\n" +
                "                xmlns:th=\"clr-namespace:Telerik.Windows.Documents.Model.Themes;assembly=Telerik.Windows.Documents\" \r\n" +
                "                version=\"1.4\" LayoutMode=\"Flow\" LineSpacing=\"1.15\" LineSpacingType=\"Auto\" \r\n" +
                "                ParagraphDefaultSpacingAfter=\"12\" ParagraphDefaultSpacingBefore=\"0\" StyleName=\"defaultDocumentStyle\">\r\n" +
                "                  <t:Section>\r\n" +
                "                    <t:Paragraph>\r\n" +
                "                      <t:Span Text = \"abcdefghijklmnopqrstuvwxyz\" ForeColor = \"" + Color.FromRgb(0, 0, 0) + "\" />\r\n" +
                "                      <t:Break BreakType = \"LineBreak\" />\r\n" +
                "                      <t:Span Text = \"ABCDEFGHIJKLMNOPQRSTUVWXYZ\" ForeColor = \"" + Color.FromRgb(0, 0, 0) + "\"/>\r\n" +
                "                      <t:Break BreakType = \"LineBreak\" />\r\n" +
                "                      <t:Span Text = \"0123456789!@#$^&amp;*()\" ForeColor = \"" + Color.FromRgb(0, 0, 0) + "\"/>\r\n" +
                "                   </t:Paragraph>\r\n" +
                "                    <t:Paragraph>\r\n" +
                "                      <t:Span Text = \"We choose to go to the Moon, and do the other things, not because they are easy, but because they are hard\" ForeColor = \"" + Color.FromRgb(0, 0, 0) + "\"/>\r\n" +
                "                    </t:Paragraph>\r\n" +
                "                 </t:Section>\r\n" +
                "                </t:RadDocument>";

        /// <summary>
        /// The title span holds {0}, which String.Format fills with the current font name; no other
        /// braces appear, so Format sees a single placeholder. Every span sets its own FontSize,
        /// which is why ShowFontSize is turned off for this sample.
        /// </summary>
        private string specimenText = "<t:RadDocument xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" \r\n" +
                "                xmlns:t=\"clr-namespace:Telerik.Windows.Documents.Model;assembly=Telerik.Windows.Documents\" \r\n" +
                "                xmlns:s=\"clr-namespace:Telerik.Windows.Documents.Model.Styles;assembly=Telerik.Windows.Documents\" \r\n" +
                "                xmlns:r=\"clr-namespace:Telerik.Windows.Documents.Model.Revisions;assembly=Telerik.Windows.Documents\" \r\n" +
                "                xmlns:n=\"clr-namespace:Telerik.Windows.Documents.Model.Notes;assembly=Telerik.Windows.Documents\" \r\n" +
                "                xmlns:th=\"clr-namespace:Telerik.Windows.Documents.Model.Themes;assembly=Telerik.Windows.Documents\" \r\n" +
                "                version=\"1.4\" LayoutMode=\"Flow\" \r\n" +
                "                StyleName=\"defaultDocumentStyle\">\r\n" +
                "                  <t:Section>\r\n" +
                "                    <t:Paragraph TextAlignment=\"Center\" >\r\n" +
                "                      <t:Span FontSize=\"32\" Text=\"{0}\" ForeColor = \"" + Color.FromRgb(0, 0, 0) + "\" />\r\n" +
                "                    </t:Paragraph>\r\n" +
                "                    <t:Paragraph>\r\n" +
                "                      <t:Span FontSize=\"26\" Text = \"abcdefghijklmnopqrstuvwxyz\" ForeColor = \"" + Color.FromRgb(0, 0, 0) + "\" />\r\n" +
                "                      <t:Break BreakType = \"LineBreak\" />\r\n" +
                "                      <t:Span FontSize=\"26\" Text = \"ABCDEFGHIJKLMNOPQRSTUVWXYZ\" ForeColor = \"" + Color.FromRgb(0,0,0) + "\"/>\r\n" +
                "                      <t:Break BreakType = \"LineBreak\" />\r\n" +
                "                      <t:Span FontSize=\"26\" Text = \"0123456789!@#$^&amp;*()\" ForeColor = \"" + Color.FromRgb(0, 0, 0) + "\"/>\r\n" +
                "                   </t:Paragraph>\r\n" +
                "                    <t:Paragraph LineSpacing=\"1\">\r\n" +
                "                      <t:Span FontSize=\"14\" Text = \"The quick brown fox jumps over the lazy dog\" ForeColor = \"" + Color.FromRgb(0, 0, 0) + "\" />\r\n" +
                "                      <t:Break BreakType = \"LineBreak\" />\r\n" +
                "                      <t:Span FontSize=\"16\" Text = \"The quick brown fox jumps over the lazy dog\" ForeColor = \"" + Color.FromRgb(0, 0, 0) + "\"/>\r\n" +
                "                      <t:Break BreakType = \"LineBreak\" />\r\n" +
                "                      <t:Span FontSize=\"24\" Text = \"The quick brown fox jumps over the lazy dog\" ForeColor = \"" + Color.FromRgb(0, 0, 0) + "\"/>\r\n" +
                "                      <t:Break BreakType = \"LineBreak\" />\r\n" +
                "                      <t:Span FontSize=\"28\" Text = \"The quick brown fox jumps over the lazy dog\" ForeColor = \"" + Color.FromRgb(0, 0, 0) + "\" />\r\n" +
                "                      <t:Break BreakType = \"LineBreak\" />\r\n" +
                "                      <t:Span FontSize=\"36\" Text = \"The quick brown fox jumps over the lazy dog\" ForeColor = \"" + Color.FromRgb(0, 0, 0) + "\" />\r\n" +
                "                </t:Paragraph>\r\n" +
                "                <t:Paragraph LineSpacing=\"1\">\r\n" +
                "                    <t:Span FontSize=\"12\" FontWeight=\"Bold\" FontFamily=\"Arial\"  Text=\"Paragraph Text at 1.0 Line Spacing\" ForeColor = \"" + Color.FromRgb(0, 0, 0) + "\" />\r\n" +
                "                       <t:Break BreakType = \"LineBreak\" />\r\n" +
                "                    <t:Span FontSize=\"12\" Text = \"Nunc ut lorem sodales, faucibus sapien sit amet, vulputate nulla. Donec suscipit, ex eu gravida convallis, ligula sem dapibus dolor, eu sagittis leo justo at diam. Aliquam feugiat libero leo, non viverra sem gravida in. Praesent massa leo, lacinia sed maximus a, semper vel nibh. Maecenas imperdiet, eros vel tincidunt ullamcorper, nibh eros scelerisque nibh, ut dignissim eros ligula quis tortor. Vivamus odio lorem, fermentum nec fringilla a, ullamcorper id ante.\" ForeColor = \"" + Color.FromRgb(0, 0, 0) + "\"/>\r\n" +
                "                </t:Paragraph>\r\n" +
                "                <t:Paragraph LineSpacing=\"1.2\">\r\n" +
                "                    <t:Span FontSize=\"12\" FontWeight=\"Bold\" FontFamily=\"Arial\"  Text=\"Paragraph Text at 1.2 Line Spacing\" ForeColor = \"" + Color.FromRgb(0, 0, 0) + "\" />\r\n" +
                "                       <t:Break BreakType = \"LineBreak\" />\r\n" +
                "                    <t:Span FontSize=\"12\" Text = \"Nunc ut lorem sodales, faucibus sapien sit amet, vulputate nulla. Donec suscipit, ex eu gravida convallis, ligula sem dapibus dolor, eu sagittis leo justo at diam. Aliquam feugiat libero leo, non viverra sem gravida in. Praesent massa leo, lacinia sed maximus a, semper vel nibh. Maecenas imperdiet, eros vel tincidunt ullamcorper, nibh eros scelerisque nibh, ut dignissim eros ligula quis tortor. Vivamus odio lorem, fermentum nec fringilla a, ullamcorper id ante.\" ForeColor = \"" + Color.FromRgb(0, 0, 0) + "\"/>\r\n" +
                "                </t:Paragraph>\r\n" +
                "                <t:Paragraph LineSpacing=\"1.5\">\r\n" +
                "                    <t:Span FontSize=\"12\" FontWeight=\"Bold\" FontFamily=\"Arial\"  Text=\"Paragraph Text at 1.5 Line Spacing\" ForeColor = \"" + Color.FromRgb(0, 0, 0) + "\" />\r\n" +
                "                       <t:Break BreakType = \"LineBreak\" />\r\n" +
                "                    <t:Span FontSize=\"12\" Text = \"Nunc ut lorem sodales, faucibus sapien sit amet, vulputate nulla. Donec suscipit, ex eu gravida convallis, ligula sem dapibus dolor, eu sagittis leo justo at diam. Aliquam feugiat libero leo, non viverra sem gravida in. Praesent massa leo, lacinia sed maximus a, semper vel nibh. Maecenas imperdiet, eros vel tincidunt ullamcorper, nibh eros scelerisque nibh, ut dignissim eros ligula quis tortor. Vivamus odio lorem, fermentum nec fringilla a, ullamcorper id ante.\" ForeColor = \"" + Color.FromRgb(0, 0, 0) + "\"/>\r\n" +
                "                </t:Paragraph>\r\n" +
                "               </t:Section>\r\n" +
                "                </t:RadDocument>";
        /// <summary>
        /// FlowNoWrap keeps each size of the line unwrapped, from 10 up to 48 points, with
        /// LineSpacing 1 between them.
        /// </summary>
        private string waterfallText = "<t:RadDocument xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" \r\n" +
                "                xmlns:t=\"clr-namespace:Telerik.Windows.Documents.Model;assembly=Telerik.Windows.Documents\" \r\n" +
                "                xmlns:s=\"clr-namespace:Telerik.Windows.Documents.Model.Styles;assembly=Telerik.Windows.Documents\" \r\n" +
                "                xmlns:r=\"clr-namespace:Telerik.Windows.Documents.Model.Revisions;assembly=Telerik.Windows.Documents\" \r\n" +
                "                xmlns:n=\"clr-namespace:Telerik.Windows.Documents.Model.Notes;assembly=Telerik.Windows.Documents\" \r\n" +
                "                xmlns:th=\"clr-namespace:Telerik.Windows.Documents.Model.Themes;assembly=Telerik.Windows.Documents\" \r\n" +
                "                version=\"1.4\" LayoutMode=\"FlowNoWrap\" LineSpacing=\"1.15\" LineSpacingType=\"Auto\" \r\n" +
                "                ParagraphDefaultSpacingAfter=\"12\" ParagraphDefaultSpacingBefore=\"0\" StyleName=\"defaultDocumentStyle\">\r\n" +
                "                  <t:Section>\r\n" +
                "                    <t:Paragraph LineSpacing=\"1\">\r\n" +
                "                      <t:Span FontSize=\"10\" Text = \"The quick brown fox jumps over the lazy dog\" ForeColor = \"" + Color.FromRgb(0, 0, 0) + "\" />\r\n" +
                "                      <t:Break BreakType = \"LineBreak\" />\r\n" +
                "                      <t:Span FontSize=\"14\" Text = \"The quick brown fox jumps over the lazy dog\" ForeColor = \"" + Color.FromRgb(0, 0, 0) + "\"/>\r\n" +
                "                      <t:Break BreakType = \"LineBreak\" />\r\n" +
                "                      <t:Span FontSize=\"18\" Text = \"The quick brown fox jumps over the lazy dog\" ForeColor = \"" + Color.FromRgb(0, 0, 0) + "\"/>\r\n" +
                "                      <t:Break BreakType = \"LineBreak\" />\r\n" +
                "                      <t:Span FontSize=\"24\" Text = \"The quick brown fox jumps over the lazy dog\" ForeColor = \"" + Color.FromRgb(0, 0, 0) + "\" />\r\n" +
                "                      <t:Break BreakType = \"LineBreak\" />\r\n" +
                "                      <t:Span FontSize=\"36\" Text = \"The quick brown fox jumps over the lazy dog\" ForeColor = \"" + Color.FromRgb(0, 0, 0) + "\" />\r\n" +
                "                      <t:Break BreakType = \"LineBreak\" />\r\n" +
                "                      <t:Span FontSize=\"48\" Text = \"The quick brown fox jumps over the lazy dog\" ForeColor = \"" + Color.FromRgb(0, 0, 0) + "\" />\r\n" +
                "                </t:Paragraph>\r\n" +
                "                </t:Section>\r\n" +
                "              </t:RadDocument>";
        /// <summary>
        /// The paragraph comes from the ParagraphText resource when the field is initialised;
        /// unlike the other templates, this one sets no version or layout attributes.
        /// </summary>
        private string paragraphText = "<t:RadDocument xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" \r\n" +
                "                xmlns:t=\"clr-namespace:Telerik.Windows.Documents.Model;assembly=Telerik.Windows.Documents\" \r\n" +
                "                xmlns:s=\"clr-namespace:Telerik.Windows.Documents.Model.Styles;assembly=Telerik.Windows.Documents\" \r\n" +
                "                xmlns:r=\"clr-namespace:Telerik.Windows.Documents.Model.Revisions;assembly=Telerik.Windows.Documents\" \r\n" +
                "                xmlns:n=\"clr-namespace:Telerik.Windows.Documents.Model.Notes;assembly=Telerik.Windows.Documents\" \r\n" +
                "                xmlns:th=\"clr-namespace:Telerik.Windows.Documents.Model.Themes;assembly=Telerik.Windows.Documents\" \r\n" +
                "                StyleName=\"defaultDocumentStyle\">\r\n" +
                "                  <t:Section>\r\n" +
                "                    <t:Paragraph> \r\n" +
                "                      <t:Span Text=\"" + Resources.ParagraphText + "\" ForeColor = \"" + Color.FromRgb(0, 0, 0) + "\"></t:Span></t:Paragraph>\r\n" +
                "                </t:Section>\r\n" +
                "              </t:RadDocument>";

        /// <summary>
        /// {0} receives the saved custom text through String.Format, escaped for the Text
        /// attribute.
        /// </summary>
        private string customText =
                "<t:RadDocument xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" \r\n" +
                "                xmlns:t=\"clr-namespace:Telerik.Windows.Documents.Model;assembly=Telerik.Windows.Documents\" \r\n" +
                "                xmlns:s=\"clr-namespace:Telerik.Windows.Documents.Model.Styles;assembly=Telerik.Windows.Documents\" \r\n" +
                "                xmlns:r=\"clr-namespace:Telerik.Windows.Documents.Model.Revisions;assembly=Telerik.Windows.Documents\" \r\n" +
                "                xmlns:n=\"clr-namespace:Telerik.Windows.Documents.Model.Notes;assembly=Telerik.Windows.Documents\" \r\n" +
                "                xmlns:th=\"clr-namespace:Telerik.Windows.Documents.Model.Themes;assembly=Telerik.Windows.Documents\" \r\n" +
                "                version=\"1.4\" LayoutMode=\"Flow\" LineSpacing=\"1.15\" LineSpacingType=\"Auto\" \r\n" +
                "                ParagraphDefaultSpacingAfter=\"12\" ParagraphDefaultSpacingBefore=\"0\" StyleName=\"defaultDocumentStyle\">\r\n" +
                "                  <t:Section>\r\n" +
                "                    <t:Paragraph> \r\n" +
                "                     <t:Span Text=\"{0}\" ForeColor = \"" + Color.FromRgb(0, 0, 0) + "\" />\r\n" +
                "                  </t:Paragraph>\r\n" +
                "                </t:Section>\r\n" +
                "              </t:RadDocument>";
        /// <summary>
        /// Shown while auto-play runs; it is driven only through IsPlaying.
        /// </summary>
        private Visibility visibility = Visibility.Collapsed;
        private bool showFontSize = true;
        /// <summary>
        /// Fires ShowNextFont on the dispatcher thread; its interval is set through Speed.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();

        #endregion //Private
        #region Public

        /// <summary>
        /// Setting a different font also raises IsInPlayerSet, whose getter then reads membership
        /// again for the new font.
        /// </summary>
        public FaFont CurrentFont
        {
            get
            {
                return currentFont;
            }
            set
            {
                if (value != currentFont)
                {
                    currentFont = value;
                    OnPropertyChanged(() => CurrentFont);
                    OnPropertyChanged(() => IsInPlayerSet);
                }
            }
        }

        private FaFontSet PlayerSet { get; set; }

        /// <summary>
        /// Used here only for printing; it must be non-null when OnPrint runs.
        /// </summary>
        public RadRichTextBox Player
        {
            get;
            set;
        }

        public List<string> Previews
        {
            get
            {
                return previews;
            }
            set
            {
                previews = value;
                OnPropertyChanged(() => Previews);
            }
        }

        public string DisplayText
        {
            get
            {
                try
                {
                    // An empty panel stays empty, because rebuilding happens only when a document
                    // is already shown. For custom text and the specimen sheet, each read replaces
                    // the stored XAML with the template formatted with the latest saved text or
                    // font name, so reads reflect later changes without a set.
                    if (!String.IsNullOrEmpty(displayText))
                    {
                        if (previewIndex == 3)
                        {
                            // SecurityElement.Escape turns <, >, &, " and ' into entities so the
                            // text cannot end the attribute early; Tom & Jerry becomes Tom &amp;
                            // Jerry. The setter's HtmlDecode reverses this when the text comes
                            // back.
                            displayText = String.Format(customText, System.Security.SecurityElement.Escape(settingService.CustomText));
                        }
                        else if (previewIndex == 4)
                        {
                            displayText = String.Format(specimenText, CurrentFont?.FontName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On failure the getter returns the last stored value unchanged.
                    Logger.Error(ex);
                }
                return displayText;
            }
            set
            {
                try
                {
                    // Null and empty both end as String.Empty, which the getter treats as the
                    // state with no document.
                    if (!String.IsNullOrEmpty(value))
                    {
                        displayText = value;
                        if (previewIndex == 3)
                        {
                            // The custom text is taken from the first "Text=" in the incoming
                            // XAML. The + 1 skips the opening quote, and the text runs up to the
                            // next quote. For Text="Hello" this stores Hello. If the value has no
                            // "Text=", IndexOf gives -1 and parsing starts at index 5; a missing
                            // closing quote makes Substring throw, which the catch below logs. The
                            // text is stored unescaped.
                            var textStart = displayText.IndexOf("Text=") + "Text=".Length + 1;
                            var text = displayText.Substring(textStart);
                            var textEnd = text.IndexOf('"');
                            settingService.CustomText = System.Net.WebUtility.HtmlDecode(text.Substring(0, textEnd));
                        }
                    }
                    else
                    {
                        displayText = String.Empty;
                    }
                    // If the custom text parsing above throws, the catch skips this notification
                    // even though the new XAML is already stored.
                    OnPropertyChanged(() => DisplayText);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }

        public bool IsInPlayerSet
        {
            get
            {
                // Each read opens a new context and queries the player set, so every binding read
                // goes to the database.
                using (var context = new EldalorEntityFactory().GetEntities())
                {
                    // SingleOrDefault yields null when no set of the player type exists and throws
                    // if more than one does; Include loads the set's fonts in the same query.
                    var set = context.FaFontSets.AsNoTracking().Include(s => s.FaFonts).SingleOrDefault(s => s.SetType == (long)EntityEnums.SetType.PlayerFontsSet);
                    // With no player set the answer is false; the isInPlayerSet field is not
                    // consulted, so the result always comes from this query.
                    return set != null ? set.FaFonts.Contains(CurrentFont) : false;
                }
            }
            set
            {
                // Stores the flag and raises the notification, which makes bindings call the query
                // getter again.
                if (isInPlayerSet != value)
                {
                    isInPlayerSet = value;
                    OnPropertyChanged(() => IsInPlayerSet);
                }
            }
        }

        private bool isPlaying;
        public bool IsPlaying
        {
            get
            {
                return isPlaying;
            }
            set
            {
                if (isPlaying != value)
                {
                    isPlaying = value;
                    // Visibility follows the play state before IsPlaying is raised, so both change
                    // together.
                    Visibility = isPlaying ? Visibility.Visible : Visibility.Collapsed;
                    OnPropertyChanged(() => IsPlaying);
                }
            }
        }

        private int speed;
        public int Speed
        {
            get
            {
                return speed;
            }
            set
            {
                if (speed != value)
                {
                    speed = value;
                    // The interval is one second divided by speed, in ticks: Speed 1 gives
                    // 10,000,000 ticks or one second, and Speed 4 gives 2,500,000 ticks or a
                    // quarter second. A Speed of 0 divides by zero; because speed starts at 0, the
                    // equality check skips that case until another value has been set.
                    this.timer.Interval = new TimeSpan(TimeSpan.TicksPerSecond / speed);
                    OnPropertyChanged(() => Speed);
                }
            }
        }

        private bool isEnabled;
        /// <summary>
        /// Enables stepping and play; OnFontSelectionChanged turns it on only for more than one
        /// font, and OnSetSelection turns it off.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    OnPropertyChanged(() => IsEnabled);
                }
            }
        }

        private bool isAddToPlayerSetEnabled;
        /// <summary>
        /// Set true by OnFontSelectionChanged when at least one font is present, and cleared on a
        /// set change.
        /// </summary>
        public bool IsAddToPlayerSetEnabled
        {
            get
            {
                return isAddToPlayerSetEnabled;
            }
            set
            {
                if (isAddToPlayerSetEnabled != value)
                {
                    isAddToPlayerSetEnabled = value;
                    OnPropertyChanged(() => IsAddToPlayerSetEnabled);
                }
            }
        }

        public Visibility Visibility
        {
            get
            {
                return visibility;
            }
            set
            {
                if (visibility != value)
                {
                    visibility = value;
                    OnPropertyChanged(() => Visibility);
                }
            }
        }

        /// <summary>
        /// False only for the specimen sheet, whose spans carry their own sizes.
        /// </summary>
        public bool ShowFontSize
        {
            get
            {
                return showFontSize;
            }
            set
            {
                if (showFontSize != value)
                {
                    showFontSize = value;
                    OnPropertyChanged(() => ShowFontSize);
                }
            }
        }

        /// <summary>
        /// The parameter is the preview name, which is mapped to an index by its position in
        /// Previews.
        /// </summary>
        public DelegateCommand<string> PreviewSelectionChangedCommand { get; private set; }
        public DelegateCommand PlayCommand { get; private set; }
        public DelegateCommand LeftCommand { get; private set; }
        public DelegateCommand RightCommand { get; private set; }
        /// <summary>
        /// Takes the font to toggle in the player set; the change itself is left to the handlers of
        /// the published event.
        /// </summary>
        public DelegateCommand<FaFont> PlayerSetCommand { get; private set; }
        public DelegateCommand PrintCommand { get; private set; }

        #endregion //Public
        #region Constructors

        public FontPlayerViewModel(IRegionManager regionManager, IEventAggregator eventAggregator, ISettingsService service, IFontService fontService)
            :base(regionManager, eventAggregator, service, fontService)
        {
            // Prism's default subscription runs these handlers on the publisher's thread.
            this.eventAggregator.GetEvent<FontSelectionChangedEvent>().Subscribe(OnFontSelectionChanged);
            this.eventAggregator.GetEvent<SetSelectionChangedEvent>().Subscribe(OnSetSelection);
            this.eventAggregator.GetEvent<BackgroundColorEvent>().Subscribe(OnBackgroundColor);
            this.eventAggregator.GetEvent<ForegroundColorEvent>().Subscribe(OnForegroundColor);
            this.eventAggregator.GetEvent<PrintEvent>().Subscribe(OnPrint);

            // The can-execute lambda always allows the command.
            this.PreviewSelectionChangedCommand = new DelegateCommand<string>(OnPreviewSelectionChanged, (param) => {
                return true;
            });
            this.PlayCommand = new DelegateCommand(OnPlay);
            this.LeftCommand = new DelegateCommand(OnLeft);
            this.RightCommand = new DelegateCommand(OnRight);
            this.PlayerSetCommand = new DelegateCommand<FaFont>(OnPlayerSet);
            this.PrintCommand = new DelegateCommand(OnPrint);
            // Each tick steps one font forward along the same path as the right arrow, so
            // auto-play wraps from the last font to the first.
            this.timer.Tick += new EventHandler(ShowNextFont);
            this.PaneType = PaneType.FontPlayer;
            // PointSize and PaneType belong to the base class. Speed 1 sets the timer to one tick
            // per second before any play starts.
            this.PointSize = 36;
            this.Speed = 1;
            // Stepping starts enabled before any font list arrives; OnLeft and OnRight return
            // early on a null or empty list.
            this.IsEnabled = true;
        }

        private void OnPlay()
        {
            // The timer's own running flag decides the toggle, so IsPlaying matches it after each
            // press.
            if (timer.IsEnabled)
            {
                timer.Stop();
                IsPlaying = false;
            }
            else
            {
                timer.Start();
                IsPlaying = true;
            }
        }

        private void OnLeft()
        {
            if (Fonts == null || Fonts.Count == 0)
            {
                return;
            }
            // Wraps backwards: with 5 fonts, index 0 goes to 4; any other index drops by one.
            currentIndex = currentIndex == 0 ? Fonts.Count - 1 : --currentIndex;
            CurrentFont = Fonts[currentIndex];
        }

        private void OnRight()
        {
            if (Fonts == null || Fonts.Count == 0)
            {
                return;
            }
            // Wraps forward: with 5 fonts, index 4 goes to 0. The >= also sends an index left
            // beyond the end of a shorter list back to 0.
            currentIndex = currentIndex >= Fonts.Count - 1 ? 0 : ++currentIndex;
            CurrentFont = Fonts[currentIndex];
        }

        private void OnPlayerSet(FaFont font)
        {
            // Publishes the font for a handler to add or remove, then raises IsInPlayerSet so its
            // getter queries again.
            eventAggregator.GetEvent<PlayerSetFontsChangedEvent>().Publish(font);
            OnPropertyChanged(()=>IsInPlayerSet);
        }

        private void OnPrint()
        {
            // Prints the rich text box contents in native mode under a fixed document title.
            Player.Print("My document", PrintMode.Native);
        }

        #endregion //Constructors
        #region Event handlers

        private void OnSetSelection(FaFontSet item)
        {
            // A new set selection stops auto-play and clears the list, the current font and the
            // panel, and disables stepping, play and the player set button, until fonts are
            // chosen again.
            timer.Stop();
            IsPlaying = false;
            // currentIndex is left as it is; the next font selection resets it to 0.
            Fonts = null;
            CurrentFont = null;
            // Goes through the setter, which stores String.Empty and so stops the getter from
            // rebuilding the specimen or custom text.
            DisplayText = null;
            IsEnabled = false;
            IsAddToPlayerSetEnabled = false;
        }

        private void OnFontSelectionChanged(List<FaFont> fonts)
        {
            // The inherited Fonts is replaced by a new collection built from the incoming list.
            Fonts = new ObservableCollection<FaFont>(fonts);
            currentIndex = 0;
            // FirstOrDefault gives null for an empty list, matching the empty panel set below.
            CurrentFont = fonts.FirstOrDefault();
            if (fonts.Any())
            {
                // Keeps the sample the user last chose and builds it again for the new first font.
                PreviewText(previewIndex);
            }
            else
            {
                DisplayText = String.Empty;
            }
            // One font turns stepping off and adding on; no fonts turn both off; two or more turn
            // both on.
            IsEnabled = fonts.Count > 1;
            IsAddToPlayerSetEnabled = fonts.Count >= 1;
        }

        private void OnPreviewSelectionChanged(string item)
        {
            // A name missing from Previews gives -1, which PreviewText ignores; the panel keeps
            // its document, and the getter no longer rebuilds it.
            previewIndex = Previews.IndexOf(item);
            PreviewText(previewIndex);
            ShowFontSize = previewIndex == 4 ? false : true;
        }

        private void OnBackgroundColor(Color color)
        {
            // backgroundColor is the base class field behind BackgroundColor.
            backgroundColor = color;
            OnPropertyChanged(() => BackgroundColor);
        }

        private void OnForegroundColor(Color color)
        {
            foregroundColor = color;
            // Each template has its old colour string swapped for the new one, for example
            // #FF000000 to #FFFF0000 when switching from black to red. The {0} placeholders are
            // untouched by these replacements.
            specimenText = specimenText.Replace(oldForegroundColor, color.ToString());
            customText = customText.Replace(oldForegroundColor, color.ToString());
            // The shown document is recoloured through the setter, and the ?. covers the null
            // field before any document has been set. In custom text mode the setter also saves
            // again the custom text parsed from the recoloured XAML.
            DisplayText = displayText?.Replace(oldForegroundColor, color.ToString());
            abcdText = abcdText.Replace(oldForegroundColor, color.ToString());
            waterfallText = waterfallText.Replace(oldForegroundColor, color.ToString());
            paragraphText = paragraphText.Replace(oldForegroundColor, color.ToString());
            // Updated only after every replacement, so the next change searches for the colour now
            // in the text.
            oldForegroundColor = foregroundColor.ToString();
            OnPropertyChanged(() => ForegroundColor);
        }

        /// <summary>
        /// Picks a template by index and stores it through the DisplayText setter; cases 3 and 4
        /// format their templates first, so the custom text is escaped and the specimen gets the
        /// font name.
        /// </summary>
        private void PreviewText(int item)
        {
            switch (item)
            {
                case 0:
                    {
                        DisplayText = abcdText;
                        break;
                    }
                case 1:
                    {
                        DisplayText = paragraphText;
                        break;
                    }
                case 2:
                    {
                        DisplayText = waterfallText;
                        break;
                    }
                case 3:
                    {
                        // In custom mode the setter parses this text back and saves it, so the
                        // saved text is written again on each selection.
                        DisplayText = string.Format(customText, System.Security.SecurityElement.Escape(settingService.CustomText));
                        break;
                    }
                case 4:
                    {
                        // Without a current font (none selected yet, or after a set change) the
                        // sheet is shown with an empty font name.
                        DisplayText = string.Format(specimenText, CurrentFont?.FontName);
                        break;
                    }
                // Any other index, including -1, leaves DisplayText unchanged.
                default: break;
            }
        }

        /// <summary>
        /// Timer tick handler; it runs on the dispatcher thread, so it can change bound properties
        /// directly.
        /// </summary>
        private void ShowNextFont(object sender, EventArgs e)
        {
            OnRight();
        }

        #endregion //Event handlers
    }

    //Implements interface to compare Tags.
    public class TagComparer : IEqualityComparer<FaTag>
    {
        //Checks if two FaTag Ids are the same.
        public bool Equals(FaTag x, FaTag y)
        {
            // Throws if either argument is null; two tags with the same id count as equal whatever
            // their other fields hold.
            return x.TagId == y.TagId;
        }

        public int GetHashCode(FaTag set)
        {
            // Hashes by the same id that Equals compares, so equal tags always give equal hash
            // codes.
            return set.TagId.GetHashCode();
        }
    }
}
