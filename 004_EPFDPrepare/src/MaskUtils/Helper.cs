using System;

namespace MaskUtils
{
    public static class Helper
    {
        /// <summary>
        /// Expects x1 &lt;= x2. Outside [x1, x2] the end value is held. For (0,10) and (10,0), x=4
        /// gives 6.
        /// </summary>
        public static double IntLinear(double x, double x1, double y1, double x2, double y2)
        {
            // case x is out of range, return the value of y1
            if (x < x1)
            {
                return y1;
            }

            // case x is out of range, return the value of y2
            if (x > x2)
            {
                return y2;
            }

            // the two points are almost the same, return value of one of them 
            if (Math.Abs(x1 - x2) < 0.00001)
            {
                return y1;
            }

            // calculate the "a" factors in the Ax + B
            double f1 = (y1 - y2) / (x1 - x2);

            // calculate the "b" factors in the Ax + B
            double f2 = (x1 * y2 - x2 * y1) / (x1 - x2);

            /* calculate the y value in relation of x in the line 
             * equation with factors f1 and f2 (Ax + B) */
            return f1 * x + f2;
        }
    }
}
