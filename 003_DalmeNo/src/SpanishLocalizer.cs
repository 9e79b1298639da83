/*
 * Supplies Spanish texts for DevExpress editor strings. Each StringId is turned into its enum name
 * and looked up in a fixed dictionary. When the name is not there, the base localizer's text is
 * returned instead.
 */
using DevExpress.XtraEditors.Controls;
using System.Collections.Generic;

namespace DalmeNo
{
    public class SpanishLocalizer : Localizer
    {

        public override string GetLocalizedString(StringId id)
        {
            // Enum ToString yields the member name, so each dictionary key must match a StringId
            // name exactly; the default string comparer is case-sensitive.
            string key = id.ToString(); // ejemplo: "OK", "Cancel", "Close", etc.

            if (_traducciones.TryGetValue(key, out string traduccion))
                return traduccion;

            // Si no hay traducción, usar la original en inglés
            return base.GetLocalizedString(id);
        }

        /// <summary>
        /// Static and read-only, so every instance shares one table. An entry whose text matches
        /// the English, such as "No", is still answered from here and not from the base localizer.
        /// </summary>
        private static readonly Dictionary<string, string> _traducciones = new Dictionary<string, string>
        {
            // 🟢 Controles XtraMessageBox
            {"OK", "Aceptar"},
            {"Cancel", "Cancelar"},
            {"Yes", "Sí"},
            {"No", "No"},

            // 🔹 Textos comunes de diálogos y botones
            {"Find", "Buscar"},
            {"Clear", "Limpiar"},
            {"Save", "Guardar"},
            {"Print", "Imprimir"},
            {"Export", "Exportar"},
            {"Close", "Cerrar"},
            {"Error", "Error"},
            {"Warning", "Advertencia"},
            {"Information", "Información"},
            {"Delete", "Eliminar"},
            {"Edit", "Editar"},
            {"Add", "Agregar"},
            {"Refresh", "Actualizar"},
            {"Next", "Siguiente"},
            {"Previous", "Anterior"},
            {"Finish", "Finalizar"},
            {"Start", "Iniciar"},
            {"Stop", "Detener"},

            // Ejemplo: textos de mensajes
            {"XtraMessageBoxOkButtonText", "Aceptar"},
            {"XtraMessageBoxCancelButtonText", "Cancelar"},
            {"XtraMessageBoxYesButtonText", "Sí"},
            {"XtraMessageBoxNoButtonText", "No"},
        };
    }
}
