/*
 * Plain value type holding a signal's type, amplitude, frequency and phase; the constructor sets
 * all four fields from its arguments.
 */
using System.Windows.Forms;

namespace allatro.component
{
    public struct Signal
    {
        public SIGNAL_TYPE type;
        public float amplitude;
        public float freq;
        public float phase;

        public Signal(SIGNAL_TYPE type, float amplitude, float freq, float phase)
        {
            this.type = type;
            this.amplitude = amplitude;
            this.freq = freq;
            this.phase = phase;
        }
    }
}
