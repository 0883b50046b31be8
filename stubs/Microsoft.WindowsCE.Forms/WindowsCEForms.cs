// Stand-in for Microsoft.WindowsCE.Forms (the Windows CE platform library, not to be had here):
// only the members the program calls. The soft input panel has no keyboard to show, and the
// hardware buttons keep the control and key they are associated with. A PC has no application
// keys: F1 to F4 stand for application keys 1 to 4 and reach the associated control as a key
// down of that hardware key (KeyValue 193 to 196), wherever the focus is, as on the device.
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public enum HardwareKeys
    {
        None = 0,
        ApplicationKey1 = 193,
        ApplicationKey2 = 194,
        ApplicationKey3 = 195,
        ApplicationKey4 = 196
    }

    public class InputPanel : Component
    {
        public bool Enabled { get; set; }
    }

    public class HardwareButton : Component, IMessageFilter
    {
        const int WM_KEYDOWN = 0x0100;
        static readonly MethodInfo onKeyDown = typeof(Control).GetMethod("OnKeyDown",
            BindingFlags.NonPublic | BindingFlags.Instance);

        public HardwareButton()
        {
            Application.AddMessageFilter(this);
        }

        public Control AssociatedControl { get; set; }
        public HardwareKeys HardwareKey { get; set; }

        public bool PreFilterMessage(ref Message m)
        {
            Control control = AssociatedControl;
            if (m.Msg != WM_KEYDOWN || control == null || HardwareKey == HardwareKeys.None
                || (int)m.WParam != (int)Keys.F1 + HardwareKey - HardwareKeys.ApplicationKey1)
                return false;
            KeyEventArgs e = new KeyEventArgs((Keys)HardwareKey);
            control.BeginInvoke((MethodInvoker)delegate { onKeyDown.Invoke(control, new object[] { e }); });
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            Application.RemoveMessageFilter(this);
            base.Dispose(disposing);
        }
    }
}
