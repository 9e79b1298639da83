/*
 * Turns journal entry lines into the XML, with its schema written inline, that the legacy VFP code
 * reads as a cursor. BuildDataTable makes a table named LORIGEN with fixed column names, CLR types
 * and text lengths. It adds one row per entry, replacing null optional values with 0, an empty
 * string or the entry date. PartidasToVfpXml writes that table with its schema into a string and
 * then disposes the table.
 */
using System.Data;
using System.Globalization;
using System.IO;
using BelvoDex.Contracts.Contabilidad;

namespace BelvoDex.Legacy.Adapter.Infrastructure;

/// <summary>
/// Serializa una lista de <see cref="PartidaAsiento"/> al XML con schema
/// que espera VFP.
/// </summary>
/// <remarks>
/// Usa los mismos nombres de columna (minúsculas) y tipos que el cursor
/// sintético usado por el código heredado.
/// </remarks>
internal sealed class CursorXmlConverter : ICursorXmlConverter
{
    public string PartidasToVfpXml(IReadOnlyList<PartidaAsiento> partidas)
    {
        // The table is disposed when the method returns, after its XML has been copied into the
        // returned string.
        using var dt = BuildDataTable(partidas);

        using var sw = new StringWriter();
        // WriteSchema puts an XSD before the data, so column types and text lengths travel with
        // the rows.
        dt.WriteXml(sw, XmlWriteMode.WriteSchema);
        return sw.ToString();
    }

    private static DataTable BuildDataTable(IReadOnlyList<PartidaAsiento> partidas)
    {
        // The table name is used for the element of each row; the invariant locale keeps the table
        // free of the host culture.
        var dt = new DataTable("LORIGEN") { Locale = CultureInfo.InvariantCulture };

        dt.Columns.Add("movimiento",  typeof(int));
        AddText(dt, "cuenta",     12);
        dt.Columns.Add("debe",        typeof(decimal));
        dt.Columns.Add("haber",       typeof(decimal));
        dt.Columns.Add("fecha",       typeof(DateTime));
        dt.Columns.Add("f_devengo",   typeof(DateTime));
        AddText(dt, "concepto",   50);
        dt.Columns.Add("documento",   typeof(int));
        dt.Columns.Add("analitica",   typeof(int));
        dt.Columns.Add("orden",       typeof(int));
        AddText(dt, "proyecto",   9);
        AddText(dt, "centrocost", 9);
        AddText(dt, "cierre_reg", 1);
        AddText(dt, "tipo_fac",   1);
        AddText(dt, "serie_fac",  2);
        dt.Columns.Add("numero_fac",  typeof(int));
        dt.Columns.Add("numero_fa2",  typeof(int));
        AddText(dt, "que_es",     2);

        // An empty list still produces the schema, with no rows.
        foreach (var p in partidas)
        {
            var row = dt.NewRow();
            row["movimiento"] = p.Movimiento;
            row["cuenta"]     = p.Cuenta;
            row["debe"]       = p.Debe;
            row["haber"]      = p.Haber;
            row["fecha"]      = p.Fecha;
            // An entry with no accrual date gets its entry date here.
            row["f_devengo"]  = p.FechaDevengo ?? p.Fecha;
            row["concepto"]   = p.Concepto;
            // Optional numbers become 0 and optional texts become "", so these columns never hold
            // DBNull.
            row["documento"]  = p.Documento ?? 0;
            row["analitica"]  = p.Analitica ?? 0;
            row["orden"]      = p.Orden ?? 0;
            row["proyecto"]   = p.Proyecto ?? "";
            row["centrocost"] = p.CentroCoste ?? "";
            row["cierre_reg"] = p.CierreReg;
            row["tipo_fac"]   = p.TipoFactura ?? "";
            row["serie_fac"]  = p.SerieFactura ?? "";
            row["numero_fac"] = p.NumeroFactura ?? 0;
            row["numero_fa2"] = p.NumeroFactura2 ?? 0;
            row["que_es"]     = p.QueEs ?? "";

            dt.Rows.Add(row);
        }

        return dt;
    }

    /// <summary>
    /// A string longer than maxLength is rejected when assigned to the row; for example, a
    /// 13-character account in the 12-character cuenta column throws.
    /// </summary>
    private static void AddText(DataTable dt, string name, int maxLength)
        => dt.Columns.Add(name, typeof(string)).MaxLength = maxLength;
}
