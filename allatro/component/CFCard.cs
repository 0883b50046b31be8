namespace allatro
{
    /// <summary>
    /// IMAG device model information. Members have implicit values from 0 upward, so reordering
    /// or inserting changes the stored number of every later model.
    /// </summary>
    public enum DEVICE_MODEL
    {
        SIMULATOR, ACCE_2_V1, ACCE_3_V1, MAG_2_V1, MAG_3_V1, AD_V1, AD_VAR_V1, ACCE3_MAG3, TEMP_HUM
    }
}


namespace allatro.component
{
    public class CFCard
    {
        public string name;            //name of this device, assigned by user
        public DEVICE_MODEL model;     //model of this device
        public int channelCount;       //number of channel exist in this device
        /// <summary>
        /// Indexed per channel, so its length is expected to match channelCount, as with
        /// sensitivity.
        /// </summary>
        public string[] unitNames;     //the physical quantified represented by analog input channel, m/sec2 or volts
        public float[] sensitivity;    //device sensitivity
        public float yRange;           //maximum possible value of y axis
        /// <summary>
        /// Two-dimensional, one row per channel holding the user's axis bounds.
        /// </summary>
        public float[,] yRanges;       //user defined scale for y axis
        public int maxSamplingRate;    //hardware sampling frequency
        public float[] meaRanges;      //measuring ranges in +/- format
    }
}
