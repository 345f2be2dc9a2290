// Stand-in for the ButtonBar outside control: a column of caption buttons, written small with the
// members FormMain uses. A click on an item raises ItemClick with that item.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Taldaria.CustControls.ButtonBar.Design.Enums;
using Taldaria.CustControls.ButtonBar.Design.Generics;

namespace Taldaria.CustControls.ButtonBar.Design.Enums
{
    public enum ItemImageAlignment { Top, Left }

    public enum ColorScheme { Default, Blue }
}

namespace Taldaria.CustControls.ButtonBar.Design.Generics
{
    public class GenericClickEventArgs<T> : EventArgs
    {
        public GenericClickEventArgs(T value) { Value = value; }
        public T Value { get; private set; }
    }

    public delegate void GenericClickEventHandler<T>(object sender, GenericClickEventArgs<T> args);
}

namespace Taldaria.CustControls.ButtonBar
{
    public class BarItem
    {
        public string Caption { get; set; }
        public ItemImageAlignment ImageAlignment { get; set; }
        public bool Selected { get; set; }
        public object Tag { get; set; }
        public string ToolTipText { get; set; }
    }

    public class ThemeProperty
    {
        public ColorScheme ColorScheme { get; set; }
    }

    public class BarItemCollection : List<BarItem>
    {
        private ButtonBar _owner;

        public BarItemCollection(ButtonBar owner) { _owner = owner; }

        public new void AddRange(IEnumerable<BarItem> items)
        {
            base.AddRange(items);
            _owner.BuildButtons();
        }
    }

    public class ButtonBar : Panel
    {
        private ThemeProperty _theme = new ThemeProperty();

        public ButtonBar(IContainer container)
        {
            container.Add(this);
            Items = new BarItemCollection(this);
            ButtonWidth = 100;
        }

        public BarItemCollection Items { get; private set; }
        public ThemeProperty ThemeProperty { get { return _theme; } }
        public int ButtonWidth { get; set; }

        public event GenericClickEventHandler<BarItem> ItemClick;

        internal void BuildButtons()
        {
            Controls.Clear();
            for (int i = Items.Count - 1; i >= 0; i--)
            {
                BarItem item = Items[i];
                Button btn = new Button();
                btn.Text = item.Caption;
                btn.Tag = item;
                btn.Dock = DockStyle.Top;
                btn.Height = 28;
                btn.BackColor = _theme.ColorScheme == ColorScheme.Blue ? Color.LightSteelBlue : SystemColors.Control;
                btn.Click += delegate(object s, EventArgs e)
                {
                    if (ItemClick != null) ItemClick(this, new GenericClickEventArgs<BarItem>(item));
                };
                Controls.Add(btn);
            }
        }
    }
}
