// Hace la parte del formulario FoxPro: aloja un SbGrid y un SbTreeList, los carga con los datos
// de ejemplo (rejilla.xml como cadena XML, arbol.xml como DataSet) y muestra los eventos del árbol.
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using DalmeNo;

namespace DalmeNoHost
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            string carpeta = AppDomain.CurrentDomain.BaseDirectory;
            var formulario = new Form { Text = "DalmeNo", Width = 1100, Height = 650 };
            var division = new SplitContainer { Dock = DockStyle.Fill };
            var eventos = new ListBox { Dock = DockStyle.Bottom, Height = 90 };
            var arbol = new SbTreeList { Dock = DockStyle.Fill };
            var rejilla = new SbGrid { Dock = DockStyle.Fill };
            division.Panel1.Controls.Add(arbol);
            division.Panel2.Controls.Add(rejilla);
            formulario.Controls.Add(division);
            formulario.Controls.Add(eventos);
            division.SplitterDistance = 260;

            arbol.NodeDoubleClicked += (id, nombre) => eventos.Items.Add($"NodeDoubleClicked id={id} nombre={nombre}");
            arbol.NodeKeyPressed += (id, nombre) => eventos.Items.Add($"NodeKeyPressed id={id} nombre={nombre}");

            rejilla.LoadData(File.ReadAllText(Path.Combine(carpeta, "rejilla.xml")));
            var nodos = new DataSet();
            nodos.ReadXml(Path.Combine(carpeta, "arbol.xml"));
            arbol.LoadData(nodos);

            Application.Run(formulario);
        }
    }
}
