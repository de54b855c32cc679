using System;
using System.Windows.Forms;

namespace PelleVio
{
    public static class NWDExceptionHelper
    {
        /// <summary>
        /// Shows the exception, with its inner exceptions and stack, in a message box.
        /// </summary>
        public static void DumpToMessageBox(Exception exception)
        {
            MessageBox.Show(exception.ToString(), exception.GetType().Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
