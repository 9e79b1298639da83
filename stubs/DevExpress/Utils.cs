// Stand-in (stubs/): sustituye a las piezas básicas de DevExpress WinForms que usa DalmeNo
// (utilidades, apariencia, editores, localización y tipos de datos). Solo los miembros que
// llaman los archivos de DalmeNo, sobre controles WinForms reales.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { Default, True, False }

    /// <summary>Sustituto serializable del flujo de imágenes de un .resx; no lleva imágenes.</summary>
    public class ImageCollectionStreamer { }

    public class ImageCollection : Component, ISupportInitialize
    {
        public ImageCollection(IContainer container) { container?.Add(this); }
        public ImageCollectionStreamer ImageStream { get; set; }
        public List<Image> Images { get; } = new List<Image>();
        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace DevExpress.LookAndFeel
{
    /// <summary>Los skins solo cambian el aspecto: aquí se guarda el nombre y nada más.</summary>
    public class UserLookAndFeel
    {
        public static UserLookAndFeel Default { get; } = new UserLookAndFeel();
        public string SkinName { get; private set; }
        public void SetSkinStyle(string skinName) => SkinName = skinName;
    }
}

namespace DevExpress.XtraEditors
{
    public enum FindMode { Default, Always, FindClick }

    public class XtraUserControl : UserControl { }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles { Default, NoBorder, Simple }

    public enum StyleIndeterminate { Unchecked, Checked, Inactive }

    /// <summary>Textos visibles de los sustitutos; el nombre de cada miembro es su texto en inglés.</summary>
    public enum StringId { OK, Cancel, Find, Clear, Close, Preview }

    /// <summary>Localizador activo de los textos visibles; el base devuelve el texto en inglés.</summary>
    public class Localizer
    {
        public static Localizer Active { get; set; } = new Localizer();
        public virtual string GetLocalizedString(StringId id) => id.ToString();
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem { }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        public object ValueChecked { get; set; } = true;
        public object ValueUnchecked { get; set; } = false;
        public bool AllowGrayed { get; set; }
        public DevExpress.XtraEditors.Controls.StyleIndeterminate NullStyle { get; set; }
    }
}

namespace DevExpress.Data
{
    public enum SummaryItemType { Sum, Min, Max, Count, Average, Custom, None }

    public enum ColumnSortOrder { None, Ascending, Descending }

    public delegate void CustomSummaryEventHandler(object sender, CustomSummaryEventArgs e);

    public class CustomSummaryEventArgs : System.EventArgs
    {
        public object Item { get; internal set; }
        public bool IsTotalSummary { get; internal set; }
        public bool IsGroupSummary => !IsTotalSummary;
        public int GroupRowHandle { get; internal set; }
        public object TotalValue { get; set; }
    }
}
