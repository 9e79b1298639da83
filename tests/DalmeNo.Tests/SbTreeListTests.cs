/*
 * These tests check SbTreeList, a tree control built from the rows of arbol.xml. Each row carries
 * an id, a parent id, an icon key and a display name. The constructor loads the same data before
 * every test, so each test starts from the same tree and focus state. Helpers flatten the TreeView
 * in pre-order to find nodes by their text, which must therefore be unique. The tests cover
 * loading and icons, selection, node creation, deletion and how focus moves, the events with their
 * COM source interface, and COM registration.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DalmeNo;
using Microsoft.Win32;
using Xunit;

public class SbTreeListTests : IDisposable
{
    private readonly SbTreeList _arbol = new SbTreeList();
    private readonly DataSet _nodos = new DataSet();

    public SbTreeListTests()
    {
        // ReadXml infers the table schema from the file itself.
        _nodos.ReadXml(Path.Combine(Ayuda.Carpeta, "arbol.xml"));
        _arbol.LoadData(_nodos);
    }

    public void Dispose() => _arbol.Dispose();

    private TreeView Vista => Ayuda.Todos(_arbol).OfType<TreeView>().Single();
    private TreeNode Nodo(string nombre) => Todos(Vista.Nodes).Single(n => n.Text == nombre);
    private static TreeNode[] Todos(TreeNodeCollection nodos) => nodos.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Todos(n.Nodes))).ToArray();

    [Fact]
    public void LoadData_MontaElArbolConSusIconos()
    {
        // Count counts root nodes only: adding one root and one child later raises it from 2 to 3.
        Assert.Equal(2, _arbol.Count);
        // Item arrays hold id, parent id (DBNull for a root), icon key and text.
        Assert.Equal(new object[] { 1, DBNull.Value, "folder_32", "Empresa" }, _arbol.GetFirst());
        Assert.Equal(new[] { "Empresa", "Ventas", "Facturas 2024", "Albaranes", "Compras", "Pedidos", "Configuración" },
            Todos(Vista.Nodes).Select(n => n.Text));
        // All nodes share one image list of 4 images.
        Assert.Equal(4, Vista.ImageList.Images.Count);

        // Padres con carpeta abierta o cerrada según su estado; hojas con su propia imagen.
        int abierta = Nodo("Ventas").ImageIndex;
        // Parents start out expanded and show the open folder. Collapsing Ventas switches it to
        // the closed image.
        _arbol.ExpandNode(2, false);
        int cerrada = Nodo("Ventas").ImageIndex;
        Assert.NotEqual(abierta, cerrada);
        Assert.Equal(abierta, Nodo("Empresa").ImageIndex);
        Assert.True(Nodo("Facturas 2024").ImageIndex >= 0);
        Assert.DoesNotContain(Nodo("Facturas 2024").ImageIndex, new[] { abierta, cerrada });
    }

    [Fact]
    public void Seleccion_Creacion_YBusqueda()
    {
        _arbol.SetSelectedItem(3);
        Assert.Equal(new object[] { 3, 2, "documento", "Facturas 2024" }, _arbol.GetSelectedItem());
        // An unknown id leaves the current selection as it was.
        _arbol.SetSelectedItem(99);
        Assert.Equal(3, _arbol.GetSelectedItem()[0]);

        _arbol.CrearNodo(8, 7, "documento", "Idioma");
        // A parent id of 0 makes the new node a root.
        _arbol.CrearNodo(9, 0, "folder_32", "Archivo");
        Assert.True(_arbol.ExisteNodo(8));
        Assert.False(_arbol.ExisteNodo(99));
        Assert.Equal("Configuración", Nodo("Idioma").Parent.Text);
        Assert.Equal(3, _arbol.Count);
    }

    [Fact]
    public void Borrado_MueveElFoco_YClearVaciaElArbol()
    {
        // Tras LoadData el foco está en el primer nodo raíz, así que BorrarNodo ya borra.
        Assert.Equal(1, _arbol.GetSelectedItem()[0]);
        _arbol.BorrarNodo(4);
        // Deleting an unknown id does nothing and throws nothing.
        _arbol.BorrarNodo(99);
        Assert.False(_arbol.ExisteNodo(4));

        // Al borrar el nodo enfocado el foco pasa al siguiente en pantalla, o al anterior si era el último.
        _arbol.SetSelectedItem(3);
        _arbol.BorrarNodoSeleccionado();
        // Node 4 is already gone, so Compras (5) is the next node on screen after 3.
        Assert.Equal(5, _arbol.GetSelectedItem()[0]);
        _arbol.SetSelectedItem(7);
        _arbol.BorrarNodoSeleccionado();
        // Node 7 is the last node shown, so focus falls back to Pedidos (6).
        Assert.Equal(6, _arbol.GetSelectedItem()[0]);
        _arbol.BorrarNodo(2);
        Assert.False(_arbol.ExisteNodo(2));

        _arbol.Clear();
        Assert.Equal(0, _arbol.Count);
        // On an empty tree, both getters return null.
        Assert.Null(_arbol.GetSelectedItem());
        Assert.Null(_arbol.GetFirst());
        // After Clear, the tree accepts new nodes, and earlier ids can be used again.
        _arbol.CrearNodo(1, 0, "ajustes", "Solo");
        Assert.Equal(1, _arbol.Count);
    }

    [Fact]
    public void Eventos_DobleClicYTeclasEnterF3()
    {
        string recibido = null;
        _arbol.NodeDoubleClicked += (id, nombre) => recibido = $"doble {id} {nombre}";
        _arbol.NodeKeyPressed += (id, nombre) => recibido = $"tecla {id} {nombre}";
        _arbol.SetSelectedItem(5);

        // Both events report the focused node's id and text.
        Ayuda.Invocar(Vista, "OnDoubleClick", EventArgs.Empty);
        Assert.Equal("doble 5 Compras", recibido);
        Ayuda.Invocar(Vista, "OnKeyDown", new KeyEventArgs(Keys.F3));
        Assert.Equal("tecla 5 Compras", recibido);
        recibido = null;
        Ayuda.Invocar(Vista, "OnKeyDown", new KeyEventArgs(Keys.A));
        Assert.Null(recibido);
        Ayuda.Invocar(Vista, "OnKeyDown", new KeyEventArgs(Keys.Enter));
        Assert.Equal("tecla 5 Compras", recibido);

        // La interfaz COM de eventos nombra los mismos eventos con la misma firma.
        var fuente = typeof(SbTreeList).GetCustomAttribute<ComSourceInterfacesAttribute>().Value;
        Assert.Equal(typeof(ITreeListEvents).FullName, fuente.Split('\0')[0]);
        // Every public event declared on SbTreeList needs a method in ITreeListEvents with the
        // same name and parameter types. A missing method makes GetMethod return null, which fails
        // the test.
        foreach (var evento in typeof(SbTreeList).GetEvents(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            Assert.Equal(evento.EventHandlerType.GetMethod("Invoke").GetParameters().Select(p => p.ParameterType),
                typeof(ITreeListEvents).GetMethod(evento.Name).GetParameters().Select(p => p.ParameterType));
    }

    [Theory]
    [InlineData(typeof(SbGrid))]
    [InlineData(typeof(SbTreeList))]
    public void RegistroCom_CreaYQuitaLaClaveControl(Type control)
    {
        // El registro de Mono guarda los nombres de subclave en minúsculas.
        // Como regasm: crea CLSID\{guid}\InprocServer32 y llama a la función de registro.
        string clave = @"CLSID\{" + Guid.NewGuid() + "}";
        // A random GUID means no real class key is touched. Close releases the handle that
        // CreateSubKey returns.
        Registry.ClassesRoot.CreateSubKey(clave + @"\InprocServer32").Close();
        try
        {
            // RegisterClass and UnregisterClass are static and take the full key path as a string.
            control.GetMethod("RegisterClass").Invoke(null, new object[] { @"HKEY_CLASSES_ROOT\" + clave });
            using (var k = Registry.ClassesRoot.OpenSubKey(clave))
            {
                Assert.Contains("control", k.GetSubKeyNames().Select(n => n.ToLowerInvariant()));
                Assert.Equal(control.Assembly.CodeBase, k.OpenSubKey("InprocServer32").GetValue("CodeBase"));
            }

            control.GetMethod("UnregisterClass").Invoke(null, new object[] { @"HKEY_CLASSES_ROOT\" + clave });
            using (var k = Registry.ClassesRoot.OpenSubKey(clave))
                Assert.DoesNotContain("control", k.GetSubKeyNames().Select(n => n.ToLowerInvariant()));
        }
        finally { Registry.ClassesRoot.DeleteSubKeyTree(clave, false); }
    }
}
