// Stand-in (stubs/): sustituye a las barras y la cinta (ribbon) de DevExpress WinForms. La cinta
// muestra como botones los enlaces de los grupos de sus páginas (salvo Visibility Never), lanza
// ItemClick al pulsarlos y muestra el texto de los elementos estáticos. El estilo es plano.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraBars
{
    public enum BarItemVisibility { Always, Never, OnlyInCustomizing, OnlyInRuntime }

    public enum BarItemLinkAlignment { Default, Left, Right }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item) { Item = item; }
        public BarItem Item { get; }
    }

    public class BarItemImageOptions
    {
        public ImageUriOptions ImageUri { get; } = new ImageUriOptions();
        public Image Image { get; set; }
        public Image LargeImage { get; set; }
    }

    public class ImageUriOptions
    {
        public string Uri { get; set; }
    }

    public class BarItemAppearance
    {
        public Color ForeColor { get; set; }
        public Font Font { get; set; }
    }

    public class BarItem : Component
    {
        public string Caption { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public BarItemVisibility Visibility { get; set; }
        public BarItemLinkAlignment Alignment { get; set; }
        public BarItemImageOptions ImageOptions { get; } = new BarItemImageOptions();
        public BarItemAppearance Appearance { get; } = new BarItemAppearance();
        public event ItemClickEventHandler ItemClick;
        public void PerformClick() => ItemClick?.Invoke(this, new ItemClickEventArgs(this));
    }

    public class BarButtonItem : BarItem { }

    public class BarStaticItem : BarItem { }
}

namespace DevExpress.XtraBars.Ribbon
{
    public enum RibbonControlStyle { Default, Office2007, Office2010, MacOffice }

    public enum RibbonQuickAccessToolbarLocation { Default, Above, Below, Hidden }

    /// <summary>Lista que avisa a su dueño de cada alta, para que la cinta se vuelva a montar.</summary>
    public class ListaAvisada<T> : List<T>
    {
        private readonly Action<T> _alAgregar;
        public ListaAvisada(Action<T> alAgregar) { _alAgregar = alAgregar; }
        public new void Add(T item) { base.Add(item); _alAgregar(item); }
        public void AddRange(T[] items) { foreach (var item in items) Add(item); }
    }

    public class RibbonControl : Control, ISupportInitialize
    {
        private readonly FlowLayoutPanel _panel = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false };

        public RibbonControl()
        {
            Dock = DockStyle.Top;
            Controls.Add(_panel);
            Items = new ListaAvisada<BarItem>(_ => { });
            Pages = new ListaAvisada<RibbonPage>(p => { p.Ribbon = this; Montar(); });
        }

        public BarItem ExpandCollapseItem { get; } = new BarItem();
        public ListaAvisada<BarItem> Items { get; }
        public ListaAvisada<RibbonPage> Pages { get; }
        public int MaxItemId { get; set; }
        /// <summary>
        /// These settings are only stored and change nothing on screen, unlike DevExpress, where
        /// they set the ribbon's look.
        /// </summary>
        public RibbonControlStyle RibbonStyle { get; set; }
        public DefaultBoolean ShowApplicationButton { get; set; }
        public RibbonQuickAccessToolbarLocation ToolbarLocation { get; set; }

        internal void Montar()
        {
            _panel.Controls.Clear();
            foreach (var page in Pages)
                foreach (var group in page.Groups)
                    foreach (var item in group.ItemLinks)
                    {
                        // Only Never is skipped. OnlyInCustomizing items still show, whereas
                        // DevExpress shows them only while customizing.
                        if (item.Visibility == DevExpress.XtraBars.BarItemVisibility.Never) continue;
                        if (item is DevExpress.XtraBars.BarStaticItem)
                        {
                            _panel.Controls.Add(new Label
                            {
                                Text = item.Caption, AutoSize = true, Margin = new Padding(6, 12, 6, 0),
                                ForeColor = item.Appearance.ForeColor.IsEmpty ? ForeColor : item.Appearance.ForeColor,
                                Font = item.Appearance.Font ?? Font,
                            });
                            continue;
                        }
                        // Only ImageOptions.Image is drawn; LargeImage, ImageUri and Alignment are
                        // ignored. DevExpress uses them for large buttons, gallery images and
                        // right-aligned links.
                        var boton = new Button { Text = item.Caption, AutoSize = true, Image = item.ImageOptions.Image, TextImageRelation = TextImageRelation.ImageBeforeText };
                        boton.Click += (s, e) => item.PerformClick();
                        _panel.Controls.Add(boton);
                    }
        }

        public void BeginInit() { }
        public void EndInit() => Montar();
    }

    public class RibbonPage : Component
    {
        public RibbonPage() { Groups = new ListaAvisada<RibbonPageGroup>(g => { g.Page = this; Ribbon?.Montar(); }); }
        internal RibbonControl Ribbon { get; set; }
        public ListaAvisada<RibbonPageGroup> Groups { get; }
        public int MergeOrder { get; set; }
        public string Name { get; set; }
    }

    public class RibbonPageGroup : Component
    {
        public RibbonPageGroup() { ItemLinks = new ListaAvisada<DevExpress.XtraBars.BarItem>(_ => Page?.Ribbon?.Montar()); }
        internal RibbonPage Page { get; set; }
        public ListaAvisada<DevExpress.XtraBars.BarItem> ItemLinks { get; }
        public bool AllowTextClipping { get; set; }
        public DefaultBoolean CaptionButtonVisible { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
    }
}
