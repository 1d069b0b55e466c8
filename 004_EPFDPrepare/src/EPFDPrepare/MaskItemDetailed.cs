/*
 * Holds one mask's details: identifiers, frequency range, reference bandwidth, type, orbit mask,
 * validation tuples, errors and warnings. Clone gives a copy whose lists and orbit mask are
 * separate from the source. ValErrorItem pairs a severity with a message, and OrbitErrorItem pairs
 * an orbit id with a message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using static EPFDPrepare.Epfd;
using EPFDPrepare.Properties;
using MaskUtils;
using File = System.IO.File;
using Newtonsoft.Json;

namespace EPFDPrepare
{
    public class MaskItemDetailed : ICloneable
    {
        internal int? _grp_id { get; set; }
        internal short _scen_id { get; set; }
        internal int _NoticeID { get; set; }
        internal string _Satellite_Name { get; set; }
        internal string _EmiRcp { get; set; }
        public bool Assigned { get; set; }
        public int MaskID { get; set; }
        public double LowFrequency { get; set; }
        public double HighFrequency { get; set; }
        public int? Reference_Bandwidth_kHz { get; set; }

        public MaskType Type { get; set; }
        public string DataType { get; set; }
        public string OrbitalPlanes { get; set; }
        public int? AssociatedEarthStation { get; set; }

        internal OrbitMask _mask_orbit { get; set; }
        internal List<Tuple<string, string, int, int>> _xmlValidation { get; set; }

        public int? EsId { get; set; }
        internal List<string> _errors
        {
            get;
            set;
        }
        internal List<string> _warnings
        {
            get;
            set;
        }

        /// <summary>
        /// MemberwiseClone copies value members and references. Each non-null list is then replaced
        /// with a new list of the same elements, and because tuples and strings are immutable the
        /// copy's lists are independent. The orbit mask is copied through its own Clone. Null
        /// members stay null in the copy.
        /// </summary>
        public object Clone()
        {
            object result = this.MemberwiseClone();

            if (_xmlValidation != null)
            {
                ((MaskItemDetailed) result)._xmlValidation =
                    new List<Tuple<string, string, int, int>>(this._xmlValidation);
            }
            if (_errors != null)
            {
                ((MaskItemDetailed)result)._errors =
                    new List<string>(this._errors);
            }

            if (_warnings != null)
            {
                ((MaskItemDetailed)result)._warnings =
                    new List<string>(this._warnings);
            }

            if (_mask_orbit != null)
            {
                ((MaskItemDetailed) result)._mask_orbit = (OrbitMask)_mask_orbit.Clone();
            }
            return result;
        }

    }

    public class ValErrorItem
    {
        public string Severity { get; set; }
        public string Message { get; set; }

        public ValErrorItem(string severity, string message)
        {
            Severity = severity;
            Message = message;
        }
    }

    public class OrbitErrorItem
    {
        public short OrbitID { get; set; }
        public string Message { get; set; }

        public OrbitErrorItem(short orbitID, string message)
        {
            OrbitID = orbitID;
            Message = message;
        }
    }
}
