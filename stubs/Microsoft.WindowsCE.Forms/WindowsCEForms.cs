// Stand-in for Microsoft.WindowsCE.Forms (the Windows CE platform library, not to be had here):
// only the members the program calls. The soft input panel has no keyboard to show, and the
// hardware buttons keep the control and key they are associated with.
using System.ComponentModel;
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

    public class HardwareButton : Component
    {
        public Control AssociatedControl { get; set; }
        public HardwareKeys HardwareKey { get; set; }
    }
}
