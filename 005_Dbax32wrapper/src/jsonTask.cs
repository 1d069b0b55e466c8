/*
 * Carries one request for the wrapper: the request type, SQL text, database file, status file and
 * the payload for whichever writer applies, and Process dispatches it to that writer. Only the
 * fields the chosen case reads need to be set; the others may stay null. Process ignores each
 * handler's returned string, so the outcome is known only through whatever the handler wrote to
 * OutFile.
 */
using System.Collections.Generic;
using System.IO;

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

        internal void Process()
		{
            // An existing OutFile is cleared before dispatch, since each handler writes its status
            // only after its database work finishes.
            if (File.Exists(OutFile)) Dbax32wrapperUtils.SafeDelete(OutFile);

            // A Req value not listed below matches no case, so nothing runs and no new OutFile is
            // written.
            switch (this.Req)
            {
                case RequestType.IENumerableRead:
                    // SqlString reaches the provider unchanged; this read also writes the fetched
                    // rows to OutFile with ".xml" appended.
                    Dbax32.JQueryFile_IENumerable(this.SqlString, this.DbFile, this.OutFile);
                    break;
                case RequestType.NonQueryNoParam:
                    Dbax32.JQueryFile_NonQueryNoParam(this.SqlString, this.DbFile, this.OutFile);
                    break;
                case RequestType.WritePredefinedAssignments:
                    DbaxAssignment.JWritePredefinedAssignments(this.DbFile, this.OutFile, Assgns);
                    break;
                case RequestType.WriteMaskInformation:
                    DbaxMaskRecord.JWriteMaskTables(this.DbFile, this.OutFile, MaskRecs);
                    break;
                case RequestType.WriteResultRecord:
                    DbaxResultRecord.JWriteResultRecord(this.DbFile, this.OutFile, ResultRecord);
                    break;
                case RequestType.UpdateElev:
                    DbaxEpfdElev.JWriteElev(this.DbFile, this.OutFile, EpfdElevs);
                    break;
                case RequestType.UpdateMethod:
                    DbaxEpfdMethod.JWriteMethod(this.DbFile, this.OutFile, EpfdMethod);
                    break;
                case RequestType.UpdateNonGeo:
                    DbaxEpfdDistrib.JWriteDistrib(this.DbFile, this.OutFile, EpfdDistrib);
                    break;
                case RequestType.UpdateSatOper:
                    DbaxEpfdSatOper.JWriteSatOper(this.DbFile, this.OutFile, EpfdSatOpers);
                    break;
                case RequestType.UpdateOrbits:
                    DbaxEpfdOrbit.JWriteOrbitAltitude(this.DbFile, this.OutFile, EpfdOrbits);
                    break;
                case RequestType.MaskOperation:
                    DbaxMask.MaskOp(this.DbFile, this.OutFile, this.Mask);
                    break;
            }
		}
	}
}
