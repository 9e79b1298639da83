// Stand-in (stubs/): sustituye a GemBox.Spreadsheet, que no sirve ningún registro aquí. SetLicense
// rechaza toda clave (no se puede crear ninguna) y ExcelFile exige una licencia aceptada; el resto
// de miembros que usa SbGrid.ExportarExcel pasan a ClosedXML, detrás de esa comprobación.
using System;
using System.Data;
using ClosedXML.Excel;

namespace GemBox.Spreadsheet
{
    public static class SpreadsheetInfo
    {
        /// <summary>Ninguna clave se acepta, así que nunca hay licencia.</summary>
        internal static bool LicenciaAceptada => false;

        /// <summary>
        /// Every key throws here, including GemBox's own free-use key, so no ExcelFile can ever be
        /// created in this stub. GemBox itself accepts its free key and then works within its free
        /// limits.
        /// </summary>
        public static void SetLicense(string serialKey) =>
            throw new InvalidOperationException($"Clave de licencia rechazada: '{serialKey}'.");
    }

    public enum FillPatternStyle { None, Solid }

    public enum ColorName { White, Lavender }

    public class SpreadsheetColor
    {
        internal XLColor Color { get; private set; }
        public static SpreadsheetColor FromName(ColorName name) =>
            new SpreadsheetColor { Color = name == ColorName.Lavender ? XLColor.Lavender : XLColor.White };
    }

    public class InsertDataTableOptions
    {
        public bool ColumnHeaders { get; set; }
        public int StartRow { get; set; }
    }

    public class ExcelFile
    {
        internal readonly XLWorkbook Libro = new XLWorkbook();

        public ExcelFile()
        {
            if (!SpreadsheetInfo.LicenciaAceptada)
                throw new InvalidOperationException("GemBox.Spreadsheet necesita una licencia aceptada por SetLicense.");
            Worksheets = new ExcelWorksheetCollection(this);
        }

        public ExcelWorksheetCollection Worksheets { get; }
        public void Save(string path) => Libro.SaveAs(path);
    }

    public class ExcelWorksheetCollection
    {
        private readonly ExcelFile _archivo;
        internal ExcelWorksheetCollection(ExcelFile archivo) { _archivo = archivo; }
        public ExcelWorksheet Add(string name) => new ExcelWorksheet(_archivo.Libro.AddWorksheet(name));
    }

    public class ExcelWorksheet
    {
        private readonly IXLWorksheet _hoja;
        internal ExcelWorksheet(IXLWorksheet hoja) { _hoja = hoja; }

        public Indexado<ExcelRow> Rows => new Indexado<ExcelRow>(i => new ExcelRow(_hoja.Row(i + 1)));
        public Indexado<ExcelColumn> Columns => new Indexado<ExcelColumn>(i => new ExcelColumn(_hoja.Column(i + 1)));

        public void InsertDataTable(DataTable dataTable, InsertDataTableOptions options)
        {
            int fila = options.StartRow + 1;
            if (options.ColumnHeaders)
            {
                for (int c = 0; c < dataTable.Columns.Count; c++) _hoja.Cell(fila, c + 1).Value = dataTable.Columns[c].ColumnName;
                fila++;
            }
            foreach (DataRow row in dataTable.Rows)
            {
                for (int c = 0; c < dataTable.Columns.Count; c++)
                    _hoja.Cell(fila, c + 1).Value = row[c] is DBNull ? Blank.Value : XLCellValue.FromObject(row[c]);
                fila++;
            }
        }
    }

    public class Indexado<T>
    {
        private readonly Func<int, T> _obtener;
        internal Indexado(Func<int, T> obtener) { _obtener = obtener; }
        public T this[int index] => _obtener(index);
    }

    public class ExcelRow
    {
        internal ExcelRow(IXLRow fila) { Style = new CellStyle(fila.Style); }
        public CellStyle Style { get; }
    }

    public class ExcelColumn
    {
        private readonly IXLColumn _columna;
        internal ExcelColumn(IXLColumn columna) { _columna = columna; }
        public void AutoFit() => _columna.AdjustToContents();
    }

    public class CellStyle
    {
        internal CellStyle(IXLStyle estilo) { FillPattern = new FillPattern(estilo); }
        public FillPattern FillPattern { get; }
    }

    public class FillPattern
    {
        private readonly IXLStyle _estilo;
        internal FillPattern(IXLStyle estilo) { _estilo = estilo; }

        public void SetPattern(FillPatternStyle patternStyle, SpreadsheetColor patternColor, SpreadsheetColor backgroundColor)
        {
            _estilo.Fill.PatternType = patternStyle == FillPatternStyle.Solid ? XLFillPatternValues.Solid : XLFillPatternValues.None;
            _estilo.Fill.PatternColor = patternColor.Color;
            _estilo.Fill.BackgroundColor = backgroundColor.Color;
        }
    }
}
