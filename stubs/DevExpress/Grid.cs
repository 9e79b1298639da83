// Stand-in (stubs/): sustituye a la rejilla de DevExpress WinForms (GridControl / GridView). Muestra
// las filas del DataTable enlazado con panel de búsqueda, orden, agrupación con filas de grupo,
// resúmenes de pie y de grupo (Sum, Average y Custom), casillas de verificación, los eventos que
// usa DalmeNo y la exportación a xlsx con ClosedXML. Dibujo plano, sobre controles WinForms reales.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.Utils.Drawing
{
    public class GraphicsCache
    {
        public GraphicsCache(Graphics graphics) { Graphics = graphics; }
        public Graphics Graphics { get; }
    }

    public class ObjectInfoArgs
    {
        public Rectangle Bounds { get; set; }
        public string Caption { get; set; }
    }

    /// <summary>Dibuja la cabecera por defecto: fondo, borde y título.</summary>
    public class ObjectPainter
    {
        private readonly Graphics _graphics;
        public ObjectPainter(Graphics graphics) { _graphics = graphics; }

        public void DrawObject(ObjectInfoArgs info)
        {
            _graphics.FillRectangle(SystemBrushes.Control, info.Bounds);
            _graphics.DrawRectangle(SystemPens.ControlDark, info.Bounds);
            TextRenderer.DrawText(_graphics, info.Caption, SystemFonts.DefaultFont, info.Bounds, SystemColors.ControlText,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }
    }
}

namespace DevExpress.XtraGrid
{
    public class GridSummaryItem
    {
        public string FieldName { get; set; }
        public SummaryItemType SummaryType { get; set; }
        public string DisplayFormat { get; set; }

        internal string Formatear(object valor) =>
            string.IsNullOrEmpty(DisplayFormat) ? Convert.ToString(valor) : string.Format(DisplayFormat, valor);
    }

    public class GridColumnSummaryItem : GridSummaryItem { }

    public class GridGroupSummaryItem : GridSummaryItem
    {
        public GridColumn ShowInGroupColumnFooter { get; set; }
    }

    public class GridControl : UserControl, ISupportInitialize
    {
        public const int InvalidRowHandle = int.MinValue;

        internal readonly Panel PanelBusqueda = new Panel { Dock = DockStyle.Top, Height = 30 };
        internal readonly TextBox TextoBusqueda = new TextBox { Location = new Point(4, 4), Width = 240 };
        internal readonly Button BotonBuscar = new Button { Location = new Point(250, 3), AutoSize = true };
        internal readonly Button BotonLimpiar = new Button { Location = new Point(330, 3), AutoSize = true };
        internal readonly SuperficieGrid Superficie;
        private GridView _mainView;
        private object _dataSource;

        public GridControl()
        {
            Superficie = new SuperficieGrid(this) { Dock = DockStyle.Fill };
            PanelBusqueda.Controls.AddRange(new Control[] { TextoBusqueda, BotonBuscar, BotonLimpiar });
            Controls.Add(Superficie);
            Controls.Add(PanelBusqueda);
            TextoBusqueda.TextChanged += (s, e) => MainView?.Buscar(TextoBusqueda.Text);
            BotonBuscar.Click += (s, e) => MainView?.Buscar(TextoBusqueda.Text);
            BotonLimpiar.Click += (s, e) => TextoBusqueda.Text = "";
        }

        public GridView MainView
        {
            get => _mainView;
            set { _mainView = value; if (value != null) value.GridControl = this; }
        }

        public object MenuManager { get; set; }
        public List<BaseView> ViewCollection { get; } = new List<BaseView>();
        public List<RepositoryItem> RepositoryItems { get; } = new List<RepositoryItem>();

        public object DataSource
        {
            get => _dataSource;
            set { _dataSource = value; MainView?.AlCambiarOrigen(); }
        }

        /// <summary>Panel de búsqueda según las opciones de la vista, con los textos del localizador activo.</summary>
        internal void ActualizarBusqueda(GridOptionsFind opciones)
        {
            // With AlwaysVisible false the panel stays hidden and nothing in this stub opens it,
            // unlike DevExpress, where Ctrl+F shows the find panel.
            PanelBusqueda.Visible = opciones.AlwaysVisible;
            BotonBuscar.Visible = opciones.ShowFindButton;
            BotonLimpiar.Visible = opciones.ShowClearButton;
            BotonBuscar.Text = Localizer.Active.GetLocalizedString(StringId.Find);
            BotonLimpiar.Text = Localizer.Active.GetLocalizedString(StringId.Clear);
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    internal class SuperficieGrid : Panel
    {
        private readonly GridControl _grid;

        public SuperficieGrid(GridControl grid)
        {
            _grid = grid;
            DoubleBuffered = true;
            AutoScroll = true;
            BackColor = SystemColors.Window;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            _grid.MainView?.Dibujar(e.Graphics);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            _grid.MainView?.AlPulsar(e);
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class GridColumnSummaryItemCollection : List<GridColumnSummaryItem>
    {
        public GridColumnSummaryItem Add(SummaryItemType summaryType, string fieldName, string displayFormat)
        {
            var item = new GridColumnSummaryItem { SummaryType = summaryType, FieldName = fieldName, DisplayFormat = displayFormat };
            Add(item);
            return item;
        }
    }

    public class GridColumn
    {
        private string _caption;
        private bool _visible;
        private ColumnSortOrder _sortOrder;
        private int _groupIndex = -1;
        internal double Orden = double.MaxValue;
        internal GridView View;

        public string FieldName { get; set; }
        public string Caption { get => _caption ?? FieldName; set => _caption = value; }
        public int Width { get; set; } = 75;
        public RepositoryItem ColumnEdit { get; set; }
        public GridColumnSummaryItemCollection Summary { get; } = new GridColumnSummaryItemCollection();

        public bool Visible
        {
            get => _visible;
            set { _visible = value; View?.Reordenar(); }
        }

        /// <summary>Posición entre las columnas visibles; asignarla coloca la columna en ese lugar.</summary>
        public int VisibleIndex
        {
            get => View?.ColumnasVisibles.IndexOf(this) ?? -1;
            set
            {
                _visible = value >= 0;
                Orden = value - 0.5;
                View?.Reordenar();
            }
        }

        public ColumnSortOrder SortOrder
        {
            get => _sortOrder;
            set { _sortOrder = value; View?.RefreshData(); }
        }

        public int GroupIndex
        {
            get => _groupIndex;
            set { _groupIndex = value; View?.RefreshData(); }
        }

        /// <summary>Texto del pie de la columna con sus resúmenes calculados.</summary>
        public string SummaryText => View?.TextoPie(this) ?? "";
    }

    public class GridColumnCollection : IEnumerable<GridColumn>
    {
        private readonly List<GridColumn> _columnas = new List<GridColumn>();
        private readonly GridView _view;

        internal GridColumnCollection(GridView view) { _view = view; }

        public int Count => _columnas.Count;
        public GridColumn this[int index] => _columnas[index];
        public GridColumn this[string fieldName] => _columnas.FirstOrDefault(c => c.FieldName == fieldName);

        public void Add(GridColumn column)
        {
            column.View = _view;
            _columnas.Add(column);
            _view.Reordenar();
        }

        public GridColumn AddVisible(string fieldName, string caption = null)
        {
            var column = new GridColumn { FieldName = fieldName, Caption = caption, Visible = true };
            Add(column);
            return column;
        }

        public void Remove(GridColumn column)
        {
            _columnas.Remove(column);
            _view.Reordenar();
        }

        public void Clear()
        {
            _columnas.Clear();
            _view.Reordenar();
        }

        public IEnumerator<GridColumn> GetEnumerator() => _columnas.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public class BaseView : Component
    {
        public GridControl GridControl { get; set; }
        public string Name { get; set; }
    }
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    public class GridHitInfo
    {
        public bool InColumn { get; internal set; }
        public bool InRow { get; internal set; }
        public GridColumn Column { get; internal set; }
        public int RowHandle { get; internal set; } = GridControl.InvalidRowHandle;
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public delegate void RowCellClickEventHandler(object sender, RowCellClickEventArgs e);

    public class RowCellClickEventArgs : EventArgs
    {
        public RowCellClickEventArgs(GridColumn column, int rowHandle) { Column = column; RowHandle = rowHandle; }
        public GridColumn Column { get; }
        public int RowHandle { get; }
    }

    public delegate void ColumnHeaderCustomDrawEventHandler(object sender, ColumnHeaderCustomDrawEventArgs e);

    public class ColumnHeaderCustomDrawEventArgs : EventArgs
    {
        public GridColumn Column { get; internal set; }
        public Rectangle Bounds { get; internal set; }
        public GraphicsCache Cache { get; internal set; }
        public ObjectPainter Painter { get; internal set; }
        public ObjectInfoArgs Info { get; internal set; }
        public bool Handled { get; set; }
    }

    /// <summary>
    /// Only AlwaysVisible, ShowFindButton and ShowClearButton are read by the stub. FindMode,
    /// FindNullPrompt and HighlightFindResults are stored without effect, unlike DevExpress, where
    /// they set when searching runs, show a prompt in the empty box and highlight matches.
    /// </summary>
    public class GridOptionsFind
    {
        public DefaultBoolean AllowFindInExpandedDetails { get; set; }
        public DevExpress.XtraEditors.FindMode FindMode { get; set; }
        public string FindNullPrompt { get; set; }
        public bool SearchInPreview { get; set; }
        public bool ShowFindButton { get; set; } = true;
        public bool AlwaysVisible { get; set; }
        public bool ShowClearButton { get; set; } = true;
        public bool HighlightFindResults { get; set; }
    }

    public class GridOptionsBehavior
    {
        private readonly GridView _view;
        private bool _autoExpand;
        internal GridOptionsBehavior(GridView view) { _view = view; }
        /// <summary>
        /// This is stored only: cells are never editable in this stub, unlike DevExpress, where
        /// true lets the user edit cells.
        /// </summary>
        public bool Editable { get; set; } = true;

        /// <summary>Con true los grupos se muestran expandidos al aplicarse.</summary>
        public bool AutoExpandAllGroups
        {
            get => _autoExpand;
            set { _autoExpand = value; _view.ReiniciarGrupos(); }
        }
    }

    public class GridOptionsSelection
    {
        public DefaultBoolean ShowCheckBoxSelectorInColumnHeader { get; set; }
    }

    public class GridOptionsView
    {
        public bool ShowFooter { get; set; }
        public bool ShowGroupPanel { get; set; } = true;
    }

    public class GridView : BaseView, ISupportInitialize
    {
        private const int AltoPanelGrupos = 26, AltoCabecera = 22, AltoFila = 20;

        private class Grupo
        {
            public object Valor;
            public int Inicio, Cantidad;
        }

        private List<DataRow> _filas = new List<DataRow>();
        private readonly List<Grupo> _grupos = new List<Grupo>();
        private readonly Dictionary<string, bool> _expandidos = new Dictionary<string, bool>();
        private string _busqueda = "";
        private bool _sucio = true;
        private int _focused = GridControl.InvalidRowHandle;
        private int _actualizando;

        public GridView()
        {
            Columns = new GridColumnCollection(this);
            OptionsBehavior = new GridOptionsBehavior(this);
        }

        public BorderStyles BorderStyle { get; set; }
        public string GroupPanelText { get; set; }
        public GridOptionsBehavior OptionsBehavior { get; }
        public GridOptionsFind OptionsFind { get; } = new GridOptionsFind();
        public GridOptionsSelection OptionsSelection { get; } = new GridOptionsSelection();
        public GridOptionsView OptionsView { get; } = new GridOptionsView();
        public GridColumnCollection Columns { get; }
        public List<GridGroupSummaryItem> GroupSummary { get; } = new List<GridGroupSummaryItem>();

        public event CustomSummaryEventHandler CustomSummaryCalculate;
        public event RowCellClickEventHandler RowCellClick;
        public event ColumnHeaderCustomDrawEventHandler CustomDrawColumnHeader;
        public event MouseEventHandler MouseDown;

        internal List<GridColumn> ColumnasVisibles => Columns.Where(c => c.Visible).OrderBy(c => c.Orden).ToList();

        /// <summary>
        /// Only the column with the lowest GroupIndex is used, so the stub shows one grouping
        /// level. DevExpress nests a level for each grouped column.
        /// </summary>
        private GridColumn ColumnaAgrupada =>
            Columns.Where(c => c.GroupIndex >= 0).OrderBy(c => c.GroupIndex).FirstOrDefault();

        /// <summary>Filas de datos visibles (tras búsqueda); sus handles son 0..RowCount-1.</summary>
        public int RowCount { get { Asegurar(); return _filas.Count; } }

        public int FocusedRowHandle
        {
            get { Asegurar(); return _focused; }
            set { _focused = value; Invalidar(); }
        }

        public DataRow GetDataRow(int rowHandle)
        {
            Asegurar();
            return rowHandle >= 0 && rowHandle < _filas.Count ? _filas[rowHandle] : null;
        }

        public object GetRowCellValue(int rowHandle, string fieldName)
        {
            var fila = GetDataRow(rowHandle);
            return fila != null && fila.Table.Columns.Contains(fieldName) ? fila[fieldName] : null;
        }

        public int GetChildRowCount(int rowHandle) => GrupoDe(rowHandle)?.Cantidad ?? 0;

        public int GetChildRowHandle(int rowHandle, int childIndex)
        {
            var grupo = GrupoDe(rowHandle);
            return grupo != null && childIndex < grupo.Cantidad ? grupo.Inicio + childIndex : GridControl.InvalidRowHandle;
        }

        /// <summary>Texto de una fila de grupo: columna, valor y resúmenes de grupo.</summary>
        public string GetGroupRowDisplayText(int rowHandle)
        {
            var grupo = GrupoDe(rowHandle);
            if (grupo == null) return "";
            var filas = Enumerable.Range(grupo.Inicio, grupo.Cantidad).ToList();
            var resumenes = GroupSummary.Select(s =>
                $"{Columns[s.FieldName]?.Caption ?? s.FieldName}: {s.Formatear(Calcular(s, filas, false, rowHandle))}");
            return $"{ColumnaAgrupada.Caption}: {grupo.Valor} ({string.Join(", ", resumenes)})";
        }

        public bool GetRowExpanded(int rowHandle) => GrupoDe(rowHandle) is Grupo g && Expandido(g);

        public void RefreshData() { _sucio = true; Invalidar(); }
        public void RefreshRow(int rowHandle) => Invalidar();

        public void ClearSorting()
        {
            foreach (var c in Columns) c.SortOrder = ColumnSortOrder.None;
        }

        public void ClearGrouping()
        {
            foreach (var c in Columns) c.GroupIndex = -1;
            ReiniciarGrupos();
        }

        public void CollapseAllGroups()
        {
            Asegurar();
            foreach (var g in _grupos) _expandidos[Clave(g)] = false;
            Invalidar();
        }

        public void BeginUpdate() => _actualizando++;
        public void EndUpdate() { _actualizando--; Invalidar(); }

        public void BestFitColumns()
        {
            Asegurar();
            foreach (var c in ColumnasVisibles)
                c.Width = 16 + _filas.Select(f => Texto(f, c)).Append(c.Caption).Append(TextoPie(c))
                    .Max(t => TextRenderer.MeasureText(t ?? "", SystemFonts.DefaultFont).Width);
            Invalidar();
        }

        public GridHitInfo CalcHitInfo(Point point)
        {
            var info = new GridHitInfo();
            var superficie = GridControl?.Superficie;
            if (superficie == null) return info;
            int x = point.X - superficie.AutoScrollPosition.X, y = point.Y - superficie.AutoScrollPosition.Y;
            int izquierda = 0;
            foreach (var c in ColumnasVisibles)
            {
                if (x >= izquierda && x < izquierda + c.Width) info.Column = c;
                izquierda += c.Width;
            }
            int arriba = OptionsView.ShowGroupPanel ? AltoPanelGrupos : 0;
            if (y >= arriba && y < arriba + AltoCabecera) info.InColumn = info.Column != null;
            int indice = (y - arriba - AltoCabecera) / AltoFila;
            var mostradas = FilasMostradas();
            if (y >= arriba + AltoCabecera && indice < mostradas.Count)
            {
                info.InRow = true;
                info.RowHandle = mostradas[indice];
            }
            return info;
        }

        /// <summary>Escribe la vista tal como se ve: columnas visibles con su título y filas en su orden.</summary>
        public void ExportToXlsx(string filePath)
        {
            Asegurar();
            var columnas = ColumnasVisibles;
            using (var libro = new XLWorkbook())
            {
                var hoja = libro.AddWorksheet(string.IsNullOrEmpty(Name) ? "Hoja1" : Name);
                for (int c = 0; c < columnas.Count; c++)
                    hoja.Cell(1, c + 1).Value = columnas[c].Caption;
                // Every data row left after search and sort is written, with no group rows, no
                // footer and no regard to collapsed groups. DevExpress export keeps grouping and
                // summaries.
                for (int f = 0; f < _filas.Count; f++)
                    for (int c = 0; c < columnas.Count; c++)
                    {
                        object valor = GetRowCellValue(f, columnas[c].FieldName);
                        hoja.Cell(f + 2, c + 1).Value = valor == null || valor is DBNull ? Blank.Value : XLCellValue.FromObject(valor);
                    }
                libro.SaveAs(filePath);
            }
        }

        public void BeginInit() { }
        public void EndInit() { }

        internal void AlCambiarOrigen()
        {
            // Sin columnas configuradas se generan las del DataTable.
            if (Columns.Count == 0 && GridControl.DataSource is DataTable tabla)
                foreach (DataColumn c in tabla.Columns) Columns.AddVisible(c.ColumnName);
            _focused = GridControl.InvalidRowHandle;
            ReiniciarGrupos();
        }

        internal void Buscar(string texto)
        {
            _busqueda = texto ?? "";
            RefreshData();
        }

        internal void Reordenar()
        {
            var visibles = ColumnasVisibles;
            for (int i = 0; i < visibles.Count; i++) visibles[i].Orden = i;
            RefreshData();
        }

        internal void ReiniciarGrupos()
        {
            _expandidos.Clear();
            RefreshData();
        }

        internal string TextoPie(GridColumn columna)
        {
            Asegurar();
            var filas = Enumerable.Range(0, _filas.Count).ToList();
            return string.Join("  ", columna.Summary.Select(s => s.Formatear(Calcular(s, filas, true, 0))));
        }

        private object Calcular(GridSummaryItem item, List<int> filas, bool total, int grupo)
        {
            var valores = filas.Select(h => GetRowCellValue(h, item.FieldName))
                .Where(v => v != null && !(v is DBNull)).Select(v => Convert.ToDecimal(v)).ToList();
            object resultado = null;
            // Only Sum, Average and Custom are computed here; any other type gives null.
            // DevExpress also computes Count, Min and Max.
            switch (item.SummaryType)
            {
                case SummaryItemType.Sum: resultado = valores.Sum(); break;
                case SummaryItemType.Average: resultado = valores.Count > 0 ? valores.Average() : 0m; break;
                // The event is raised once per summary, without DevExpress's Start, per-row
                // Calculate and Finalize passes. A handler must therefore set TotalValue in a
                // single call, working from the group handle or the total flag.
                case SummaryItemType.Custom:
                    var e = new CustomSummaryEventArgs { Item = item, IsTotalSummary = total, GroupRowHandle = grupo };
                    CustomSummaryCalculate?.Invoke(this, e);
                    resultado = e.TotalValue;
                    break;
            }
            return resultado;
        }

        private void Asegurar()
        {
            if (!_sucio) return;
            _sucio = false;
            // Only a DataTable source gives rows here. A DataView, list or other source shows an
            // empty grid, whereas DevExpress binds those too.
            var tabla = GridControl?.DataSource as DataTable;
            IEnumerable<DataRow> filas = tabla == null ? Enumerable.Empty<DataRow>()
                : tabla.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached);
            var visibles = ColumnasVisibles;
            string busqueda = _busqueda.Trim();
            if (busqueda.Length > 0)
                filas = filas.Where(r => visibles.Any(c => Texto(r, c).IndexOf(busqueda, StringComparison.CurrentCultureIgnoreCase) >= 0)).ToList();

            // El grupo ordena primero; después la columna ordenada.
            var agrupada = ColumnaAgrupada;
            // Sorted columns apply in their collection order, because this stub has no SortIndex.
            // In DevExpress, SortIndex sets which sorted column comes first.
            var orden = Columns.Where(c => c.SortOrder != ColumnSortOrder.None && c != agrupada).ToList();
            if (agrupada != null) orden.Insert(0, agrupada);
            IOrderedEnumerable<DataRow> ordenadas = null;
            foreach (var c in orden)
            {
                Func<DataRow, object> clave = r => r.Table.Columns.Contains(c.FieldName) ? r[c.FieldName] : null;
                bool desc = c.SortOrder == ColumnSortOrder.Descending;
                ordenadas = ordenadas == null
                    ? (desc ? filas.OrderByDescending(clave, Comparador) : filas.OrderBy(clave, Comparador))
                    : (desc ? ordenadas.ThenByDescending(clave, Comparador) : ordenadas.ThenBy(clave, Comparador));
            }
            _filas = (ordenadas ?? filas).ToList();

            _grupos.Clear();
            if (agrupada != null)
                for (int i = 0; i < _filas.Count; i++)
                {
                    object valor = GetRowCellValue(i, agrupada.FieldName);
                    if (_grupos.Count == 0 || !Equals(_grupos[_grupos.Count - 1].Valor, valor))
                        _grupos.Add(new Grupo { Valor = valor, Inicio = i });
                    _grupos[_grupos.Count - 1].Cantidad++;
                }

            if (_focused >= _filas.Count || _focused < -_grupos.Count || _focused == GridControl.InvalidRowHandle)
                _focused = _filas.Count > 0 ? 0 : GridControl.InvalidRowHandle;
        }

        private static readonly IComparer<object> Comparador = Comparer<object>.Create((a, b) =>
        {
            bool nulaA = a == null || a is DBNull, nulaB = b == null || b is DBNull;
            if (nulaA || nulaB) return nulaA.CompareTo(nulaB) * -1;
            return a.GetType() == b.GetType() && a is IComparable comparable
                ? comparable.CompareTo(b)
                : string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture);
        });

        private Grupo GrupoDe(int rowHandle)
        {
            Asegurar();
            int indice = -rowHandle - 1;
            return rowHandle < 0 && indice < _grupos.Count ? _grupos[indice] : null;
        }

        private static string Clave(Grupo g) => Convert.ToString(g.Valor);

        private bool Expandido(Grupo g) =>
            _expandidos.TryGetValue(Clave(g), out bool expandido) ? expandido : OptionsBehavior.AutoExpandAllGroups;

        /// <summary>Handles en el orden en que se muestran: cada grupo seguido de sus filas si está expandido.</summary>
        private List<int> FilasMostradas()
        {
            Asegurar();
            if (_grupos.Count == 0) return Enumerable.Range(0, _filas.Count).ToList();
            var mostradas = new List<int>();
            for (int g = 0; g < _grupos.Count; g++)
            {
                mostradas.Add(-g - 1);
                if (Expandido(_grupos[g])) mostradas.AddRange(Enumerable.Range(_grupos[g].Inicio, _grupos[g].Cantidad));
            }
            return mostradas;
        }

        private static string Texto(DataRow fila, GridColumn columna) =>
            fila.Table.Columns.Contains(columna.FieldName) ? Convert.ToString(fila[columna.FieldName]) : "";

        private void Invalidar()
        {
            if (_actualizando > 0 || GridControl == null) return;
            GridControl.ActualizarBusqueda(OptionsFind);
            var columnas = ColumnasVisibles;
            int alto = (OptionsView.ShowGroupPanel ? AltoPanelGrupos : 0) + AltoCabecera
                + AltoFila * (FilasMostradas().Count + (OptionsView.ShowFooter ? 1 : 0));
            GridControl.Superficie.AutoScrollMinSize = new Size(columnas.Sum(c => c.Width), alto);
            GridControl.Superficie.Invalidate();
        }

        internal void AlPulsar(MouseEventArgs e)
        {
            MouseDown?.Invoke(this, e);
            var hit = CalcHitInfo(e.Location);
            if (!hit.InRow) return;
            _focused = hit.RowHandle;
            if (GrupoDe(hit.RowHandle) is Grupo grupo) _expandidos[Clave(grupo)] = !Expandido(grupo);
            else if (hit.Column != null) RowCellClick?.Invoke(this, new RowCellClickEventArgs(hit.Column, hit.RowHandle));
            Invalidar();
        }

        internal void Dibujar(Graphics g)
        {
            Asegurar();
            var superficie = GridControl.Superficie;
            g.TranslateTransform(superficie.AutoScrollPosition.X, superficie.AutoScrollPosition.Y);
            var fuente = SystemFonts.DefaultFont;
            var columnas = ColumnasVisibles;
            int ancho = Math.Max(columnas.Sum(c => c.Width), superficie.ClientSize.Width);
            int y = 0;

            if (OptionsView.ShowGroupPanel)
            {
                var agrupada = ColumnaAgrupada;
                TextRenderer.DrawText(g, agrupada != null ? "[" + agrupada.Caption + "]" : GroupPanelText, fuente,
                    new Rectangle(4, 0, ancho, AltoPanelGrupos), SystemColors.GrayText, TextFormatFlags.VerticalCenter);
                y += AltoPanelGrupos;
            }

            int x = 0;
            foreach (var c in columnas)
            {
                var bounds = new Rectangle(x, y, c.Width, AltoCabecera);
                var args = new ColumnHeaderCustomDrawEventArgs
                {
                    Column = c, Bounds = bounds, Cache = new GraphicsCache(g), Painter = new ObjectPainter(g),
                    Info = new ObjectInfoArgs { Bounds = bounds, Caption = c.Caption },
                };
                CustomDrawColumnHeader?.Invoke(this, args);
                if (!args.Handled) args.Painter.DrawObject(args.Info);
                x += c.Width;
            }
            y += AltoCabecera;

            foreach (int handle in FilasMostradas())
            {
                var fila = new Rectangle(0, y, ancho, AltoFila);
                if (handle == _focused) g.FillRectangle(SystemBrushes.Highlight, fila);
                var color = handle == _focused ? SystemColors.HighlightText : SystemColors.WindowText;
                if (handle < 0)
                {
                    string signo = GetRowExpanded(handle) ? "[-] " : "[+] ";
                    TextRenderer.DrawText(g, signo + GetGroupRowDisplayText(handle), fuente, fila, color, TextFormatFlags.VerticalCenter);
                }
                else
                {
                    x = 0;
                    foreach (var c in columnas)
                    {
                        var celda = new Rectangle(x, y, c.Width, AltoFila);
                        object valor = GetRowCellValue(handle, c.FieldName);
                        if (c.ColumnEdit is RepositoryItemCheckEdit check)
                            ControlPaint.DrawCheckBox(g, new Rectangle(celda.X + (celda.Width - 13) / 2, celda.Y + 3, 13, 13),
                                Equals(valor, check.ValueChecked) ? ButtonState.Checked : ButtonState.Normal);
                        else
                            TextRenderer.DrawText(g, Convert.ToString(valor), fuente, celda, color,
                                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                        x += c.Width;
                    }
                }
                g.DrawLine(SystemPens.ControlLight, 0, y + AltoFila - 1, ancho, y + AltoFila - 1);
                y += AltoFila;
            }

            if (OptionsView.ShowFooter)
            {
                g.FillRectangle(SystemBrushes.Control, 0, y, ancho, AltoFila);
                x = 0;
                foreach (var c in columnas)
                {
                    TextRenderer.DrawText(g, TextoPie(c), fuente, new Rectangle(x, y, c.Width, AltoFila), SystemColors.ControlText,
                        TextFormatFlags.VerticalCenter | TextFormatFlags.Right);
                    x += c.Width;
                }
            }
        }
    }
}
