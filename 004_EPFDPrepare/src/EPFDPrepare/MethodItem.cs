/*
 * Wraps a method code string; ToString labels only the exact, case-sensitive codes "Y" and "N",
 * and shows "Undefined" for anything else.
 */
using System;
using System.Windows;
using LiveCharts;


namespace EPFDPrepare
{
    public class MethodItem
    {
        public string Type { get; set; }

        public override string ToString()
        {
            if (Type.Equals("Y")) return "Y - alpha angle";

            if (Type.Equals("N")) return "N - X angle";

            return "Undefined";
        }

        public MethodItem(string t) => Type = t;
    }
}
