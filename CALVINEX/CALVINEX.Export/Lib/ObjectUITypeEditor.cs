/*
 * Lets a property grid edit a cloneable value in a modal dialog, handing the form a clone and
 * returning its result only on OK.
 */
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.ComponentModel;
using System;

namespace CALVINEX.Export.Lib
{
    public class ObjectUITypeEditor : UITypeEditor
    {
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
      
            IWindowsFormsEditorService edSvc = null;
            if (provider != null)
                edSvc = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;

            if (edSvc != null)
            {
                // Editing a clone keeps the original value untouched if the dialog is cancelled.
                ICloneable cloneable = value as ICloneable;

                if (cloneable != null)
                {
                    using (ObjectEditorForm form = new ObjectEditorForm(cloneable.Clone()))
                    {
                        form.Text = context.PropertyDescriptor.DisplayName;

                        if (edSvc.ShowDialog(form) == DialogResult.OK)
                            return form.Result;
                    }
                }
            }
            // Reached on cancel, with no editor service or with a non-cloneable value; the base
            // editor returns the value unchanged.
            return base.EditValue(context, provider, value);
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal makes the grid show a button that calls EditValue.
            return UITypeEditorEditStyle.Modal;
        }
    }
}
