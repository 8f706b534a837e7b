/*
 * Code-behind of the main window: it binds the window to its view model, lets the ribbon show or
 * hide three docking pane groups and records each group's visibility in settings, hides the groups
 * recorded as hidden once the window first renders, converts the docking layout to and from an XML
 * string, and routes every close request to the view model while cancelling it.
 */
using System.Windows;
using Telerik.Windows.Controls;
using FontAgent.ViewModels;
using Eldalor.Core;
using System.ComponentModel;
using System.IO;
using System.Text;

namespace FontAgent
{
    /// <summary>
    /// Interaction logic for Shell.xaml
    /// </summary>
    public partial class Shell : RadRibbonWindow, IShell
    {
        /// <summary>
        /// Runs once before the first Shell is created; the flag is static, so it applies to every
        /// RadRibbonWindow in the process.
        /// </summary>
        static Shell()
        {
            RadRibbonWindow.IsWindowsThemeEnabled = false;
        }

        public Shell(ShellViewModel viewModel)
          : base()
        {
            this.InitializeComponent();
            this.DataContext = viewModel;
        }

        public void TogglePropertiesVisibility()
        {
            if (this.RightGroup.IsVisible)
            {
                this.RightGroup.HideAllPanes();
            }
            else
            {
                this.RightGroup.ShowAllPanes();
            }
            // Written straight to settings without Save, so it is persisted only when something
            // later saves the settings store; HandleContentRendered reads it at the next start.
            Properties.Settings.Default.PropertiesVisible = this.RightGroup.IsVisible;
        }

        public void ToggleSetsVisibility()
        {
            if (this.LeftGroup.IsVisible)
            {
                this.LeftGroup.HideAllPanes();
            }
            else
            {
                this.LeftGroup.ShowAllPanes();
            }
            Properties.Settings.Default.SetsVisible = this.LeftGroup.IsVisible;
        }

        public void TogglePlayerVisibility()
        {
            if (this.BottomGroup.IsVisible)
            {
                this.BottomGroup.HideAllPanes();
            }
            else
            {
                this.BottomGroup.ShowAllPanes();
            }
            Properties.Settings.Default.PlayerVisible = this.BottomGroup.IsVisible;
        }

        /// <summary>
        /// Hides the pane groups that were hidden when the program last closed, so they match the
        /// ribbon's toggles.
        /// </summary>
        private void HandleContentRendered(object sender, System.EventArgs e)
        {
            if (!Properties.Settings.Default.SetsVisible) this.LeftGroup.HideAllPanes();
            if (!Properties.Settings.Default.PropertiesVisible) this.RightGroup.HideAllPanes();
            if (!Properties.Settings.Default.PlayerVisible) this.BottomGroup.HideAllPanes();
        }

        private string SaveLayoutAsString()
        {
            var stream = new MemoryStream();
            this.Docking.SaveLayout(stream);
            // SaveLayout leaves the position at the end of the stream, so it is rewound before
            // reading; otherwise ReadToEnd would return an empty string.
            stream.Seek(0, SeekOrigin.Begin);
            var reader = new StreamReader(stream);
            var xml = reader.ReadToEnd();
            return xml;
        }

        private void LoadLayoutFromString(string xml)
        {
            // A null or empty string leaves the current layout untouched.
            if (!string.IsNullOrEmpty(xml))
            {
                using (Stream fsSaved = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
                {
                    fsSaved.Seek(0, SeekOrigin.Begin);
                    this.Docking.LoadLayout(fsSaved);
                }
            }
        }

        private void MainWindowClosing(object sender, CancelEventArgs e)
        {
            (this.DataContext as ShellViewModel).HandleClose();
            // Every close request is cancelled after HandleClose runs, so this event never lets
            // the window close by itself.
            e.Cancel = true;
        }
    }
}
