using System;

namespace allatro.component
{
    /// <summary>
    /// Type of signal
    /// </summary>
    public enum SIGNAL_TYPE { Rectangular, Triangular, Sinuniod, White_Noise };
}
