// Stand-in (stubs/): sustituye al árbol de DevExpress WinForms (TreeList). Monta los nodos del
// DataTable enlazado por KeyFieldName / ParentFieldName (padre DBNull = raíz) sobre un TreeView de
// WinForms, muestra las columnas visibles, pide el icono de cada nodo con GetSelectImage y hace
// llegar DoubleClick y KeyDown a los eventos del propio TreeList.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList.Nodes
{
    public class TreeListNode
    {
        internal readonly TreeNode Vista;
        internal TreeListNode(DataRow fila, TreeNode vista) { Row = fila; Vista = vista; }

        internal DataRow Row { get; }
        internal string Clave { get; set; }
        public TreeListNodes Nodes { get; } = new TreeListNodes();
        public object this[string fieldName] => Row[fieldName];
        public bool HasChildren => Nodes.Count > 0;

        public bool Expanded
        {
            get => Vista.IsExpanded;
            set { if (value) Vista.Expand(); else Vista.Collapse(); }
        }
    }

    public class TreeListNodes : IEnumerable<TreeListNode>
    {
        internal readonly List<TreeListNode> Lista = new List<TreeListNode>();
        public int Count => Lista.Count;
        public TreeListNode this[int index] => Lista[index];
        public IEnumerator<TreeListNode> GetEnumerator() => Lista.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace DevExpress.XtraTreeList.Columns
{
    public class TreeListColumn
    {
        private readonly Action _alCambiar;
        private bool _visible = true;
        internal TreeListColumn(string fieldName, Action alCambiar) { FieldName = fieldName; _alCambiar = alCambiar; }
        public string FieldName { get; }
        public bool Visible { get => _visible; set { _visible = value; _alCambiar(); } }
    }

    public class TreeListColumnCollection : List<TreeListColumn>
    {
        private readonly Action _alCambiar;
        internal TreeListColumnCollection(Action alCambiar) { _alCambiar = alCambiar; }

        public TreeListColumn AddVisible(string fieldName)
        {
            var columna = new TreeListColumn(fieldName, _alCambiar);
            Add(columna);
            _alCambiar();
            return columna;
        }

        public new void Clear() { base.Clear(); _alCambiar(); }
    }
}

namespace DevExpress.XtraTreeList
{
    public delegate void NodeEventHandler(object sender, NodeEventArgs e);

    public class NodeEventArgs : EventArgs
    {
        public NodeEventArgs(TreeListNode node) { Node = node; }
        public TreeListNode Node { get; }
    }

    public delegate void GetSelectImageEventHandler(object sender, GetSelectImageEventArgs e);

    public class GetSelectImageEventArgs : NodeEventArgs
    {
        public GetSelectImageEventArgs(TreeListNode node) : base(node) { }
        public int NodeImageIndex { get; set; } = -1;
    }

    public class TreeListOptionsBehavior
    {
        public bool Editable { get; set; } = true;
    }

    public class TreeListOptionsView
    {
        public bool ShowColumns { get; set; } = true;
        public bool ShowIndicator { get; set; } = true;
    }

    /// <summary>
    /// Unlike the real TreeList, which draws a grid of columns, this stub shows a WinForms TreeView
    /// whose node text joins the visible column values with spaces.
    /// </summary>
    public class TreeList : Control, ISupportInitialize
    {
        private readonly TreeView _arbol = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        private readonly List<TreeListNode> _todos = new List<TreeListNode>();
        private object _dataSource;
        private string _keyFieldName = "", _parentFieldName = "";
        private ImageCollection _imagenes;

        public TreeList()
        {
            Controls.Add(_arbol);
            Columns = new TreeListColumnCollection(ActualizarNodos);
            _arbol.AfterSelect += (s, e) => FocusedNode = e.Node?.Tag as TreeListNode;
            _arbol.AfterExpand += (s, e) => AfterExpand?.Invoke(this, new NodeEventArgs((TreeListNode)e.Node.Tag));
            _arbol.AfterCollapse += (s, e) => AfterCollapse?.Invoke(this, new NodeEventArgs((TreeListNode)e.Node.Tag));
            _arbol.DoubleClick += (s, e) => OnDoubleClick(e);
            _arbol.KeyDown += (s, e) => OnKeyDown(e);
        }

        /// <summary>
        /// These options are stored, but nothing in this stub reads them, while the real control
        /// applies them to the view.
        /// </summary>
        public TreeListOptionsBehavior OptionsBehavior { get; } = new TreeListOptionsBehavior();
        public TreeListOptionsView OptionsView { get; } = new TreeListOptionsView();
        public TreeListColumnCollection Columns { get; }
        public TreeListNodes Nodes { get; } = new TreeListNodes();

        public event GetSelectImageEventHandler GetSelectImage;
        public event NodeEventHandler AfterExpand;
        public event NodeEventHandler AfterCollapse;

        /// <summary>
        /// Only a DataTable is read here, and any other data source leaves the tree empty, while
        /// the real control also binds lists.
        /// </summary>
        public object DataSource { get => _dataSource; set { _dataSource = value; RefreshDataSource(); } }
        public string KeyFieldName { get => _keyFieldName; set { _keyFieldName = value; RefreshDataSource(); } }
        public string ParentFieldName { get => _parentFieldName; set { _parentFieldName = value; RefreshDataSource(); } }

        public ImageCollection SelectImageList
        {
            get => _imagenes;
            set
            {
                _imagenes = value;
                _arbol.ImageList = new ImageList();
                if (value != null) _arbol.ImageList.Images.AddRange(value.Images.ToArray());
                ActualizarNodos();
            }
        }

        public TreeListNode FocusedNode
        {
            get => _arbol.SelectedNode?.Tag as TreeListNode;
            set { if (_arbol.SelectedNode != value?.Vista) _arbol.SelectedNode = value?.Vista; }
        }

        public TreeListNode FindNodeByKeyID(object keyID) =>
            _todos.FirstOrDefault(n => n.Clave == Convert.ToString(keyID));

        public void MakeNodeVisible(TreeListNode node) => node?.Vista.EnsureVisible();

        public void ExpandAll() => _arbol.ExpandAll();

        /// <summary>Vuelve a montar los nodos desde la tabla, conservando expansión y foco por clave.</summary>
        public void RefreshDataSource()
        {
            var tabla = _dataSource as DataTable;
            // Las claves se guardan al montar: la fila puede haberse borrado ya.
            var expandidos = new HashSet<string>(_todos.Where(n => n.Expanded).Select(n => n.Clave));
            string foco = FocusedNode?.Clave;
            IEnumerable<TreeListNode> EnOrden(TreeListNodes nodos) => nodos.SelectMany(n => new[] { n }.Concat(EnOrden(n.Nodes)));
            var orden = EnOrden(Nodes).Select(n => n.Clave).ToList();

            // La lista se vacía antes que la vista: al quitar el nodo seleccionado, el TreeView lo contrae y
            // AfterCollapse vuelve a leer los nodos, cuyas filas pueden estar ya borradas.
            _todos.Clear();
            _arbol.Nodes.Clear();
            Nodes.Lista.Clear();
            if (tabla == null || !tabla.Columns.Contains(KeyFieldName) || !tabla.Columns.Contains(ParentFieldName)) return;

            foreach (DataRow fila in tabla.Rows)
                if (fila.RowState != DataRowState.Deleted && fila.RowState != DataRowState.Detached)
                    _todos.Add(new TreeListNode(fila, new TreeNode()) { Clave = Convert.ToString(fila[KeyFieldName]) });
            foreach (var nodo in _todos)
            {
                nodo.Vista.Tag = nodo;
                object padre = nodo[ParentFieldName];
                var nodoPadre = padre is DBNull ? null : _todos.FirstOrDefault(n => Equals(n[KeyFieldName], padre));
                (nodoPadre?.Nodes ?? Nodes).Lista.Add(nodo);
                (nodoPadre?.Vista.Nodes ?? _arbol.Nodes).Add(nodo.Vista);
            }
            ActualizarNodos();
            foreach (var nodo in _todos.Where(n => expandidos.Contains(n.Clave))) nodo.Expanded = true;
            // Como el TreeList real: si el nodo enfocado ya no está, el foco pasa al siguiente en pantalla o, si no
            // lo hay, al anterior; sin foco previo, al primer nodo raíz. Solo un árbol vacío queda sin foco.
            int i = orden.IndexOf(foco);
            var cercanos = i < 0 ? new string[0] : orden.Skip(i).Concat(orden.Take(i).Reverse());
            FocusedNode = cercanos.Select(c => _todos.FirstOrDefault(n => n.Clave == c)).FirstOrDefault(n => n != null) ?? Nodes.FirstOrDefault();
        }

        /// <summary>Vuelve a pedir los iconos, que cambian al expandir o contraer.</summary>
        public override void Refresh()
        {
            ActualizarNodos();
            base.Refresh();
        }

        /// <summary>
        /// GetSelectImage is raised for every node on each rebuild and Refresh, rather than when
        /// the real control paints a node.
        /// </summary>
        private void ActualizarNodos()
        {
            var visibles = Columns.Where(c => c.Visible && _todos.FirstOrDefault()?.Row.Table.Columns.Contains(c.FieldName) == true).ToList();
            foreach (var nodo in _todos)
            {
                nodo.Vista.Text = string.Join(" ", visibles.Select(c => Convert.ToString(nodo[c.FieldName])));
                var args = new GetSelectImageEventArgs(nodo);
                GetSelectImage?.Invoke(this, args);
                nodo.Vista.ImageIndex = nodo.Vista.SelectedImageIndex = args.NodeImageIndex;
            }
        }

        /// <summary>
        /// Empty here, so every DataSource, KeyFieldName or ParentFieldName set rebuilds the tree
        /// at once, while the real control waits for EndInit.
        /// </summary>
        public void BeginInit() { }
        public void EndInit() { }
    }
}
