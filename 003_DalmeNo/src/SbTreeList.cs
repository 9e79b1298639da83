/*
 * A COM-visible WinForms control that shows the first table of a DataSet as a DevExpress tree.
 * Rows are linked into a hierarchy through their id and idpadre columns. LoadData must run first:
 * it loads PNG icons from a Resources folder beside the assembly, binds the table and builds the
 * columns. The other public methods then edit that same bound DataTable and refresh the tree. The
 * GetSelectImage handler picks each node's icon from the shared key-to-index map. Double-click and
 * Enter/F3 raise events carrying the focused node's id and name as strings. The static register
 * functions add extra registry entries for the COM class.
 */
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace DalmeNo
{
    [ComVisible(true)]
    [Guid("698cf990-7a62-485a-bfaa-4e143e46b146")]
    [ProgId("DalmeNo.SbTreeList")]
    [ComSourceInterfaces(typeof(ITreeListEvents))]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public partial class SbTreeList : XtraUserControl
    {
        /// <summary>
        /// Maps a PNG file name, without its extension, to that image's index in imageCollection1.
        /// LoadData fills it and treeList1_GetSelectImage reads it. It is never cleared, so it
        /// lasts across repeated LoadData calls.
        /// </summary>
        private Dictionary<string, int> imageKeyToIndex = new Dictionary<string, int>();
        public delegate void NodeDoubleClickedEventHandler(string nodeId, string nodeNombre);
        /// <summary>
        /// Raised from treeList1_DoubleClick with the focused node's cell values turned into
        /// strings; either argument is null when its cell holds null.
        /// </summary>
        public event NodeDoubleClickedEventHandler NodeDoubleClicked;
        public delegate void NodeKeyPressedEventHandler(string nodeId, string nodeNombre);
        public event NodeKeyPressedEventHandler NodeKeyPressed;


        public SbTreeList()
        {
            InitializeComponent();
            // UserLookAndFeel.Default is process-wide, so this skin applies to every DevExpress
            // control that uses the default look and feel.
            DevExpress.LookAndFeel.UserLookAndFeel.Default.SetSkinStyle("Office 2019 White");
            treeList1.OptionsView.ShowColumns = false;
            treeList1.OptionsView.ShowIndicator = false;


        }

        /// <summary>
        /// Requires a non-null dataSet whose first table has id and idpadre columns. Any other
        /// tables are ignored. With no Resources folder the tree still binds, but its nodes get no
        /// icons.
        /// </summary>
        [ComVisible(true)]
        public void LoadData(DataSet dataSet) // usa dataset
        {
            // Cargar imágenes desde carpeta Recursos PNG
            string resourcesPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources");

            if (Directory.Exists(resourcesPath))
            {
                foreach (var file in Directory.GetFiles(resourcesPath, "*.png"))
                {
                    string key = Path.GetFileNameWithoutExtension(file);

                    // A key already in the map keeps its image; the file is only read for a new key.
                    if (!imageKeyToIndex.ContainsKey(key))
                    {
                        // Image.FromFile keeps the file open for as long as the image exists.
                        Image img = Image.FromFile(file);
                        // The index is read before Add, so it is the slot the new image lands in;
                        // with 3 images already loaded, the new one gets index 3.
                        int index = imageCollection1.Images.Count;
                        imageCollection1.Images.Add(img);
                        imageKeyToIndex[key] = index;
                    }
                }
            }

            // Asignar imágenes al TreeList
            treeList1.SelectImageList = imageCollection1;
            treeList1.DataSource = dataSet.Tables[0];
            treeList1.KeyFieldName = "id";
            // A row becomes the child of the row whose id equals its idpadre value.
            treeList1.ParentFieldName = "idpadre";

            //esto es para mostrar los datos respetando de los DATASET columnas
            treeList1.Columns.Clear();

            // Every column is added as visible, and then id, idpadre and imagen are hidden, so
            // only the remaining columns (such as nombre) show text.
            foreach (DataColumn col in dataSet.Tables[0].Columns)
            {
                var treeCol = treeList1.Columns.AddVisible(col.ColumnName);
                if (col.ColumnName == "id" || col.ColumnName == "idpadre" || col.ColumnName == "imagen")
                {
                    treeCol.Visible = false;
                }
            }

            //esto es para mostrar solamente la columna nombre
            treeList1.OptionsView.ShowColumns = false; //esto es como no tener la columna
            treeList1.ExpandAll(); // para expandir todos los nodos sino aparece cerrado
        }



        /// <summary>
        /// Returns id, idpadre, imagen, nombre in that fixed order, marshalled as a SAFEARRAY of
        /// VARIANT. It returns null when no node has focus.
        /// </summary>
        [ComVisible(true)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)]
        public object[] GetSelectedItem()
        {
            var node = treeList1.FocusedNode;
            if (node == null) return null;

            return new object[]
            {
        node["id"],
        node["idpadre"],
        node["imagen"],
        node["nombre"]
            };
        }

        [ComVisible(true)]
        public void SetSelectedItem(int id) // como foco
        {
            // FindNodeByKeyID matches against the KeyFieldName column (id). An unknown id changes
            // nothing.
            var nodo = treeList1.FindNodeByKeyID(id);
            if (nodo != null)
            {
                treeList1.FocusedNode = nodo;
                treeList1.MakeNodeVisible(nodo);
            }
        }

        [ComVisible(true)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)]
        public object[] GetFirst()
        {
            // Nodes[0] is the first top-level node, not the focused one. The array uses the same
            // order as GetSelectedItem.
            if (treeList1.Nodes.Count == 0) return null;
            var node = treeList1.Nodes[0];
            return new object[]
            {
                node["id"],
                node["idpadre"],
                node["imagen"],
                node["nombre"]
            };
        }

        [ComVisible(true)]
        public void ExpandNode(int id, bool expanded)
        {
            var nodo = treeList1.FindNodeByKeyID(id);
            if (nodo != null)
            {
                nodo.Expanded = expanded;
            }
        }

        [ComVisible(true)]
        public void Clear()
        {
            // Only the rows are removed; the table, its columns and the binding stay, so CrearNodo
            // works after a Clear. Before LoadData this does nothing.
            var dataTable = treeList1.DataSource as DataTable;
            if (dataTable != null)
            {
                dataTable.Rows.Clear();
                treeList1.RefreshDataSource();
            }
        }

        [ComVisible(true)]
        public int Count
        {
            // Nodes holds only top-level nodes, so one root with five children counts as 1.
            get { return treeList1.Nodes.Count; }
        }

        /// <summary>
        /// Values are added by position, so the bound table's columns must be in the order id,
        /// idpadre, imagen, nombre. An idpadre of 0 is stored as DBNull. For example, CrearNodo(7,
        /// 0, "doc", "A") adds a row with a null parent, and CrearNodo(8, 7, "doc", "B") adds a
        /// child of it.
        /// </summary>
        [ComVisible(true)]
        public void CrearNodo(int id, int idpadre, string imagen, string nombre)
        {
            // Acceder al DataTable origen del TreeList
            var dataTable = treeList1.DataSource as System.Data.DataTable;
            if (dataTable == null) return;

            // Añadir nueva fila
            object padre = idpadre == 0 ? DBNull.Value : (object)idpadre;
            dataTable.Rows.Add(new object[] { id, padre, imagen, nombre });
            // Refrescar TreeList
            treeList1.RefreshDataSource();
            // Re-expands every node, so nodes the user had collapsed open again after each insert.
            treeList1.ExpandAll(); // expandir nodos

        }

        [ComVisible(true)]
        public void BorrarNodoSeleccionado()
        {
            var dataTable = treeList1.DataSource as System.Data.DataTable;
            if (dataTable == null || treeList1.FocusedNode == null) return;

            var id = treeList1.FocusedNode["id"];
            // DataRowCollection.Find searches by primary key and throws if the table has none.
            // BorrarNodo and ExisteNodo depend on the same key.
            var row = dataTable.Rows.Find(id);

            if (row != null)
            {
                dataTable.Rows.Remove(row);
                treeList1.RefreshDataSource();
            }
        }

        [ComVisible(true)]
        public void BorrarNodo(int id)
        {
            var dataTable = treeList1.DataSource as System.Data.DataTable;
            // The id is given, so the row is deleted whether or not a node has focus.
            if (dataTable == null) return;

            var row = dataTable.Rows.Find(id);

            if (row != null)
            {
                dataTable.Rows.Remove(row);
                treeList1.RefreshDataSource();
            }
        }

        [ComVisible(true)]
        public bool ExisteNodo(int id) // si el nombre trae mas datos entonces usar variant en vez de int
        {
            var dataTable = treeList1.DataSource as System.Data.DataTable;
            if (dataTable == null) return false;

            // Returns true only when a row with this primary-key value is present in the bound
            // table; before LoadData the answer is false.
            var row = dataTable.Rows.Find(id);
            if (row != null) { return true; }
            else
            {
                return false;
            }
        }

        // Método registro/anulación de registro COM
        [ComRegisterFunction]
        public static void RegisterClass(string key)
        {
            StringBuilder sb = new StringBuilder(key);
            // The key arrives as a full path beginning with HKEY_CLASSES_ROOT\. The prefix is
            // removed so the path can be opened relative to Registry.ClassesRoot.
            sb.Replace(@"HKEY_CLASSES_ROOT\", "");
            RegistryKey k = Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);
            k.CreateSubKey("Control").Close();
            RegistryKey inprocServer = k.OpenSubKey("InprocServer32", true);
            // CodeBase records the assembly's file location in InprocServer32.
            inprocServer.SetValue("CodeBase", Assembly.GetExecutingAssembly().CodeBase);
            inprocServer.Close();
            k.Close();
        }

        [ComUnregisterFunction]
        public static void UnregisterClass(string key)
        {
            StringBuilder sb = new StringBuilder(key);
            sb.Replace(@"HKEY_CLASSES_ROOT\", "");
            RegistryKey k = Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);
            // The false arguments make a missing Control subkey or CodeBase value a no-op rather
            // than an error.
            k.DeleteSubKey("Control", false);
            RegistryKey inprocServer = k.OpenSubKey("InprocServer32", true);
            inprocServer.DeleteValue("CodeBase", false);
            inprocServer.Close();
            k.Close();
        }

        /// <summary>
        /// Leaves use their imagen key. A node with children ignores imagen and shows
        /// folder_open_32 when expanded or folder_32 when collapsed. A null imagen, or a key
        /// missing from the map, sets no index. For example, an expanded parent gets the index
        /// stored for folder_open_32.
        /// </summary>
        private void treeList1_GetSelectImage(object sender, DevExpress.XtraTreeList.GetSelectImageEventArgs e)
        {
            if (e.Node["imagen"] != DBNull.Value)
            {
                string imagenKey = e.Node["imagen"].ToString();

                if (!e.Node.HasChildren)
                {
                    if (imageKeyToIndex.ContainsKey(imagenKey))
                    {
                        e.NodeImageIndex = imageKeyToIndex[imagenKey];
                    }
                    return;
                }
                else
                {
                    string key = e.Node.Expanded ? "folder_open_32" : "folder_32";
                    if (imageKeyToIndex.ContainsKey(key))
                    {
                        e.NodeImageIndex = imageKeyToIndex[key];
                    }
                }
            }
        }

        private void treeList1_AfterExpand(object sender, NodeEventArgs e)
        {
            // Repainting makes GetSelectImage run again, so the folder icon follows the new
            // expanded state; AfterCollapse does the same.
            treeList1.Refresh();
        }

        private void treeList1_AfterCollapse(object sender, NodeEventArgs e)
        {
            treeList1.Refresh();
        }

        private void treeList1_DoubleClick(object sender, EventArgs e)
        {
            if (treeList1.FocusedNode != null)
            {
                string id = treeList1.FocusedNode["id"]?.ToString();
                string nombre = treeList1.FocusedNode["nombre"]?.ToString();

                NodeDoubleClicked?.Invoke(id, nombre);
            }
        }

        private void treeList1_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter and F3 raise NodeKeyPressed, and only when a node has focus; other keys
            // do nothing here.
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.F3)
            {
                if (treeList1.FocusedNode != null)
                {
                    string id = treeList1.FocusedNode["ID"]?.ToString();
                    string nombre = treeList1.FocusedNode["Nombre"]?.ToString();

                    NodeKeyPressed?.Invoke(id, nombre);
                }
            }
        }
    }
}
