using System.Drawing;

namespace allatro
{
    public class CONSTANT
    {
        //conversion
        public const float GRAVITY_CONST = 9.80665f;           //g constant 
        /// <summary>
        /// 1 knot is 1.852 km/h, so 10 knots is about 11.5 mph.
        /// </summary>
        public const float KNOT_TO_MPH = 1.1507795f;           //knot to miles per hour
        /// <summary>
        /// 10 knots is about 5.14 m/s.
        /// </summary>
        public const float KNOT_TO_MS = 0.51444f;              //knot to meter per second
        public const float MILE_TO_METER = 1609.3472f;         //mile to meter
        /// <summary>
        /// Reciprocal of MILE_TO_METER; 1000 m is about 0.621 miles.
        /// </summary>
        public const float METER_TO_MILE = 0.00062137f;        //meter to mile
        public const float FEET_TO_METER = 0.304801f;          //feet to meter
        /// <summary>
        /// Reciprocal of FEET_TO_METER, which uses 0.304801 rather than exactly 0.3048, so results
        /// differ slightly from international feet.
        /// </summary>
        public const float METER_TO_FEET = 3.2808292f;         //meter to feet
        public const float YARD_TO_METER = 0.9144f;            //yard to meter
        public const float METER_TO_YARD = 1.0936133f;         //meter to yard
        public const float MILE_TO_FEET = 5280;                //miles to feet
        /// <summary>
        /// Equals 1/5280, so 2640 feet give 0.5 mile.
        /// </summary>
        public const float FEET_TO_MILE = 0.00018939393f;      //feet to mile
        public const float INCH_TO_METER = 0.0254f;            //inch to meter

        public const float MPH_TO_MS = 0.4470409f;            //miles per hour to meter per second
        /// <summary>
        /// Reciprocal of MPH_TO_MS; 10 m/s is about 22.4 mph.
        /// </summary>
        public const float MS_TO_MPH = 2.2369318f;            //meter per seconde to miles per hour
        public const float MS_TO_KPH = 3.6f;                  //meter per second to km per hour
        /// <summary>
        /// Reciprocal of MS_TO_KPH, i.e. 1/3.6.
        /// </summary>
        public const float KPH_TO_MS = 0.2777778f;            //km per hour to meter per second

        public const float POUND_TO_KG = 0.45359236f;         //pound to kilogram
        public const float KG_TO_POUND = 2.2046227f;          //kilogram to pound
        public const float OUNCE_TO_GRAM = 28.349524f;        //ounce to gram 

        //predefine colors
        public readonly static Color[] Colors = new Color[] {   Color.Red,
                                                                Color.Green,
                                                                Color.Blue,
                                                                Color.Purple,
                                                                Color.Lime,
                                                                Color.Aqua,
                                                                Color.Olive,
                                                                Color.Fuchsia,
                                                                Color.Maroon,
                                                                Color.Yellow};
    }
}
