using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Biometric.Back.ExtraSettings
{
    /// <summary>
    /// The employees tab's extra-settings window; its resources hold the plug-in's window icon,
    /// which the other dialogs take from here.
    /// </summary>
    public class ExtraSettingsBox : Form
    {
        public ExtraSettingsBox()
        {
            var resources = new ComponentResourceManager(typeof(ExtraSettingsBox));
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Text = Properties.Resources.ProductName;
            StartPosition = FormStartPosition.CenterScreen;
        }

        // Called whenever the configuration gets changed externally
        public static void ChangeExternally(object s, EventArgs a)
        {
            using (var box = new ExtraSettingsBox())
            {
                box.ShowDialog();
            }
        }
    }
}
