/*
 * Builds a modal WinForms dialog with a label, a text box, OK and Cancel, and blocks until the
 * dialog closes. Enter triggers OK and Esc triggers Cancel, through AcceptButton and CancelButton.
 * Any close other than OK, including the window's close box, yields null. The form and its
 * controls are disposed when the call returns.
 */
using System.Windows.Forms;
using ZallaTix.Sdk.Interfaces;

namespace ZallaTix.Sdk.Services
{
    /// Окно сканирования QR-кода Yandex Pay гостя.
    public class YPayViewService : IYPayViewService
    {
        public string ShowScanRequestHandlingView()
        {
            using (var form = new Form())
            {
                var input = new TextBox { Left = 10, Top = 35, Width = 340 };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 190, Top = 70 };
                var cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Left = 275, Top = 70 };
                form.Controls.Add(new Label { Text = "Отсканируйте QR-код Yandex Pay гостя", Left = 10, Top = 10, Width = 340 });
                form.Controls.AddRange(new Control[] { input, ok, cancel });
                form.Text = "Yandex Pay";
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.Width = 380;
                form.Height = 140;
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                // OK on an empty box returns an empty string rather than null;
                // TransformerProcessor treats both as a cancellation.
                return form.ShowDialog() == DialogResult.OK ? input.Text : null;
            }
        }
    }
}
