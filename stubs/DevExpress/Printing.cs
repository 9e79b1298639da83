// Stand-in (stubs/): sustituye al motor de impresión de DevExpress (PrintingSystem /
// PrintableComponentLink), que es un renderizador. CreateDocument compone como texto las filas
// de la rejilla enlazada y ShowPreviewDialog las muestra en una vista previa modal.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid;

namespace DevExpress.XtraPrinting
{
    public class PrintingSystem { }

    public class PrintableComponentLink
    {
        private string _documento;

        /// <summary>
        /// The printing system argument is ignored in this stub.
        /// </summary>
        public PrintableComponentLink(PrintingSystem printingSystem) { }

        public IComponent Component { get; set; }

        /// <summary>
        /// Builds only tab-separated text of the visible captions, the row values and the summary
        /// texts, not the rendered document of the real link.
        /// </summary>
        public void CreateDocument()
        {
            var view = (Component as GridControl)?.MainView
                ?? throw new InvalidOperationException("El componente a imprimir no es una rejilla.");
            var columnas = view.Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).ToList();
            var sb = new StringBuilder();
            sb.AppendLine(string.Join("\t", columnas.Select(c => c.Caption)));
            for (int fila = 0; fila < view.RowCount; fila++)
                sb.AppendLine(string.Join("\t", columnas.Select(c => Convert.ToString(view.GetRowCellValue(fila, c.FieldName)))));
            sb.AppendLine(string.Join("\t", columnas.Select(c => c.SummaryText)));
            _documento = sb.ToString();
        }

        /// <summary>
        /// Shows that text in a plain read-only box instead of the real print preview window.
        /// </summary>
        public void ShowPreviewDialog()
        {
            using (var vista = new Form { Text = Localizer.Active.GetLocalizedString(StringId.Preview), Size = new Size(700, 500) })
            {
                var cerrar = new Button { Text = Localizer.Active.GetLocalizedString(StringId.Close), Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                vista.Controls.Add(new TextBox
                {
                    Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, WordWrap = false,
                    Font = new Font(FontFamily.GenericMonospace, 9f), Text = _documento ?? "",
                });
                vista.Controls.Add(cerrar);
                vista.AcceptButton = cerrar;
                vista.ShowDialog();
            }
        }
    }
}
