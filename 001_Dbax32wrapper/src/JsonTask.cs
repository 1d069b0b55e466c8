/*
 * Holds one database request and runs it. Process removes any previous output file, then
 * dispatches on Req to the matching query or writer method, passing DbFile, OutFile and the
 * payload member that the request type uses. Each handler reports its outcome by writing OutFile,
 * and Process ignores their return values, so that file is the only result. JsonQueryOut is the
 * shape of the status it holds.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;

namespace Dbax32wrapper
{
    public class JsonTask
    {
        public JsonTask() { }
        public RequestType Req { get; set; }
        public string SqlString { get; set; }
        public string DbFile { get; set; }
        public string OutFile { get; set; }
        public List<DbaxAssignment> Assgns { get; set; }
        public DbaxResultRecord ResultRecord { get; set; }
        public List<DbaxMaskRecord> MaskRecs { get; set; }
        public List<DbaxEpfdElev> EpfdElevs { get; set; }
        public List<DbaxEpfdSatOper> EpfdSatOpers { get; set; }
        public List<DbaxEpfdOrbit> EpfdOrbits { get; set; }
        public DbaxEpfdDistrib EpfdDistrib { get; set; }
        public DbaxEpfdMethod EpfdMethod { get; set; }
        public DbaxMask Mask { get; set; }
        public List<DbaxEpfdParam> EpfdParams { get; set; }
        public List<DbaxEpfdFreq> EpfdFreqs { get; set; }
        public List<DbaxEpfdSatOperScen> EpfdSatOpersScen { get; set; }
        public List<DbaxScenarioDelete> ScenarioDeletes { get; set; }

        internal void Process()
        {
            // Deleting first keeps a result from an earlier run from being taken as this run's
            // result.
            if (File.Exists(OutFile)) { Dbax32wrapperUtils.SafeDelete(OutFile); };
            // A Req value with no case here does nothing, so no output file is written for it.
            switch (Req)
            {
                // For this read the JSON file carries only the status; the rows go to OutFile with
                // .xml appended.
                case RequestType.IENumerableRead: Dbax32.JQueryFile_IENumerable(SqlString, DbFile, OutFile); break;
                case RequestType.NonQueryNoParam: Dbax32.JQueryFile_NonQueryNoParam(SqlString, DbFile, OutFile); break;

                case RequestType.WritePredefinedAssignments:
                    DbaxAssignment.JWritePredefinedAssignments(DbFile, OutFile, Assgns); break;

                case RequestType.WriteMaskInformation:
                    DbaxMaskRecord.JWriteMaskTables(DbFile, OutFile, MaskRecs); break;

                case RequestType.WriteResultRecord:
                    DbaxResultRecord.JWriteResultRecord(DbFile, OutFile, ResultRecord); break;

                case RequestType.UpdateElev: DbaxEpfdElev.JWriteElev(DbFile, OutFile, EpfdElevs); break;
                case RequestType.UpdateMethod: DbaxEpfdMethod.JWriteMethod(DbFile, OutFile, EpfdMethod); break;
                case RequestType.UpdateNonGeo: DbaxEpfdDistrib.JWriteDistrib(DbFile, OutFile, EpfdDistrib); break;
                case RequestType.UpdateSatOper: DbaxEpfdSatOper.JWriteSatOper(DbFile, OutFile, EpfdSatOpers); break;
                case RequestType.UpdateOrbits: DbaxEpfdOrbit.JWriteOrbitAltitude(DbFile, OutFile, EpfdOrbits); break;
                case RequestType.UpdateOrbitsV10: DbaxEpfdOrbit.JWriteOrbitAltitudeV10(DbFile, OutFile, EpfdOrbits); break;
                case RequestType.MaskOperation: DbaxMask.MaskOp(DbFile, OutFile, Mask); break;
                case RequestType.WriteEpfdParam: DbaxEpfdParam.JWriteParam(DbFile, OutFile, EpfdParams); break;
                case RequestType.WriteEpfdFreq: DbaxEpfdFreq.JWriteFreq(DbFile, OutFile, EpfdFreqs); break;
                case RequestType.WriteSatOperScen: DbaxEpfdSatOperScen.JWriteSatOper(DbFile, OutFile, EpfdSatOpersScen); break;
                case RequestType.DeleteScenario: DbaxScenarioDelete.JDeleteScenario(DbFile, OutFile, ScenarioDeletes); break;
            }

        }
    }

    /// <summary>
    /// With DataContract on the class, Json.NET serializes only the members marked DataMember.
    /// Dbax32 and the DbaxEpfd writers set only Success and Message, leaving RunId, RawOutput and
    /// EpfdMaskStatus at their defaults.
    /// </summary>
    [DataContract]
    public class JsonQueryOut
    {
        public JsonQueryOut() { }
        [DataMember] public bool Success { get; set; }
        [DataMember] public string Message { get; set; }
        [DataMember] public int RunId { get; set; }

        [DataMember] public DataTable RawOutput { get; set; }

        [DataMember] public stEpfdStatus EpfdMaskStatus { get; set; }
    }
}
