/*
 * These tests check the SbGrid control. Each test loads a shared XML dataset and then inspects the
 * DevExpress grid view that SbGrid builds: its visible columns, footer summaries, sorting,
 * grouping, subtotals, row marking, search panel, Excel export and print preview. Ayuda supplies
 * the helpers: it finds child controls by walking the whole control tree, raises protected input
 * handlers through reflection, and closes modal dialogs from a timer while a button click is
 * blocked inside them. xUnit builds a new class instance for each test, so every test gets its own
 * SbGrid, and Dispose releases it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ClosedXML.Excel;
using DalmeNo;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Xunit;

public static class Ayuda
{
    /// <summary>
    /// The fixture files rejilla.xml and arbol.xml are read from the test assembly's own directory,
    /// so they must be copied to the build output.
    /// </summary>
    public static string Carpeta => Path.GetDirectoryName(typeof(Ayuda).Assembly.Location);

    /// <summary>
    /// Walks the tree depth first and lists each child before its own descendants. The control
    /// passed in is not part of the result.
    /// </summary>
    public static IEnumerable<Control> Todos(Control c) => c.Controls.Cast<Control>().SelectMany(h => new[] { h }.Concat(Todos(h)));

    /// <summary>
    /// Calls a protected Control handler such as OnMouseDown directly, with no real input. If the
    /// name is wrong, GetMethod returns null and the Invoke call throws NullReferenceException.
    /// </summary>
    public static void Invocar(Control c, string metodo, EventArgs e) =>
        typeof(Control).GetMethod(metodo, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });

    /// <summary>Ejecuta la acción y, cuando se abre un diálogo modal, se lo pasa a cerrar.</summary>
    public static void ConDialogo(Action accion, Action<Form> cerrar)
    {
        // This is a Windows Forms timer, so it ticks on the UI thread. Ticks can run while the
        // action is blocked in ShowDialog because the modal loop keeps pumping messages; the timer
        // checks every 300 ms.
        var reloj = new Timer { Interval = 300 };
        reloj.Tick += (s, e) =>
        {
            // Picks the most recently opened modal form, which is the dialog the action just
            // showed.
            var dialogo = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
            if (dialogo == null) return;
            // Stopping the timer before calling cerrar keeps a later tick from handling the same
            // dialog a second time.
            reloj.Stop();
            cerrar(dialogo);
        };
        reloj.Start();
        // If the action never opens a dialog, cerrar never runs. The finally block disposes the
        // timer even when the action throws.
        try { accion(); } finally { reloj.Dispose(); }
    }
}

public class SbGridTests : IDisposable
{
    private readonly SbGrid _grid = new SbGrid();
    private readonly string _xml = File.ReadAllText(Path.Combine(Ayuda.Carpeta, "rejilla.xml"));

    /// <summary>
    /// Single throws unless the grid holds exactly one GridControl.
    /// </summary>
    private GridView Vista => Ayuda.Todos(_grid).OfType<GridControl>().Single().MainView;
    /// <summary>
    /// The drawing surface is found by its type name, and mouse clicks are sent to it.
    /// </summary>
    private Control Superficie => Ayuda.Todos(_grid).Single(c => c.GetType().Name == "SuperficieGrid");
    private string Pie(string campo) => Vista.Columns[campo].SummaryText;

    // Cabecera entre y=26 y y=48; la fila i empieza en y=48+20*i.
    private void Pulsar(int x, int y) => Ayuda.Invocar(Superficie, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));

    public void Dispose() => _grid.Dispose();

    [Fact]
    public void LoadData_ConTablaDeColumnas_MuestraLasConfiguradasConSusResumenes()
    {
        // A string overload is used here; the next test passes a DataSet instead.
        _grid.LoadData(_xml);

        Assert.Equal(new[] { "Región", "Producto", "Cantidad", "Precio medio ponderado", "Importe", "Descuento medio %" },
            Vista.Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).Select(c => c.Caption));
        Assert.Equal(6, Vista.RowCount);
        // Footer sums are formatted with two decimals.
        Assert.Equal("69.00", Pie("cantidad"));
        Assert.Equal("465.00", Pie("importe"));
        Assert.Equal("6.74", Pie("precio"));     // 465 / 69, ponderado por cantidad
        Assert.Equal("3.75", Pie("descuento"));  // media simple
    }

    [Fact]
    public void LoadData_PesosVaciosOACero_YSinTablaDeColumnasLasGenera()
    {
        // The test edits this DataSet in place and reloads it, so the later steps reuse these
        // changes.
        var ds = DataSetHelper.ToDataSet(_xml);
        // Una fila con el valor o el peso vacío no cuenta: (465 - 45 - 180) / (69 - 10 - 30).
        ds.Tables[0].Rows[0]["cantidad"] = DBNull.Value;
        ds.Tables[0].Rows[1]["precio"] = DBNull.Value;
        _grid.LoadData(ds);
        // 240 / 29 = 8.2758..., which is shown as 8.28.
        Assert.Equal("8.28", Pie("precio"));

        // With every weight at zero, the weighted average shows 0.00 and no division error is
        // raised.
        foreach (DataRow r in ds.Tables[0].Rows) r["cantidad"] = 0;
        _grid.LoadData(ds);
        Assert.Equal("0.00", Pie("precio"));

        var sinConfig = new SbGrid();
        // Table 1 holds the column configuration. Without it, columns come from the data fields,
        // and the raw field names become the captions.
        ds.Tables.RemoveAt(1);
        sinConfig.LoadData(ds);
        var vista = Ayuda.Todos(sinConfig).OfType<GridControl>().Single().MainView;
        Assert.Equal(new[] { "region", "producto", "cantidad", "precio", "importe", "descuento" }, vista.Columns.Select(c => c.Caption));
    }

    [Fact]
    public void DataSetHelper_EntradasInvalidas_LanzanSusExcepciones()
    {
        // Each kind of bad input throws its own exception type. Malformed XML keeps the parser
        // error as the inner exception.
        Assert.Throws<ArgumentNullException>(() => _grid.LoadData(null));
        Assert.Throws<InvalidOperationException>(() => DataSetHelper.ToDataSet("  "));
        var mal = Assert.Throws<InvalidOperationException>(() => DataSetHelper.ToDataSet("<a><b></a>"));
        Assert.NotNull(mal.InnerException);
        Assert.Throws<ArgumentException>(() => DataSetHelper.ToDataSet(42));

        // The Try form reports failure with false and a null result instead of throwing.
        Assert.False(DataSetHelper.TryToDataSet("<a><b></a>", out var nada));
        Assert.Null(nada);
        Assert.True(DataSetHelper.TryToDataSet(_xml, out var ds));
        Assert.Equal(2, ds.Tables.Count);
    }

    [Fact]
    public void OrdenarYAgrupar_ReordenanFilasYCreanGruposConResumenes()
    {
        // Una segunda carga no repite los resúmenes de grupo de la primera.
        _grid.LoadData(_xml);
        _grid.LoadData(_xml);
        // Sorts descending, so the row with quantity 30 comes first.
        _grid.OrdenarColumna("cantidad", false);
        Assert.Equal(30, Vista.GetRowCellValue(0, "cantidad"));
        // An unknown column name is ignored and the order stays the same.
        _grid.OrdenarColumna("noexiste", true);
        Assert.Equal(30, Vista.GetRowCellValue(0, "cantidad"));

        _grid.AgruparColumna("region");
        // Grupos en orden: Centro (-1), Norte (-2), Sur (-3); dentro, por cantidad descendente.
        Assert.Equal(2, Vista.GetChildRowCount(-3));
        Assert.Equal("Queso", Vista.GetRowCellValue(Vista.GetChildRowHandle(-3, 0), "producto"));
        // Each summed column appears in the group text. Here 122 / 13 = 9.3846 gives the weighted
        // price 9.38.
        Assert.Equal("Región: Sur (Cantidad: 13.00, Precio medio ponderado: 9.38, Importe: 122.00, Descuento medio %: 1.25)",
            Vista.GetGroupRowDisplayText(-3));

        _grid.Colapsar();
        Assert.False(Vista.GetRowExpanded(-1));
        _grid.Expandir();
        Assert.True(Vista.GetRowExpanded(-1));

        _grid.LimpiarAgrupaciones();
        // Once grouping is cleared, handle -1 no longer refers to a group row.
        Assert.Equal(0, Vista.GetChildRowCount(-1));
        Assert.Equal(6, Vista.RowCount);
    }

    [Fact]
    public void Subtotales_SeAgreganYSeEliminan()
    {
        _grid.LoadData(_xml);
        _grid.AgregarSubtotal("importe");
        _grid.AgregarSubtotal("noexiste");
        // An unknown field adds nothing. Adding a second sum to importe makes the footer show both
        // values, separated by two spaces.
        Assert.Equal("465.00  465.00", Pie("importe"));

        _grid.EliminarSubtotales();
        // This removes every footer summary, including the ones from the column configuration.
        Assert.All(Vista.Columns, c => Assert.Equal("", c.SummaryText));
    }

    [Fact]
    public void GetFilaActual_DevuelveLaFilaEnfocada_OVacioSinFilas()
    {
        _grid.LoadData(_xml);
        // y = 48 + 40 + 10 = 98 falls in the middle of row 2, the Sur row.
        Pulsar(5, 48 + 20 * 2 + 10);

        // The focused row comes back as DataSet XML named Datos, holding that one row.
        var fila = DataSetHelper.ToDataSet(_grid.GetFilaActual());
        Assert.Equal("Datos", fila.DataSetName);
        Assert.Equal("Sur", fila.Tables[0].Rows.Cast<DataRow>().Single()["region"]);

        var vacio = DataSetHelper.ToDataSet(_xml);
        vacio.Tables[0].Rows.Clear();
        _grid.LoadData(vacio);
        // With no rows to focus, the result is an empty string.
        Assert.Equal("", _grid.GetFilaActual());
    }

    [Fact]
    public void ColumnaSeleccion_MarcaPorCeldaYCabecera_YDevuelveLasMarcadas()
    {
        _grid.LoadData(_xml);
        // Before the selection column exists, the result is null.
        Assert.Null(_grid.GetFilasMarcadas());
        _grid.AgregarColumnaSeleccion();

        // x = 20 falls inside the check column; y = 78 is the middle of row 1.
        Pulsar(20, 48 + 20 * 1 + 10);   // marca la fila 1
        var marcadas = DataSetHelper.ToDataSet(_grid.GetFilasMarcadas()).Tables[0];
        Assert.Equal("Vino", marcadas.Rows.Cast<DataRow>().Single()["producto"]);
        // The helper check column is left out of both the marked rows and the focused row.
        Assert.False(marcadas.Columns.Contains("Seleccionado"));
        Assert.DoesNotContain("Seleccionado", _grid.GetFilaActual());

        Pulsar(20, 30);                  // mixto -> todas
        Assert.Equal(6, DataSetHelper.ToDataSet(_grid.GetFilasMarcadas()).Tables[0].Rows.Count);
        Pulsar(20, 30);                  // todas -> ninguna
        // With nothing marked, the XML holds no data rows.
        Assert.DoesNotContain("<producto>", _grid.GetFilasMarcadas());
        Pulsar(20, 30);                  // ninguna -> todas
        Assert.Equal(6, DataSetHelper.ToDataSet(_grid.GetFilasMarcadas()).Tables[0].Rows.Count);

        // The control handle must exist before DrawToBitmap can paint. This step only checks that
        // painting the check header and cells throws nothing.
        _grid.CreateControl();
        using (var bmp = new System.Drawing.Bitmap(800, 300))
            Superficie.DrawToBitmap(bmp, new System.Drawing.Rectangle(0, 0, 800, 300));
    }

    [Fact]
    public void PanelDeBusqueda_FiltraYUsaLosTextosDelLocalizador()
    {
        _grid.LoadData(_xml);
        // The button list is taken once here and reused later to click Limpiar.
        var botones = Ayuda.Todos(_grid).OfType<Button>().ToList();
        Assert.Contains(botones, b => b.Text == "Limpiar" && b.Visible);
        Assert.True(Ayuda.Todos(_grid).OfType<TextBox>().Single().Parent.Visible);

        // Setting the text filters the grid straight away; "vino" leaves 2 rows.
        Ayuda.Todos(_grid).OfType<TextBox>().Single().Text = "vino";
        Assert.Equal(2, Vista.RowCount);
        botones.Single(b => b.Text == "Limpiar").PerformClick();
        Assert.Equal(6, Vista.RowCount);

        // The active localizer translates Close into Spanish but leaves Preview in English.
        Assert.Equal("Cerrar", Localizer.Active.GetLocalizedString(StringId.Close));
        Assert.Equal("Preview", Localizer.Active.GetLocalizedString(StringId.Preview));
    }

    [Fact]
    public void ExportarAExcel_GuardaLaVistaYLaAbreConExplorer()
    {
        _grid.LoadData(_xml);
        _grid.OrdenarColumna("importe", false);
        string ruta = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");

        // The timer finds the save dialog, types the path into its first empty combo box and
        // presses Save, which lets the click return.
        Ayuda.ConDialogo(() => Ayuda.Todos(_grid).OfType<Button>().Single(b => b.Text == "Exportar a Excel").PerformClick(), dialogo =>
        {
            Ayuda.Todos(dialogo).OfType<ComboBox>().First(c => c.Text == "").Text = ruta;
            Ayuda.Todos(dialogo).OfType<Button>().Single(b => b.Text == "Save").PerformClick();
        });

        using (var libro = new XLWorkbook(ruta))
        {
            var hoja = libro.Worksheets.First();
            // Row 1 holds the column captions, so the data starts on row 2.
            Assert.Equal("Precio medio ponderado", hoja.Cell(1, 4).GetString());
            // Because of the descending sort by importe, Vino, with 180, is the first data row.
            Assert.Equal("Vino", hoja.Cell(2, 2).GetString());
            Assert.Equal(180m, hoja.Cell(2, 5).GetValue<decimal>());
            // 7 = 1 header row + 6 data rows; no footer row is written.
            Assert.Equal(7, hoja.LastRowUsed().RowNumber());
        }
    }

    [Fact]
    public void ExportarExcelEstatico_NoEscribeNada()
    {
        string ruta = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
        // Any exception type passes, as long as no file is left behind.
        Assert.ThrowsAny<Exception>(() => SbGrid.ExportarExcel(DataSetHelper.ToDataSet(_xml), ruta));
        Assert.False(File.Exists(ruta));
    }

    [Fact]
    public void VistaPrevia_MuestraLasFilasDeLaRejilla()
    {
        _grid.LoadData(_xml);
        string texto = null;

        Ayuda.ConDialogo(() => Ayuda.Todos(_grid).OfType<Button>().Single(b => b.Text == "Vista Previa").PerformClick(), dialogo =>
        {
            // The preview dialog has one TextBox. The dialog must be closed here so the button
            // click can return.
            texto = Ayuda.Todos(dialogo).OfType<TextBox>().Single().Text;
            dialogo.Close();
        });

        Assert.Contains("Región\tProducto", texto);
        // Columns are separated by tabs. Quantity is written as-is, while price and amount get two
        // decimals.
        Assert.Contains("Centro\tQueso\t4\t13.00\t52.00\t5", texto);
        Assert.Contains("69.00", texto);
    }
}
