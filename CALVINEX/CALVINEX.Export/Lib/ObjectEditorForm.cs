using System.Drawing;
using System.Windows.Forms;

namespace CALVINEX.Export.Lib
{
    /// <summary>
    /// Modal editor of one value: text in a text box, anything else in a property grid. Result holds the edited value.
    /// </summary>
    public class ObjectEditorForm : Form
    {
        private readonly object _value;
        private readonly TextBox _text;

        public ObjectEditorForm(object value)
        {
            _value = value;
            Control editor = value is string text
                ? _text = new TextBox { Text = text, Multiline = true }
                : new PropertyGrid { SelectedObject = value };
            editor.Dock = DockStyle.Fill;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(editor);
            Controls.Add(ok);
            AcceptButton = ok;
            ClientSize = new Size(420, 460);
            StartPosition = FormStartPosition.CenterParent;
        }

        public object Result => _text != null ? _text.Text : _value;
    }
}
