/*
 * Converts a value received through COM into a DataSet. A DataSet is returned as it is, a string
 * is parsed as XML into a new DataSet, and null or any other type throws with an explanatory
 * message. TryToDataSet runs the same conversion but turns any exception into false. IsXmlMode
 * only reports whether the value is a string.
 */
using System;
using System.Data;
using System.IO;

namespace DalmeNo
{
    public static class DataSetHelper
    {
        // Recibe DataSet nativo (modo .NET 4.8) o XML string (modo .NET 9).
        // La detección es por tipo en tiempo de ejecución — no usa bandera fija.
        public static DataSet ToDataSet(object data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data),
                    "El parámetro recibido desde FoxPro es null. " +
                    "Verifique que CursorToDataSet() en clsSBNet.prg devolvió un valor válido.");

            // The pattern match hands back the caller's own instance, so later changes to the
            // result also change the object that was passed in.
            if (data is DataSet dsDirect) return dsDirect;

            // A blank string still takes this branch and is rejected inside DeserializeFromXml,
            // not here.
            if (data is string xmlString) return DeserializeFromXml(xmlString);

            throw new ArgumentException(
                $"Tipo no soportado: '{data.GetType().Name}'. " +
                "Se esperaba DataSet (modo .NET 4.8) o string XML (modo .NET 9). " +
                "Compruebe que P_NET9 y la versión del ensamblado coinciden.",
                nameof(data));
        }

        // Versión segura: retorna null en lugar de lanzar excepción
        public static bool TryToDataSet(object data, out DataSet result)
        {
            // The catch has no filter, so null input, unsupported types and XML failures all end
            // as false with a null result, and the exception message is dropped.
            try
            {
                result = ToDataSet(data);
                return true;
            }
            catch
            {
                result = null;
                return false;
            }
        }

        // Detecta si el dato recibido corresponde al dominio .NET 9 (XML)
        public static bool IsXmlMode(object data) => data is string;

        private static DataSet DeserializeFromXml(string xml)
        {
            // Whitespace-only input is rejected before parsing, so ReadXml never sees an empty
            // document.
            if (string.IsNullOrWhiteSpace(xml))
                throw new InvalidOperationException(
                    "El string XML recibido desde FoxPro está vacío. " +
                    "Verifique que CursorToDataSet() generó datos correctamente en modo .NET 9.");

            var ds = new DataSet();
            try
            {
                // The new DataSet has no schema of its own, so ReadXml builds the tables and
                // columns from the XML itself.
                using (var sr = new StringReader(xml))
                    ds.ReadXml(sr);
            }
            catch (Exception ex)
            {
                // The parser's exception is kept as the inner exception, so the original parse
                // detail is still available.
                throw new InvalidOperationException(
                    "No se pudo deserializar el XML recibido desde FoxPro como DataSet. " +
                    "Asegúrese de que el XML fue generado por ConvertCursorToXML() de SBXSharp.SBDotNetBridge.",
                    ex);
            }
            return ds;
        }
    }
}
