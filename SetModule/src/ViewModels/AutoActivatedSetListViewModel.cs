/*
 * Serves auto-activation requests that arrive over a named pipe, and keeps the one auto-activated
 * font set those requests feed. The constructor loads that set into Sets and starts StartServer.
 * StartServer stores the pipe path in the current user's registry, waits for one client and reads
 * an XML request. It then either offers the named fonts for deactivation or looks them up and
 * activates them. Activated fonts are linked to the set in the database, passed to
 * FontUtilities.ActivateFonts, reported back to the client as XML and announced through
 * FontActivatedEvent. Each call serves one connection and then calls itself to listen again.
 */
namespace SetModule.ViewModels
{
    using Eldalor.Core;
    using Eldalor.Core.Events;
    using Eldalor.Orm;
    using Eldalor.Properties;
    using Unity;
    using Microsoft.Win32;
    using Prism.Events;
    using Prism.Regions;
    using global::SetModule.Views;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data.Entity;
    using System.IO;
    using System.IO.Pipes;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows.Controls;
    using System.Xml.Linq;
    using Telerik.Windows.Controls;

    public class AutoActivatedSetListViewModel : SetListViewModelBase
    {
        /// <summary>
        /// Tells the shared base which kind of set this list handles; the constructor looks up the
        /// same kind.
        /// </summary>
        protected override Eldalor.Orm.EntityEnums.SetType SetType => Eldalor.Orm.EntityEnums.SetType.AutoActivatedFontsSet;

        public AutoActivatedSetListViewModel(IUnityContainer container, IRegionManager regionManager, IEventAggregator eventAggregator, ISettingsService settingsService, IFontImporterService importService, IFontService fontService)
            : base(container, regionManager, eventAggregator, settingsService, importService, fontService)
        {
            try
            {
                using (var entities = new EldalorEntityFactory().GetEntities())
                {
                    // AsNoTracking gives a detached object, so the set can be used after the
                    // context is disposed. Single throws when no row, or more than one row, has
                    // this type. The catch below logs that, and StartServer is then never reached,
                    // so no pipe is opened.
                    var set = entities.FaFontSets.AsNoTracking()
                        .Single(s => s.SetType == (long)Eldalor.Orm.EntityEnums.SetType.AutoActivatedFontsSet);

                    this.Sets = new ObservableCollection<FaFontSet>(new List<FaFontSet> { set });
                }

                this.StartServer();
            }
            catch (Exception exc)
            {
                this.Logger.Error(exc);
            }
        }

        /// <summary>
        /// Each call handles exactly one client: it waits for a connection, reads one request,
        /// answers, disposes the pipe and then starts over, so requests are served one after
        /// another.
        /// </summary>
        private async void StartServer()
        {
            var pipePath = Path.Combine(Path.GetDirectoryName(this.settingsService.DatabasePath), "autoactivationpipe");
            // Example: a database in C:\Data gives C:\Data\autoactivationpipe, and removing the
            // colon turns it into C\Data\autoactivationpipe, the name the server listens on.
            pipePath = pipePath.Replace(":", string.Empty);
            // The stored value adds the local pipe prefix, giving
            // \\.\pipe\C\Data\autoactivationpipe for the example above.
            var namedPipePath = @"\\.\pipe\" + pipePath;
            var registry = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\FontAgent Pro", true);
            // OpenSubKey returns null when the key is absent and does not create it, so the path
            // is published only where the key already exists. The server starts either way.
            if (registry != null)
            {
                registry.SetValue("NamedPipePath", namedPipePath);
                registry.Close();
            }

            using (var server = new NamedPipeServerStream(pipePath))
            {
                var reader = new StreamReader(server);
                // Only one read is taken, so the request is whatever text arrives in that read, at
                // most 40 960 characters. Despite its name, bytesRead holds a character count.
                var buffer = new char[40 * 1024];
                int bytesRead = 0;

                // The wait and the read run on a pool thread. The code after this await resumes on
                // the context StartServer was called from, which is where the dialogs below are
                // shown.
                await Task.Run(async () =>
                {
                    await server.WaitForConnectionAsync();
                    bytesRead = await reader.ReadAsync(buffer, 0, buffer.Length);
                });

                // Only react on request when autoactivation is active
                try
                {
                    // When auto-activation is off, nothing is written back; the pipe is still
                    // disposed and listening restarts below.
                    if (this.settingsService.EnableAutoActivation)
                    {
                        var request = new string(buffer, 0, bytesRead);
                        var doc = XDocument.Parse(request);
                        var responseDoc = new XDocument();
                        var fonts = new List<FaFont>();
                        byte[] responseData;

                        this.Logger.Debug(request);

                        // reqType is searched for anywhere in the document, and without it no
                        // reply is written.
                        var reqType = doc.Descendants("reqType").FirstOrDefault();

                        if (reqType != null && settingsService.EnableAutoActivation)
                        {
                            var action = reqType.Value.ToLower();

                            // Names and profiles are each gathered from all font elements in
                            // document order; the activation loop pairs them by position.
                            var fontNames = doc.Descendants("font").Descendants("name").Select(f => f.Value).ToList<string>();
                            var profiles = doc.Descendants("font").Descendants("profile").Select(f => f.Value).ToList<string>();

                            var duplicatedFonts = new List<DuplicateFont>();

                            // Only deactivate, in any letter case, takes this branch; every other
                            // request type is handled as an activation.
                            if (action == "deactivate")
                            {
                                foreach (var fontName in fontNames)
                                {
                                    // Matches against the fonts the font service holds, by
                                    // FontName or PostscriptName. The first match wins, and names
                                    // with no match are skipped.
                                    var fontToDeactivate = this.fontService.Fonts.FirstOrDefault(f => f.FontName == fontName || f.PostscriptName == fontName);

                                    if (fontToDeactivate != null)
                                    {
                                        fonts.Add(fontToDeactivate);
                                    }
                                }

                                // The user picks which of the requested fonts are deactivated.
                                if (fonts.Any())
                                {
                                    // The dialog gets the set, the open pipe and the matched
                                    // fonts. It runs modally, so the reply below is written only
                                    // after it closes, and it lists the fonts that were offered.
                                    var deactivateDialog = container.Resolve<PluginDeactivateDialog>();
                                    var deactivateModel = deactivateDialog.DataContext as PluginDeactivateViewModel;
                                    deactivateModel.Set = this.Sets.First();
                                    deactivateModel.Server = server;
                                    fonts.ForEach(deactivateModel.Fonts.Add);
                                    deactivateDialog.Owner = container.Resolve<IShell>() as ContentControl;
                                    deactivateDialog.ShowDialog();
                                }
                            }
                            else
                            {
                                using (var entities = new EldalorEntityFactory().GetEntities())
                                {
                                    // Each name takes the profile at its own position, also when a name repeats.
                                    var profileIndex = -1;
                                    foreach (var fontName in fontNames)
                                    {
                                        FaFont font = null;

                                        profileIndex++;
                                        // A name past the end of the profile list gets null and
                                        // goes straight to the name lookup.
                                        var profileString = profileIndex >= 0 && profileIndex < profiles.Count ? profiles[profileIndex] : null;

                                        // First compare MD5 Hash
                                        if (!String.IsNullOrEmpty(profileString))
                                        {
                                            // Profiles are colon-separated with the Gid in field
                                            // 7, the layout the reply writes. For example,
                                            // A:B:OTF:400::::GID: splits into nine parts, with GID
                                            // at index 7.
                                            var values = profileString.Split(':');
                                            Guid md5;
                                            if (values.Length > 7 && Guid.TryParse(values[7], out md5))
                                            {
                                                // Guid.ToString gives lowercase hyphenated digits,
                                                // so after ToUpper a match needs Gid stored as
                                                // uppercase hyphenated text. SingleOrDefault throws
                                                // if two fonts share that Gid, which ends the
                                                // request in the outer catch with no reply.
                                                font = this.fontService.Fonts.SingleOrDefault(f => f.Gid == md5.ToString().ToUpper());
                                            }
                                        }

                                        // Check for matching font.
                                        if (font == null)
                                        {
                                            // Query fonts which exist in database
                                            var fontsFound = entities.FaFonts.Include("FaFontFiles").Where(f => f.FontName == fontName || f.PostscriptName == fontName).ToList();

                                            // Several rows for one name form a conflict group
                                            // instead of an activation. They are sorted ascending
                                            // by Active, format, version and size, and the first
                                            // is pre-ticked, so it is the default pick both in the
                                            // dialog and when the dialog is skipped.
                                            if (fontsFound.Count > 1)
                                            {
                                                fontsFound = fontsFound.OrderBy(f => f.Active).ThenBy(f => f.FontFormat).ThenBy(f => f.Version).ThenBy(f => f.FileSize).ToList();
                                                fontsFound.First().IsChecked = true;

                                                duplicatedFonts.Add(new DuplicateFont() { FontName = fontName, Fonts = new ObservableCollection<FaFont>(fontsFound) });
                                            }
                                            else if (fontsFound.Count == 1)
                                            {
                                                // A single match is taken directly; a name with no
                                                // match is left out of the reply.
                                                fonts.Add(font = fontsFound.First());
                                            }
                                        }
                                        else
                                        {
                                            // A Gid match is marked and saved through the font
                                            // service at once, before the shared loop below marks
                                            // it again.
                                            font.IsAutoActivated = true;
                                            fontService.UpdateFonts(new List<FaFont>() { font });
                                            fonts.Add(font);
                                        }
                                    }

                                    if (duplicatedFonts.Any())
                                    {
                                        // With the resolver on, OK adds every ticked font of every
                                        // group, which may be several or none per group, and any
                                        // other result adds none of them. With the resolver off,
                                        // the pre-ticked first font of each group is used.
                                        if (this.settingsService.ShowConflictResolver)
                                        {
                                            var resolutionView = container.Resolve<FontResolutionListView>();
                                            var duplicates = new ObservableCollection<DuplicateFont>();
                                            duplicates.AddRange(duplicatedFonts);
                                            (resolutionView.DataContext as FontResolutionListViewModel).DuplicateFonts = duplicates;
                                            resolutionView.Owner = container.Resolve<IShell>() as ContentControl;
                                            resolutionView.IsTopmost = true;
                                            resolutionView.ShowDialog();

                                            if (resolutionView.DialogResult.GetValueOrDefault())
                                            {
                                                var selected = duplicatedFonts.SelectMany(f => f.Fonts).Where(f => f.IsChecked);

                                                fonts.AddRange(selected);
                                            }
                                        }
                                        else
                                        {
                                            foreach (var dupFont in duplicatedFonts)
                                            {
                                                fonts.Add(dupFont.Fonts.First());
                                            }
                                        }
                                    }

                                    if (fonts.Any())
                                    {
                                        foreach (var font in fonts)
                                        {
                                            // The in-memory link is added only when the font is
                                            // not already in an auto-activated set, so the same
                                            // set is not added twice to one font.
                                            if (!font.FaFontSets.Any(s => s.SetType == (long)Eldalor.Orm.EntityEnums.SetType.AutoActivatedFontsSet))
                                            {
                                                font.FaFontSets.Add(this.Sets.First());
                                            }

                                            font.IsActive = true;
                                            font.IsAutoActivated = true;
                                        }

                                        // The links are saved too, so the set keeps its fonts after a restart.
                                        using (var context = new EldalorEntityFactory().GetEntities())
                                        {
                                            // A fresh context loads the set and each font again by
                                            // id, so objects from the other contexts are never
                                            // attached here. Fonts already linked in the database
                                            // are skipped, so repeated requests add no duplicate
                                            // links.
                                            var set = context.FaFontSets.Single(s => s.SetId == this.Sets.First().SetId);
                                            foreach (var font in fonts.Where(f => !set.FaFonts.Any(s => s.FontId == f.FontId)))
                                            {
                                                set.FaFonts.Add(context.FaFonts.Single(f => f.FontId == font.FontId));
                                            }
                                            context.SaveChanges();
                                        }

                                        // Only after saving are the fonts pushed to the font
                                        // service, the set's count and active state refreshed, and
                                        // FontUtilities.ActivateFonts run with the configured
                                        // fonts folder.
                                        fontService.UpdateFonts(fonts);
                                        this.Sets.First().RefreshCount();
                                        this.Sets.First().RefreshIsActive();

                                        FontUtilities.ActivateFonts(fonts, this.settingsService.FontsFolder);
                                    }
                                }
                            }

                            // The reply lists every font in fonts, for activation and deactivation
                            // alike, and has no font elements when nothing matched. Width, italic
                            // and monospace carry fixed values.
                            var responseRoot = new XElement("fontResult");
                            responseDoc.Add(responseRoot);

                            foreach (var font in fonts)
                            {
                                var responseFont = new XElement("font");

                                responseFont.Add(new XElement("name", font.FontName));
                                responseFont.Add(new XElement("type", font.FontFormat));
                                responseFont.Add(new XElement("weight", font.Weight));
                                responseFont.Add(new XElement("width", string.Empty));
                                responseFont.Add(new XElement("italic", "NO_ITALIC"));
                                responseFont.Add(new XElement("monospace", "NO_MONO"));

                                // Built in the same colon layout that incoming profiles are parsed
                                // with, so a profile sent back later is matched by its Gid at
                                // index 7.
                                var profile = new StringBuilder();
                                profile.Append(font.PostscriptName).Append(":");
                                profile.Append(font.FamilyName).Append(":");
                                profile.Append(font.FontFormat).Append(":");
                                profile.Append(font.Weight).Append(":");
                                profile.Append(":::");
                                profile.Append(font.Gid).Append(":");
                                responseFont.Add(new XElement("profile", profile.ToString()));
                                responseRoot.Add(responseFont);
                            }

                            this.Logger.Info("Response:  " + responseDoc.ToString());

                            // The reply is written straight to the pipe as UTF-8 bytes rather than
                            // through a writer. The client sees its end when the pipe is disposed
                            // at the close of the using block.
                            responseData = Encoding.UTF8.GetBytes(responseDoc.ToString());
                            server.Write(responseData, 0, responseData.Count());

                            if (fonts.Any())
                            {
                                // Published for any non-empty list, whichever action was
                                // requested.
                                eventAggregator.GetEvent<FontActivatedEvent>().Publish(fonts);
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Any failure while handling a request, including malformed XML rejected by
                    // XDocument.Parse, is logged, and the client gets no reply.
                    this.Logger.Error(exc);
                }
            }

            // Runs after the pipe is disposed, so a new server with the same name can take the
            // next client. The call returns at its first await, so the chain does not grow the
            // call stack.
            this.StartServer();
        }
    }
}
