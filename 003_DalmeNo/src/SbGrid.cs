/*
 * Hosts a DevExpress grid and ribbon inside a user control registered for COM, so a COM client can
 * load data, reshape the view and read rows back. The client calls LoadData first: it binds the
 * first table of the converted DataSet and, when a second table is present, rebuilds the visible
 * columns and their sum, average or weighted-average footers from it. Later calls such as
 * OrdenarColumna, AgruparColumna or AgregarSubtotal find a column by field name and do nothing
 * when the name is not one of the grid's columns. AgregarColumnaSeleccion adds a boolean
 * Seleccionado column to the bound DataTable and wires click and paint handlers kept in fields.
 * GetFilasMarcadas and GetFilaActual then return rows as DataSet XML without that column, while
 * the static ExportarExcel writes any DataSet to a workbook through GemBox.
 */
using DevExpress.XtraGrid.Views.Grid;
using Microsoft.Win32;
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using GemBox.Spreadsheet;
using System.Threading;
using System.Diagnostics;
using System.Security.Policy;
using System.Reflection;
using System.Security;
using System.Globalization;
using System.Runtime.InteropServices;
using System.IO.IsolatedStorage;
using System.Linq;
using DevExpress.XtraEditors.Repository;

namespace DalmeNo
{
    [ComVisible(true)]// Hace visible las clases al usarse desde COM
    [Guid("698cf990-7a62-485a-bfaa-4e143e46b147")]
    [ProgId("DalmeNo.SbGrid")]
    [ClassInterface(ClassInterfaceType.AutoDual)]//Expone metodos y propiedades
    public partial class SbGrid : DevExpress.XtraEditors.XtraUserControl
    {
        /// <summary>
        /// Shown as a small grey italic caption at the right of the export group; the public
        /// Version field below is a separate number that COM clients can read.
        /// </summary>
        private const string VersionUtil = "v4";
        [ComVisible(true)]
        public int Version = 4;
        bool bColumnaSeleccion = false;
        /// <summary>
        /// The three selection handlers are kept in fields so AgregarColumnaSeleccion can detach
        /// the previous set before attaching new ones; calling it twice then leaves one handler per
        /// event, not two.
        /// </summary>
        private DevExpress.XtraGrid.Views.Grid.RowCellClickEventHandler _rowCellClickHandler;
        private DevExpress.XtraGrid.Views.Grid.ColumnHeaderCustomDrawEventHandler _drawHeaderHandler;
        private MouseEventHandler _mouseDownHandler;
        /// <summary>
        /// Holds every weighted-average handler attached by the last column configuration, combined
        /// into one delegate, so the next configuration can detach them with a single -= before
        /// adding its own.
        /// </summary>
        private DevExpress.Data.CustomSummaryEventHandler _promedioPonderadoHandler;

        public SbGrid()
        {
            // Designer controls must exist before the version label can be added to the ribbon's
            // items and linked into the export group.
            InitializeComponent();
            var versionBarItem = new DevExpress.XtraBars.BarStaticItem
            {
                Caption = VersionUtil,
                Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Right,
                Appearance =
                {
                    ForeColor = System.Drawing.Color.Gray,
                    Font = new System.Drawing.Font("Segoe UI", 7f, System.Drawing.FontStyle.Italic)
                }
            };
            ribbonControl.Items.Add(versionBarItem);
            ribbonPageGroup2.ItemLinks.Add(versionBarItem);
            // Sets the UI culture of the calling thread, not just of this control, so any other UI
            // code on the same thread also runs under es-ES.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-ES");
            DevExpress.XtraEditors.Controls.Localizer.Active = new SpanishLocalizer();
            // Changes the process-wide default skin, so other DevExpress controls that follow the
            // default look and feel change with it.
            DevExpress.LookAndFeel.UserLookAndFeel.Default.SetSkinStyle("Office 2019 White");

            // Activar búsqueda de forma nativa
            gridView.OptionsFind.AlwaysVisible = true;
            // Keeps the find panel permanently open with a clear button, no find button and
            // highlighted matches; FindMode.Always starts the search automatically as the user
            // types.
            gridView.OptionsFind.ShowClearButton = true;
            gridView.OptionsFind.ShowFindButton = false;
            gridView.OptionsFind.HighlightFindResults = true;
            gridView.OptionsFind.FindMode = DevExpress.XtraEditors.FindMode.Always;

        }

        /// <summary>
        /// Refreshes the view, then builds a printable document from the whole grid control and
        /// opens the preview dialog. Any failure is reported in a message box instead of
        /// propagating to the COM host.
        /// </summary>
        private void bbiPrintPreview_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            try
            {
                gridView.RefreshData();
                var printLink = new DevExpress.XtraPrinting.PrintableComponentLink(new DevExpress.XtraPrinting.PrintingSystem())
                {
                    Component = gridControl
                };
                printLink.CreateDocument();
                printLink.ShowPreviewDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al mostrar la vista previa: " + ex.Message);
            }
        }

        /// <summary>
        /// Ribbon version of ExportToExcel: it refreshes the view first, saves the grid as .xlsx to
        /// the chosen path, then passes the path to explorer.exe so the file opens in the program
        /// associated with it. A cancelled dialog only writes a console line.
        /// </summary>
        private void bbiExportToExcel_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {

            gridView.RefreshData();
            SaveFileDialog saveDialog = new SaveFileDialog
            {
                Title = "Guardar archivo",
                Filter = "Excel (*.xlsx)|*.xlsx|Todos los archivos (*.*)|*.*",
                DefaultExt = "xlsx",
                AddExtension = true
            };

            if (saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string rutaArchivo = saveDialog.FileName;
                gridView.ExportToXlsx(rutaArchivo);
                Process.Start("explorer.exe", rutaArchivo);
            }
            else
            {
                Console.WriteLine("El usuario canceló la acción.");
            }

        }


        /// <summary>
        /// Entry point for the COM client. The converted DataSet must hold at least one table,
        /// since Tables[0] is read without a check. Without a second table the existing column
        /// setup is left as is; either way the columns are best-fitted to their contents at the
        /// end.
        /// </summary>
        [ComVisible(true)]
        public void LoadData(object datos)
        {
            // Table 0 carries the data and the optional table 1 the column configuration read by
            // ConfigurarColumnasConDataTable.
            var seleccion =  DataSetHelper.ToDataSet(datos);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-ES");
            // Repeats the constructor's culture and localizer settings on the thread that runs
            // LoadData, which matters when that thread differs from the one that built the
            // control.
            DevExpress.XtraEditors.Controls.Localizer.Active = new SpanishLocalizer();
            // Asignar el DataTable principal al GridControl
            gridControl.DataSource = seleccion.Tables[0];

            // Verificar si se recibió el segundo DataTable con informacion de las columnas
            if (seleccion.Tables.Count > 1)
            {
                // Configuración dinámica de columnas y agregados en DevExpress XtraGrid
                ConfigurarColumnasConDataTable(gridView, seleccion.Tables[1]);
            }


            // Ajustar las columnas automáticamente al tamaño
            gridView.BestFitColumns();
        }

        /// <summary>
        /// Reads the configuration table by position: column 0 is the data field, 1 the caption, 2
        /// the subtotal kind (SUM or AVG, trimmed and case-insensitive), and an optional column 3
        /// the weight field for AVG. Columns appear in row order, and any other subtotal text,
        /// including an empty cell, adds the column with no summary. For example a row (Importe,
        /// Importe total, sum) gives a visible column with a footer sum and per-group sums, both
        /// with two decimals.
        /// </summary>
        private void ConfigurarColumnasConDataTable(DevExpress.XtraGrid.Views.Grid.GridView gridView, DataTable configuracionColumnas)
        {

            // Columns are cleared first, so only fields listed in the config table are shown. Any
            // other data columns stay bound but are hidden. Group summaries and weighted-average
            // handlers from an earlier load go too.
            gridView.Columns.Clear();
            gridView.GroupSummary.Clear();
            // Detaching the stored handlers keeps those of an earlier load, which capture old
            // summary items and field names, from running again; removing a null delegate does
            // nothing, so the first load is unaffected.
            gridView.CustomSummaryCalculate -= _promedioPonderadoHandler;
            _promedioPonderadoHandler = null;

            foreach (DataRow row in configuracionColumnas.Rows)
            {
                string columnName = row[0].ToString();
                string caption = row[1].ToString();
                string tipoSubtotal = row[2].ToString().Trim();

                // AddVisible appends, so the order of the configuration rows sets the
                // left-to-right column order.
                var column = gridView.Columns.AddVisible(columnName, caption);

                if (tipoSubtotal.ToUpper() == "SUM")
                {
                    // Sumatorio de la columna (subtotales por grupo y total general)
                    column.Summary.Add(DevExpress.Data.SummaryItemType.Sum, columnName, "{0:N2}");

                    // Sumatorio en cada grupo
                    gridView.GroupSummary.Add(new DevExpress.XtraGrid.GridGroupSummaryItem
                    {
                        FieldName = columnName,
                        SummaryType = DevExpress.Data.SummaryItemType.Sum,
                        DisplayFormat = "{0:N2}",
                        ShowInGroupColumnFooter = column
                    });
                }
                else if (tipoSubtotal.ToUpper() == "AVG")
                {
                    // The fourth config column names the weight field. An AVG row that fills it
                    // becomes a weighted average; one that leaves it blank stays a plain average.
                    if (configuracionColumnas.Columns.Count > 3 && !string.IsNullOrWhiteSpace(row[3].ToString()))
                    {
                        // The weight field, columnName and both summary items are captured by the
                        // handler below, so every weighted AVG row gets its own closure over its
                        // own values.
                        string campoPeso = row[3].ToString();

                        // Promedio ponderado de la columna activa
                        var totalWeightedAverageSummary = new DevExpress.XtraGrid.GridColumnSummaryItem
                        {
                            FieldName = columnName,
                            SummaryType = DevExpress.Data.SummaryItemType.Custom,
                            DisplayFormat = "{0:N2}"
                        };
                        // Custom summary items make the grid raise CustomSummaryCalculate, where
                        // the handler below supplies their value.
                        column.Summary.Add(totalWeightedAverageSummary);

                        // Promedio ponderado por grupo
                        var weightedAverageSummary = new DevExpress.XtraGrid.GridGroupSummaryItem
                        {
                            FieldName = columnName,
                            SummaryType = DevExpress.Data.SummaryItemType.Custom,
                            DisplayFormat = "{0:N2}",
                            ShowInGroupColumnFooter = column
                        };
                        gridView.GroupSummary.Add(weightedAverageSummary);

                        // Evento para calcular promedio ponderado custom
                        DevExpress.Data.CustomSummaryEventHandler promedioPonderado = (s, e) =>
                        {
                            // Every custom summary in the view raises the same event and each
                            // weighted AVG column adds its own handler, so this reference check
                            // lets each handler answer only for its own footer and group items.
                            if (e.Item == weightedAverageSummary || e.Item == totalWeightedAverageSummary)
                            {
                                var view = s as DevExpress.XtraGrid.Views.Grid.GridView;
                                if (view == null) return;

                                // Both sums start at zero on each call, and the full result is
                                // recomputed in one pass whenever the event reaches this handler.
                                double weightedSum = 0;
                                double totalWeight = 0;

                                if (e.IsGroupSummary)
                                {
                                    // Cálculo dentro de un grupo
                                    int groupRowHandle = e.GroupRowHandle;
                                    // A group summary reads the direct children of the group row
                                    // by handle.
                                    int childCount = view.GetChildRowCount(groupRowHandle);

                                    for (int i = 0; i < childCount; i++)
                                    {
                                        int childRowHandle = view.GetChildRowHandle(groupRowHandle, i);
                                        // Reads the value and the weight from the same row, so the
                                        // pair stays matched.
                                        object value = view.GetRowCellValue(childRowHandle, columnName);
                                        object weight = view.GetRowCellValue(childRowHandle, campoPeso);
                                        if (value != null && weight != null && !(value is DBNull) && !(weight is DBNull))
                                        {
                                            double v = Convert.ToDouble(value);
                                            double w = Convert.ToDouble(weight);
                                            weightedSum += v * w;
                                            totalWeight += w;
                                        }
                                    }
                                }
                                else if (e.IsTotalSummary)
                                {
                                    // Cálculo total global
                                    for (int i = 0; i < view.RowCount; i++)
                                    {
                                        // The total summary reads row handles from 0 up to the
                                        // view's RowCount, applying the same null and DBNull
                                        // skipping as the group branch.
                                        object value = view.GetRowCellValue(i, columnName);
                                        object weight = view.GetRowCellValue(i, campoPeso);
                                        if (value != null && weight != null && !(value is DBNull) && !(weight is DBNull))
                                        {
                                            double v = Convert.ToDouble(value);
                                            double w = Convert.ToDouble(weight);
                                            weightedSum += v * w;
                                            totalWeight += w;
                                        }
                                    }
                                }

                                // Weighted average is sum(value*weight)/sum(weight). For example,
                                // values 10 and 20 with weights 1 and 3 give (10*1 + 20*3) / 4 =
                                // 17.5. Rows with an empty (DBNull) value or weight are left out.
                                // When the total weight is zero or no row has both values, the
                                // result is 0 instead of dividing by zero.
                                e.TotalValue = totalWeight > 0 ? (object)(weightedSum / totalWeight) : 0;
                            }
                        };
                        // Subscribing here and also adding the handler to
                        // _promedioPonderadoHandler is what lets the next call to this method find
                        // and detach it.
                        gridView.CustomSummaryCalculate += promedioPonderado;
                        _promedioPonderadoHandler += promedioPonderado;
                    }
                    else
                    {
                        // With no weight field the grid's built-in Average is used for both the
                        // column footer and the group footer.
                        var summary = new DevExpress.XtraGrid.GridColumnSummaryItem
                        {
                            FieldName = columnName,
                            SummaryType = DevExpress.Data.SummaryItemType.Average,
                            DisplayFormat = "{0:N2}"
                        };
                        column.Summary.Add(summary);
                        var groupSummary = new DevExpress.XtraGrid.GridGroupSummaryItem
                        {
                            FieldName = columnName,
                            SummaryType = DevExpress.Data.SummaryItemType.Average,
                            DisplayFormat = "{0:N2}",
                            ShowInGroupColumnFooter = column
                        };
                        gridView.GroupSummary.Add(groupSummary);
                    }
                }
            }

            // Mostrar footer y panel de agrupación
            gridView.OptionsView.ShowFooter = true;
            // Footer and group panel are switched on even when no row asked for a subtotal, so the
            // user can still group by dragging headers.
            gridView.OptionsView.ShowGroupPanel = true;
        }



        [ComVisible(true)]
        // Ordenar dinámicamente
        public void OrdenarColumna(string columnName, bool ascending)
        {
            // An unknown field name leaves the current sort untouched. Clearing first makes this
            // the only sort column: sorting by one column and then by another leaves only the
            // second sorted.
            var column = gridView.Columns[columnName];
            if (column != null)
            {
                gridView.ClearSorting();
                column.SortOrder = ascending ? DevExpress.Data.ColumnSortOrder.Ascending : DevExpress.Data.ColumnSortOrder.Descending;
            }
        }

        [ComVisible(true)]
        // Agrupar dinámicamente
        public void AgruparColumna(string columnName)
        {
            // Clearing all grouping first makes the named column the single group level at
            // GroupIndex 0.
            var column = gridView.Columns[columnName];
            if (column != null)
            {
                gridView.ClearGrouping();
                column.GroupIndex = 0;
            }
        }

        [ComVisible(true)]
        // Limpiar agrupaciones
        public void LimpiarAgrupaciones()
        {
            // Removes every group level but leaves sorting, summaries and the group panel as they
            // are.
            gridView.ClearGrouping();
        }

        [ComVisible(true)]
        // Mostrar subtotales dinámicos
        public void AgregarSubtotal(string columnName)
        {
            // Each call adds one more Sum item to the column footer without removing earlier ones,
            // and switches the footer on in case it was hidden. No group summary is added, unlike
            // SUM rows in the configuration table.
            var column = gridView.Columns[columnName];
            if (column != null)
            {
                // Mostrar el Footer del GridView
                gridView.OptionsView.ShowFooter = true;
                column.Summary.Add(DevExpress.Data.SummaryItemType.Sum, columnName, "{0:N2}");
            }
        }

        /// <summary>
        /// Returns the focused data row as DataSet XML under a Datos root, with one table holding
        /// that row's values and no Seleccionado column. A negative handle (a group row or no
        /// focus), a data source that is not a DataTable, or a missing DataRow gives an empty
        /// string, as does any exception, which is also shown in an error box.
        /// </summary>
        [ComVisible(true)]
        // Obtener fila actual marcada
        public string GetFilaActual()
        {

            try
            {
                int focusedRowHandle = gridView.FocusedRowHandle;

                if (focusedRowHandle < 0)// fila invalida
                    return "";

                var dataSource = gridControl.DataSource as DataTable;
                if (dataSource == null)
                    return "";

                DataRow dataRow = gridView.GetDataRow(focusedRowHandle);
                if (dataRow == null)
                    return "";

                // Clone copies only the schema, so the new table has the same columns and table
                // name but no rows; values are then copied column by column by name.
                DataTable newTable = dataSource.Clone();
                if (newTable.Columns.Contains("Seleccionado"))
                    newTable.Columns.Remove("Seleccionado");

                DataRow newRow = newTable.NewRow();

                foreach (DataColumn col in newTable.Columns)
                {
                    newRow[col.ColumnName] = dataRow[col.ColumnName];
                }

                newTable.Rows.Add(newRow);

                // Wrapping the table in a DataSet named Datos makes GetXml produce a Datos root
                // with one element per row, named after the table.
                var ds = new DataSet("Datos");
                ds.Tables.Add(newTable);
                return ds.GetXml();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Error en GetFilaActual: {ex.GetType().Name}\n{ex.Message}",
                    "DalmeNo",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                return "";
            }

        }

        [ComVisible(true)]
        // Exportar a Excel
        public void ExportToExcel()
        {
            // COM-callable version of the ribbon export button; unlike that button it does not
            // refresh the view first, and a cancelled dialog does nothing.
            SaveFileDialog saveDialog = new SaveFileDialog
            {
                Title = "Guardar archivo",
                Filter = "Excel (*.xlsx)|*.xlsx|Todos los archivos (*.*)|*.*",
                DefaultExt = "xlsx",
                AddExtension = true
            };
            if (saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                      gridView.ExportToXlsx(saveDialog.FileName);
                      Process.Start("explorer.exe", saveDialog.FileName);

            }
            
        }

        [ComVisible(true)]
        // Eliminar subtotales
        public void EliminarSubtotales()
        {
            // Clears the footer summaries of every column, plain and weighted alike. Group
            // summaries in gridView.GroupSummary and the weighted-average handlers stay, so group
            // footers keep showing after this call.
            foreach (var column in gridView.Columns.Cast<DevExpress.XtraGrid.Columns.GridColumn>().ToList())
            {
                column.Summary.Clear();
            }
        }

        [ComVisible(true)]
        // Expandir agrupaciones automáticamente
        public void Expandir()
        {
            // Sets the option that expands group rows automatically when grouping is applied; it
            // stays on until changed, and Colapsar does not reset it.
            gridView.OptionsBehavior.AutoExpandAllGroups = true;
        }

        [ComVisible(true)]
        // Colapsar agrupaciones automáticamente
        public void Colapsar()
        {
            // BeginUpdate and EndUpdate batch the collapse into a single repaint, and the finally
            // block makes sure EndUpdate runs even if collapsing throws, so the view is not left
            // locked.
            gridView.BeginUpdate();
            try
            {
                gridView.CollapseAllGroups();
            }
            finally
            {
                gridView.EndUpdate();
            }
        }

        /// <summary>
        /// Needs a DataTable data source, so it is meant to follow LoadData; otherwise it returns
        /// without changes. It rebuilds Seleccionado as a boolean column with every row unchecked,
        /// puts a check-box column first in the view, and wires three handlers: a cell click
        /// toggles one row, the header is painted as an all, none or mixed check box, and a mouse
        /// down on the header sets every row. Calling it again resets every mark to false.
        /// </summary>
        [ComVisible(true)]
        public void AgregarColumnaSeleccion()
        {
            // Siempre leer del gridControl (fuente real)
            var table = gridControl.DataSource as DataTable;
            if (table == null) return;

            // Eliminar columna si existe pero NO es Boolean
            if (table.Columns.Contains("Seleccionado") &&
                table.Columns["Seleccionado"].DataType != typeof(bool))
            {
                // A Seleccionado column of another type is dropped and recreated as boolean, which
                // discards its old values.
                table.Columns.Remove("Seleccionado");
            }

            // Crear columna booleana
            if (!table.Columns.Contains("Seleccionado"))
                table.Columns.Add("Seleccionado", typeof(bool));

            // Poner todas las filas a false
            foreach (DataRow row in table.Rows)
                row["Seleccionado"] = false;

            // Refrescar columnas del grid
            if (gridView.Columns["Seleccionado"] != null)
                gridView.Columns.Remove(gridView.Columns["Seleccionado"]);

            // LIMPIAR EVENTOS PREVIOS (MUY IMPORTANTE PARA COM)
            if (_rowCellClickHandler != null)
                gridView.RowCellClick -= _rowCellClickHandler;

            // Detaching before the new handlers are created means the old closures, which capture
            // an earlier column object, stop reacting.
            if (_drawHeaderHandler != null)
                gridView.CustomDrawColumnHeader -= _drawHeaderHandler;

            if (_mouseDownHandler != null)
                gridView.MouseDown -= _mouseDownHandler;

            // Crear columna visual
            var columna = new DevExpress.XtraGrid.Columns.GridColumn
            {
                FieldName = "Seleccionado",
                Caption = "✓",
                Visible = true,
                Width = 40
            };

            gridView.Columns.Add(columna);
            // VisibleIndex 0 puts the check column before all configured columns.
            columna.VisibleIndex = 0;

            // Repository real (COM-safe)
            var repository = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit
            {
                ValueChecked = true,
                ValueUnchecked = false,
                AllowGrayed = false,
                NullStyle = DevExpress.XtraEditors.Controls.StyleIndeterminate.Unchecked
            };

            // The check-box repository item is registered with the grid control and set as the
            // column editor, so cells draw as check boxes; editing stays off, and the click
            // handler below does the toggling.
            gridView.GridControl.RepositoryItems.Add(repository);
            columna.ColumnEdit = repository;

            // No editable (el marcado se gestiona con el click)
            gridView.OptionsBehavior.Editable = false;

            // =====================================================
            // CLICK EN CELDAS (LÓGICA PARA CADA FILA)
            // =====================================================

            _rowCellClickHandler = (s, e) =>
            {
                // Only clicks in the Seleccionado column count; clicks on group rows yield no
                // DataRow and are ignored.
                if (e.Column?.FieldName != "Seleccionado")
                    return;

                DataRow row = gridView.GetDataRow(e.RowHandle);
                if (row == null)
                    return;

                // Garantizar columna correcta
                if (!row.Table.Columns.Contains("Seleccionado"))
                {
                    // If the column has vanished from the row's table, it is recreated with every
                    // row false before the toggle.
                    row.Table.Columns.Add("Seleccionado", typeof(bool));
                    foreach (DataRow r in row.Table.Rows)
                        r["Seleccionado"] = false;
                }

                // DBNull counts as unchecked, so the first click on an empty cell marks it.
                bool valorActual =
                    row["Seleccionado"] != DBNull.Value
                    && Convert.ToBoolean(row["Seleccionado"]);

                row["Seleccionado"] = !valorActual;

                // Only the clicked row is redrawn; the header state is repainted when the header
                // is next drawn.
                gridView.RefreshRow(e.RowHandle);
            };

            gridView.RowCellClick += _rowCellClickHandler;

            // =====================================================
            // CHECK EN CABECERA (SELECCIONAR TODO)
            // =====================================================

            _drawHeaderHandler = (s, e) =>
            {
                // Draws the normal header first, then a 13-pixel check box centred over it. For
                // example a 40x20 header at (0,0) gives (40-13)/2 = 13 and (20-13)/2 = 3, so the
                // box sits at (13,3). Handled stops the grid from painting the header again on
                // top.
                if (e.Column != columna)
                    return;

                e.Painter.DrawObject(e.Info);

                bool? estadoGeneral = ObtenerEstadoSeleccionGeneral(gridView, "Seleccionado");

                // All rows marked draws a checked box, none draws an empty one, and a mixed state
                // draws a checked but inactive box.
                ButtonState estado =
                    estadoGeneral == true
                        ? ButtonState.Checked
                        : estadoGeneral == false
                            ? ButtonState.Normal
                            : ButtonState.Checked | ButtonState.Inactive;

                int checkSize = 13;

                var checkRect = new System.Drawing.Rectangle(
                    e.Bounds.X + (e.Bounds.Width - checkSize) / 2,
                    e.Bounds.Y + (e.Bounds.Height - checkSize) / 2,
                    checkSize,
                    checkSize
                );

                ControlPaint.DrawCheckBox(e.Cache.Graphics, checkRect, estado);
                e.Handled = true;
            };

            gridView.CustomDrawColumnHeader += _drawHeaderHandler;

            // =====================================================
            // CLICK EN EL CHECK DE LA CABECERA (SELECCIONAR TODOS)
            // =====================================================

            _mouseDownHandler = (s, e) =>
            {
                // Any mouse down on the Seleccionado header counts, not only on the drawn box.
                var hit = gridView.CalcHitInfo(new System.Drawing.Point(e.X, e.Y));
                if (!hit.InColumn || hit.Column?.FieldName != "Seleccionado")
                    return;

                var dataSource = gridControl.DataSource as DataTable;
                if (dataSource == null || !dataSource.Columns.Contains("Seleccionado"))
                    return;

                bool? estadoActual =
                    ObtenerEstadoSeleccionGeneral(gridView, "Seleccionado");

                // Only when every visible row is checked do all become false; otherwise all become
                // true. For example 2 of 5 rows marked gives null, so nuevoValor is true and all 5
                // become marked. The write goes to every row of the DataTable, including rows
                // hidden by a filter.
                bool nuevoValor = !(estadoActual == true);

                foreach (DataRow row in dataSource.Rows)
                    row["Seleccionado"] = nuevoValor;

                gridView.RefreshData();
            };

            gridView.MouseDown += _mouseDownHandler;

            // Refrescar
            bColumnaSeleccion = true;
            gridView.RefreshData();
        }


        /// <summary>
        /// Returns null, not an empty string, when there is no DataTable or no Seleccionado column,
        /// that is before AgregarColumnaSeleccion has run. Otherwise it walks the DataTable in its
        /// own row order, ignoring the grid's filter and sort, and returns the checked rows as
        /// DataSet XML under a Datos root without the Seleccionado column; with nothing checked the
        /// XML has no row elements.
        /// </summary>
        [ComVisible(true)]
        // Obtener filas marcadas
        public string GetFilasMarcadas()
        {

            var dataSource = gridControl.DataSource as DataTable;

            if (dataSource == null || !dataSource.Columns.Contains("Seleccionado"))
                return null;
            // The clone keeps the table name, which becomes the element name of each row in the
            // XML.
            DataTable filasMarcadas = dataSource.Clone(); // Clona solo la estructura

            filasMarcadas.Columns.Remove("Seleccionado");

            foreach (DataRow row in dataSource.Rows)
            {
                object valor = row["Seleccionado"];
                if (valor != null && valor != DBNull.Value && Convert.ToBoolean(valor) == true)
                {
                    DataRow newRow = filasMarcadas.NewRow();
                    foreach (DataColumn col in filasMarcadas.Columns)
                    {
                        newRow[col.ColumnName] = row[col.ColumnName];
                    }
                    filasMarcadas.Rows.Add(newRow);
                }
            }

            DataSet ds = new DataSet("Datos");
            ds.Tables.Add(filasMarcadas);
            return ds.GetXml();

        }


        /// <summary>
        /// Devuelve:
        /// true  -> todas las filas están marcadas
        /// false -> ninguna fila está marcada
        /// null  -> estado mixto (algunas sí, otras no)
        /// </summary>
        private bool? ObtenerEstadoSeleccionGeneral(DevExpress.XtraGrid.Views.Grid.GridView gridView, string columnaCheck)
        {
            bool? resultado = null;

            // Counts over the view's row handles from 0 to RowCount, so rows hidden by a filter
            // are not counted. With no rows at all marcadas stays 0 and the result is false, so an
            // empty grid shows an unchecked header.
            int totalFilas = gridView.RowCount;
            int marcadas = 0;

            // Recorrer las filas del grid
            for (int i = 0; i < totalFilas; i++)
            {
                object valor = gridView.GetRowCellValue(i, columnaCheck);

                if (valor != null && valor != DBNull.Value && Convert.ToBoolean(valor))
                    marcadas++;
            }

            // Determinar estado
            if (marcadas == 0)
                resultado = false; // Nada seleccionado
            else if (marcadas == totalFilas)
                resultado = true;  // Todo seleccionado
            else
                resultado = null;  // Mixto

            return resultado;
        }

        /// <summary>
        /// Runs when the assembly is registered for COM and receives the class's registry path. The
        /// HKEY_CLASSES_ROOT prefix is stripped so the path can be opened under
        /// Registry.ClassesRoot. The Control subkey marks the class as an ActiveX control, and the
        /// CodeBase value gives the path from which the assembly is loaded.
        /// </summary>
        [ComRegisterFunction]
        public static void RegisterClass(string key)
        {
            StringBuilder sb = new StringBuilder(key);
            sb.Replace(@"HKEY_CLASSES_ROOT\", "");

            // Open the CLSID\{guid} key for write access
            RegistryKey k = Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);
            k.CreateSubKey("Control").Close();

            // Nest an InprocServer32
            RegistryKey rk =
                k.OpenSubKey(@"InprocServer32", true);
            rk.SetValue("CodeBase", Assembly.GetExecutingAssembly().CodeBase);
            rk.Close();
            k.Close();
        }

        /// <summary>
        /// Reverses RegisterClass; both deletions pass false, so a missing Control key or CodeBase
        /// value is ignored.
        /// </summary>
        [ComUnregisterFunction]
        public static void UnregisterClass(string key)
        {
            StringBuilder sb = new StringBuilder(key);
            sb.Replace(@"HKEY_CLASSES_ROOT\", "");

            // Open HKCR\CLSID\{guid} for write access
            RegistryKey k = Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);

            // Delete the 'Control' key, but don't throw an exception if it does not exist
            k.DeleteSubKey(@"Control", false);

            // Open HKCR\CLSID\{guid}\InprocServer32 for write access
            RegistryKey rk = k.OpenSubKey(@"InprocServer32", true);

            // Delete the 'CodeBase' value, but don't throw an exception if it does not exist
            rk.DeleteValue("CodeBase", false);
            rk.Close();

            // Close the key
            k.Close();
        }

        /// <summary>
        /// Static helper that works on any DataSet, not on the grid. It writes each table to its
        /// own worksheet with column headers in row 0. With sRuta null it asks for a path,
        /// suggesting a day-month-year- prefix from today's date without zero padding, and opens
        /// the saved file with its associated program; with a path it saves there and opens it
        /// without asking.
        /// </summary>
        public static void ExportarExcel(DataSet ds, string sRuta = null)
        {
            Evidence adevidence = AppDomain.CurrentDomain.Evidence;
            try
            {
                IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForDomain();
            }
            catch (Exception)
            {
            }
            //http://support.microsoft.com/default.aspx?scid=kb;EN-US;820964
            Zone myZone = new Zone(SecurityZone.MyComputer);

            Evidence baseEvidence = new Evidence();
            baseEvidence.AddHostEvidence(myZone);

            AppDomain myDomain = Thread.GetDomain();
            Type adType = myDomain.GetType();
            FieldInfo fiEvidence = adType.GetField("_SecurityIdentity", BindingFlags.NonPublic | BindingFlags.Instance);
            fiEvidence.SetValue(myDomain, baseEvidence);
            Evidence adevidenceb = AppDomain.CurrentDomain.Evidence;
            IsolatedStorageFile.GetUserStoreForDomain();

            SpreadsheetInfo.SetLicense("YOUR-LICENSE-KEY");
            var workbook = new ExcelFile();

            int contador = 1;

            SaveFileDialog saveDialog = new SaveFileDialog();

            if (sRuta == null)
            {
                saveDialog.Filter = "(*.xlsx)|*.xlsx";
                saveDialog.DefaultExt = "xlsx";
                saveDialog.FileName = DateTime.Today.Day.ToString() + "-" + DateTime.Today.Month.ToString() + "-" + DateTime.Today.Year.ToString() + "-";
            }
            foreach (DataTable workTable in ds.Tables)
            {
                // Sheet names come from table names, so a table named Ventas goes to the sheet
                // LibroVentas.
                var worksheet = workbook.Worksheets.Add("Libro" + workTable.TableName);
                worksheet.InsertDataTable(workTable,
                    new InsertDataTableOptions()
                    {
                        ColumnHeaders = true,
                        StartRow = 0
                    });
                int i = 0;
                // Shades the header row written by ColumnHeaders = true; data rows keep the
                // default fill.
                worksheet.Rows[0].Style.FillPattern.SetPattern(FillPatternStyle.Solid,
                                       SpreadsheetColor.FromName(ColorName.Lavender),
                                       SpreadsheetColor.FromName(ColorName.White));
                foreach (DataColumn workCol in workTable.Columns)
                {
                    // Columns are fitted by position, one per DataTable column, after the data is
                    // written so the widths match the contents.
                    worksheet.Columns[i].AutoFit();
                    i++;
                }
                contador++;
            }


            if (sRuta == null)
            {
                // A cancelled dialog or an empty file name saves nothing and opens nothing.
                if (saveDialog.ShowDialog() == DialogResult.OK && saveDialog.FileName.Length > 0)
                {
                    workbook.Save(saveDialog.FileName);

                    Process p = new Process();
                    p.StartInfo.FileName = saveDialog.FileName;
                    // UseShellExecute lets Windows open the .xlsx with the program registered for
                    // that file type.
                    p.StartInfo.UseShellExecute = true;
                    p.Start();
                }
            }
            else
            {
                workbook.Save(sRuta);
                Process p = new Process();
                p.StartInfo.FileName = sRuta;
                p.StartInfo.UseShellExecute = true;
                p.Start();
            }
        }
    }

}
