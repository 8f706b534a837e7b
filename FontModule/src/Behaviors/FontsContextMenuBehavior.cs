/*
 * Fills a grid's context menu each time it opens with commands from the font list view model,
 * chosen by the type of the set that view model shows. Setting the attached ContextMenu property
 * on a RadGridView creates a behavior instance that keeps the grid and menu and listens to the
 * menu's Opened event. Each opening then rebuilds the menu items from scratch. The commands
 * themselves live on the view model, so this code only decides which of them appear and in what
 * order.
 */
using Eldalor.Orm;
using FontModule.ViewModels;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace FontModule.Behaviors
{
    /// <summary>
    /// Instances are not stored anywhere; the Opened handler added in the constructor keeps each
    /// one reachable from its menu.
    /// </summary>
    public class FontsContextMenuBehavior
    {
        readonly RadGridView gridView;
        readonly FrameworkElement contextMenu;

        public static void SetContextMenu(DependencyObject dependencyObject, FrameworkElement contextmenu)
        {
            dependencyObject.SetValue(ContextMenuProperty, contextmenu);

        }

        public static FrameworkElement GetContextMenu(DependencyObject dependencyObject)
        {
            return (FrameworkElement)dependencyObject.GetValue(ContextMenuProperty);
        }

        /// <summary>
        /// The change callback runs only when the value actually changes, so assigning the same
        /// menu again creates no second instance.
        /// </summary>
        public static readonly DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached("ContextMenu",
    typeof(FrameworkElement), typeof(FontsContextMenuBehavior),
    new PropertyMetadata(OnContextMenuPropertyChanged));

        public static void OnContextMenuPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var grid = dependencyObject as RadGridView;
            var contextMenu = e.NewValue as FrameworkElement;

            // Any other target or value, including clearing the property to null, is ignored, and
            // an earlier instance stays subscribed to its menu.
            if (grid != null && contextMenu != null)
            {
                new FontsContextMenuBehavior(grid, contextMenu);
            }
        }

        /// <summary>
        /// The menu is cast to RadContextMenu to reach Opened, so the value given must be a
        /// RadContextMenu.
        /// </summary>
        public FontsContextMenuBehavior(RadGridView grid, FrameworkElement contextMenu)
        {
            gridView = grid;
            this.contextMenu = contextMenu;
            (this.contextMenu as RadContextMenu).Opened += RadContextMenu_Opened;
        }

   
        void InitializeRowContextMenuItems(RadContextMenu menu)
        {
            // Opening the menu away from a grid row returns here and leaves the items from the
            // previous opening in place.
            var clickedElement = menu.GetClickedElement<GridViewRow>();
            if (clickedElement == null)
            {
                return;
            }

      

            // The menu's DataContext must be a FontListViewModel with a Set; the set's type
            // decides which of the three item lists below is built.
            var viewmodel = menu.DataContext as FontListViewModel;

            var data = clickedElement.Item;

            // A new collection on each opening, so items from the last set never carry over; a set
            // type matched by none of the branches leaves it empty.
            var items = new System.Collections.ObjectModel.ObservableCollection<RadMenuItem>();

            // My, import, all and all imported sets get the full list. With both flags true it
            // reads: Remove From Set, New Set From Selection, separator, Delete Fonts, Export
            // Fonts, separator, Share Fonts, Unshare Fonts, separator, Clear Rating.
            if (viewmodel.Set.SetType == (long)EntityEnums.SetType.MyFontSet || viewmodel.Set.SetType == (long)EntityEnums.SetType.ImportFontsSet || viewmodel.Set.SetType == (long)EntityEnums.SetType.AllFontsSet || viewmodel.Set.SetType == (long)EntityEnums.SetType.AllImportedFontsSet)
            {
                var removeMenuItem = new RadMenuItem()
                {
                    Header = "Remove From Set",
                    Command = viewmodel.RemoveFromSetCommand
                };

                items.Add(removeMenuItem);

                removeMenuItem = new RadMenuItem()
                {
                    Header = "New Set From Selection",
                    Command = viewmodel.NewSetFromSelectionCommand
                };

                items.Add(removeMenuItem);

                items.Add(new RadMenuItem() { IsSeparator = true });

                removeMenuItem = new RadMenuItem()
                {
                    Header = "Delete Fonts",
                    Command = viewmodel.DeleteFontsCommand
                };

                items.Add(removeMenuItem);

                // Export appears here only when the view model allows it; the smart and shared
                // branches add it without this check.
                if (viewmodel.CanExportFonts == true)
                {
                    removeMenuItem = new RadMenuItem()
                    {
                        Header = "Export Fonts",
                        Command = viewmodel.ExportFontsCommand
                    };

                    items.Add(removeMenuItem);
                }


                // Share and Unshare come as a pair behind their own separator, so with sharing off
                // the list runs Delete Fonts, Export Fonts if allowed, separator, Clear Rating.
                if (viewmodel.CanShareFonts == true)
                {
                    items.Add(new RadMenuItem() { IsSeparator = true });

                    removeMenuItem = new RadMenuItem()
                    {
                        Header = "Share Fonts",
                        Command = viewmodel.ShareFontsCommand
                    };

                    items.Add(removeMenuItem);

                    removeMenuItem = new RadMenuItem()
                    {
                        Header = "Unshare Fonts",
                        Command = viewmodel.UnshareFontsCommand
                    };

                    items.Add(removeMenuItem);
                }

                items.Add(new RadMenuItem() { IsSeparator = true });

                var setratingMenuItem = new RadMenuItem()
                {
                    Header = "Clear Rating",
                    Command = viewmodel.ClearRatingCommand
                };

                items.Add(setratingMenuItem);



            }
            else if (viewmodel.Set.SetType == (long)EntityEnums.SetType.SmartSet)
            {
                // Smart sets offer no removal, deletion or rating: only New Set From Selection, a
                // separator, Export Fonts and, when sharing is allowed, a separator and the share
                // pair.
                var searchFontMenuItem = new RadMenuItem()
                {
                    Header = "New Set From Selection",
                    Command = viewmodel.NewSetFromSelectionCommand
                };

                items.Add(searchFontMenuItem);


                items.Add(new RadMenuItem() { IsSeparator = true });


                var exportFontsMenuItem = new RadMenuItem()
                {
                    Header = "Export Fonts",
                    Command = viewmodel.ExportFontsCommand
                };

                items.Add(exportFontsMenuItem);

                if (viewmodel.CanShareFonts == true)
                {
                    items.Add(new RadMenuItem() { IsSeparator = true });

                    var shareFontsMenuItem = new RadMenuItem()
                    {
                        Header = "Share Fonts",
                        Command = viewmodel.ShareFontsCommand
                    };

                    items.Add(shareFontsMenuItem);

                    shareFontsMenuItem = new RadMenuItem()
                    {
                        Header = "Unshare Fonts",
                        Command = viewmodel.UnshareFontsCommand
                    };

                    items.Add(shareFontsMenuItem);

                }





            }
            else if (viewmodel.Set.SetType == (long)EntityEnums.SetType.SharedFontsSet)
            {
                // Shared sets get exactly the same items as smart sets.
                var searchFontMenuItem = new RadMenuItem()
                {
                    Header = "New Set From Selection",
                    Command = viewmodel.NewSetFromSelectionCommand
                };

                items.Add(searchFontMenuItem);


                items.Add(new RadMenuItem() { IsSeparator = true });


                var exportFontsMenuItem = new RadMenuItem()
                {
                    Header = "Export Fonts",
                    Command = viewmodel.ExportFontsCommand
                };

                items.Add(exportFontsMenuItem);

                if (viewmodel.CanShareFonts == true)
                {
                    items.Add(new RadMenuItem() { IsSeparator = true });

                    var shareFontsMenuItem = new RadMenuItem()
                    {
                        Header = "Share Fonts",
                        Command = viewmodel.ShareFontsCommand
                    };

                    items.Add(shareFontsMenuItem);

                    shareFontsMenuItem = new RadMenuItem()
                    {
                        Header = "Unshare Fonts",
                        Command = viewmodel.UnshareFontsCommand
                    };

                    items.Add(shareFontsMenuItem);

                }





            }

            // Replacing ItemsSource swaps out every item from the previous opening at once.
            menu.ItemsSource = items;
        }

        /// <summary>
        /// Runs on every opening, so a change to the shown set or to the view model's export and
        /// share flags shows up the next time the menu opens.
        /// </summary>
        void RadContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var menu = (RadContextMenu)sender;
            InitializeRowContextMenuItems(menu);
        }






    }
}
