/*
 * Names the Bluetooth stack kinds and the radio modes Off, On and Discoverable.
 */
namespace allatro.component
{
    public enum BT_STACK_TYPE { Microsoft, Widcomm }

    public enum BthRadioMode
    {
        Off = 0,
        On = 1,
        Discoverable = 2
    }
}
