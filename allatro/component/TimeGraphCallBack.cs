/*
 * Declares the time-graph callback kinds and a delegate that passes a kind with an untyped
 * payload.
 */
using Microsoft.WindowsCE.Forms;
using System.Windows.Forms;
using allatro;

namespace allatro.component
{
    public enum TG_CALLBACKTYPE { NONE, MOUSE_DOWN};

    public delegate void TimeGraphCallBack(TG_CALLBACKTYPE type, object paras);
}
