/*
 * Value types shared with the main form: a GPS position, the latest sample that the reader thread
 * builds, and the totals computeSummaryData fills for the summary window.
 */
namespace allatro
{
    public struct GpsReading
    {
        /// <summary>
        /// Decimal degrees, with south and west negative.
        /// </summary>
        internal double latitude;
        internal double longitude;
    }

    public struct SampleData
    {
        public float G;
        public float speed;
        public float maxSpeed;
        public float distance;
        public float time;

        public float latG;
        public float Gy;

        /// <summary>
        /// Zeroes time and the running speed, max speed and distance; the G fields keep their
        /// values until the next sample replaces them.
        /// </summary>
        public void clear()
        {
            time = speed = maxSpeed = distance = 0;
        }
    }
    public struct SummaryData
    {
        public string fileName;
        public string vehicleID;
        public MODE mode;
        public bool isEnglishUnit;

        public float maxSpeed;
        public float avgSpeed;
        public float avgG;
        public float maxG;
        public float minG;
        public float avgLatG;
        public float maxLatG;
        public float minLatG;
        public float timeLength;
        public float distance;
    }

    static class ValueString
    {
        public static string toString(float v)
        {


            return "";
        }
    }
}
