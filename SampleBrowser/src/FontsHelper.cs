using System.Drawing;
using System.Windows.Forms;

namespace VelneNo.Demo.Common
{
    /// <summary>
    /// Font settings shared by the demo forms; call them after InitializeComponent.
    /// </summary>
    public static class FontsHelper
    {
        /// <summary>
        /// Gives the form the system's current UI font family at the designer's 8.25 points;
        /// controls without a font of their own inherit it.
        /// </summary>
        public static void SetModernFont(Form form)
        {
            form.Font = new Font(SystemFonts.MessageBoxFont.FontFamily, 8.25F);
        }

        /// <summary>
        /// Keeps the control's font family and size and gives it the style.
        /// </summary>
        public static void AlterControlFontStyle(Control control, FontStyle style)
        {
            control.Font = new Font(control.Font, style);
        }

        /// <summary>
        /// Gives the control the generic monospace family at its current size.
        /// </summary>
        public static void SetMonospaceFont(Control control)
        {
            control.Font = new Font(FontFamily.GenericMonospace, control.Font.Size);
        }
    }
}
