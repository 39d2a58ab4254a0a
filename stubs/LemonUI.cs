// Stand-in for LemonUI (namespaces LemonUI and LemonUI.Menus): menus drawn to the console, driven by
// the key that the stand-in game took in this tick.
using System;
using System.Collections.Generic;
using GTA;
using GTA.UI;
using LemonUI.Menus;
using Keys = System.Windows.Forms.Keys;

namespace LemonUI
{
    /// <summary>
    /// Each pooled menu gets Game.PressedKey for this tick, acts on it, and is written to the
    /// console when it opens or changes, where LemonUI draws menus on screen.
    /// </summary>
    public class ObjectPool
    {
        readonly List<NativeMenu> menus = new List<NativeMenu>();

        public void Add(NativeMenu menu) => menus.Add(menu);

        public void Process()
        {
            foreach (NativeMenu menu in menus) menu.Process(Game.PressedKey);
        }
    }
}

namespace LemonUI.Menus
{
    public class NativeItem
    {
        /// <summary>
        /// The description is ignored here, while LemonUI keeps it and shows it for the selected
        /// item.
        /// </summary>
        public NativeItem(string title, string description)
        {
            Title = title;
        }

        public string Title { get; }

        public event EventHandler Activated;

        internal virtual string Text => Title;

        internal virtual void Activate() => Activated?.Invoke(this, EventArgs.Empty);
    }

    public class NativeCheckboxItem : NativeItem
    {
        public NativeCheckboxItem(string title, string description, bool check) : base(title, description)
        {
            Checked = check;
        }

        public bool Checked { get; set; }

        public event EventHandler CheckboxChanged;

        internal override string Text => (Checked ? "[x] " : "[ ] ") + Title;

        internal override void Activate()
        {
            Checked = !Checked;
            CheckboxChanged?.Invoke(this, EventArgs.Empty);
            base.Activate();
        }
    }

    public class NativeMenu
    {
        readonly List<NativeItem> items = new List<NativeItem>();
        readonly string header;
        bool drawn;

        public NativeMenu(string title, string subtitle)
        {
            header = title + " - " + subtitle;
        }

        public bool Visible { get; set; }
        public int SelectedIndex { get; private set; }

        public void Add(NativeItem item) => items.Add(item);

        /// <summary>
        /// Up and Down move the selection, Enter activates the selected item and Back closes the menu;
        /// the menu is drawn when it opens and after each key it takes.
        /// </summary>
        internal void Process(Keys key)
        {
            if (!Visible)
            {
                drawn = false;
                return;
            }
            bool changed = !drawn;
            switch (key)
            {
                case Keys.Up: SelectedIndex = (SelectedIndex + items.Count - 1) % items.Count; changed = true; break;
                case Keys.Down: SelectedIndex = (SelectedIndex + 1) % items.Count; changed = true; break;
                case Keys.Enter: items[SelectedIndex].Activate(); changed = true; break;
                case Keys.Back: Visible = false; break;
            }
            drawn = Visible;
            if (!Visible || !changed) return;
            Screen.Write("menu", header);
            for (int i = 0; i < items.Count; i++) Screen.Write("menu", (i == SelectedIndex ? "> " : "  ") + items[i].Text);
        }
    }
}
