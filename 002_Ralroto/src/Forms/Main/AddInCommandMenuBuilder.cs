/*
 * Builds ribbon groups from the catalogue's commands for one placement. Each entry becomes a
 * MainMenuCommand whose click calls the catalogue's Execute for that entry. The button's text,
 * hint, icon, enabled and checked state are copied from the add-in command by a shared update
 * delegate, once at creation and again on each Changed event. Icons are decoded from PNG bytes
 * into frozen bitmaps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ralroto.AddIn;
using ralroto.Services.AddIns;

namespace ralroto.Forms.Main
{
    /// <summary>Turns the commands add-ins registered for a window into ribbon groups, one per add-in.</summary>
    internal static class AddInCommandMenuBuilder
    {
        internal static IReadOnlyList<MainMenuGroup> CreateGroups(AddInCommandCatalog catalog, CommandPlacement placement, FrameworkElement owner)
        {
            List<MainMenuGroup> groups = new List<MainMenuGroup>();
            // GroupBy keeps add-ins in the order their first entry appears, and entries keep
            // catalogue order inside each group.
            foreach (var addIn in catalog.GetCommands(placement).GroupBy(entry => entry.AddInId))
            {
                // Every group has at least one entry, so First always finds the add-in's name.
                MainMenuGroup group = new MainMenuGroup { TextLine1 = addIn.First().AddInName };
                foreach (AddInCommandEntry entry in addIn)
                    group.Items.Add(CreateCommand(catalog, entry, owner));
                groups.Add(group);
            }
            return groups;
        }

        private static MainMenuCommand CreateCommand(AddInCommandCatalog catalog, AddInCommandEntry entry, FrameworkElement owner)
        {
            AddInCommand source = entry.Command;
            // The id joins both ids, so two add-ins with a command "save" get "addin.a.save" and
            // "addin.b.save".
            MainMenuCommand command = new MainMenuCommand
            {
                Id = "addin." + entry.AddInId + "." + source.Id,
                IsCheckable = source.IsCheckable,
                Action = (sender, e) => catalog.Execute(entry)
            };
            Action update = () =>
            {
                command.Text = source.Text;
                command.Hint = source.Hint;
                command.Icon = CreateIcon(source.IconPng);
                command.Enabled = source.IsEnabled;
                command.Checked = source.IsChecked;
                // A command with no icon always shows its text, so its button is never blank.
                command.ShowText = Properties.Settings.Default.show_ribbon_button_text || command.Icon == null;
            };
            // The first call gives the button its state before any Changed event arrives.
            update();
            // An add-in may change its command from any thread; the button follows on the UI thread.
            source.Changed += (sender, e) => owner.Dispatcher.BeginInvoke(update);
            return command;
        }

        private static ImageSource CreateIcon(byte[] png)
        {
            if (png == null || png.Length == 0) return null;
            try
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes the whole stream in EndInit, and Freeze makes the bitmap
                // read-only and usable from any thread.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(png);
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (NotSupportedException)
            {
                // Bytes that are not a decodable image give no icon, so the button falls back to
                // its text.
                return null;
            }
        }
    }
}
