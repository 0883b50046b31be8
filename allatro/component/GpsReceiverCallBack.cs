using allatro;


namespace allatro.component
{
    /// <summary>
    /// START_OPEN and END_OPEN bracket the opening of the receiver; the meaning of paras
    /// depends on the type.
    /// </summary>
    public enum GR_CALLBACKTYPE
    {
        EXCEPTION, DATA_UPDATE, FORMAT_ERROR, START_OPEN, END_OPEN
    };

    //declare receiver callback
    public delegate void GpsReceiverCallBack(GR_CALLBACKTYPE type, object paras);

    //gps reading data format
    public struct GpsReading
    {
        public float time;          //UTC time in seconds.
        public float latitude;      //latitude in degree
        public float longitude;     //longitude in degree
        public float speed;         //speed over ground in m/s.
    }
}
