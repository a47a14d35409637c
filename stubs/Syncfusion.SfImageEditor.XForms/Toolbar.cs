// Stand-in for SfImageEditor's toolbar model: ToolbarSettings with its ToolbarItems (the built-in
// items the app hides by name, plus the HeaderToolbarItems it adds) and ToolbarItemSelected.
using System;
using System.Collections.ObjectModel;

namespace Syncfusion.SfImageEditor.XForms
{
    public class ToolbarItem
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public bool IsVisible { get; set; } = true;
    }

    public class HeaderToolbarItem : ToolbarItem
    {
    }

    public class ToolbarItemSelectedEventArgs : EventArgs
    {
        public ToolbarItemSelectedEventArgs(ToolbarItem item) => ToolbarItem = item;

        public ToolbarItem ToolbarItem { get; }
    }

    public class ToolbarSettings
    {
        public ToolbarSettings()
        {
            foreach (var name in new[] { "reset", "undo", "redo", "save", "text", "shape", "path", "flip" })
                ToolbarItems.Add(new ToolbarItem { Name = name, Text = char.ToUpperInvariant(name[0]) + name.Substring(1) });
        }

        public ObservableCollection<ToolbarItem> ToolbarItems { get; } = new ObservableCollection<ToolbarItem>();

        /// <summary>
        /// Raised only through OnToolbarItemSelected, as nothing is drawn here, whereas
        /// SfImageEditor raises it when the user taps a toolbar item.
        /// </summary>
        public event EventHandler<ToolbarItemSelectedEventArgs> ToolbarItemSelected;

        internal void OnToolbarItemSelected(object sender, ToolbarItem item) =>
            ToolbarItemSelected?.Invoke(sender, new ToolbarItemSelectedEventArgs(item));
    }
}
