using System.Data;
using System.Runtime.Serialization;

namespace Dbax32wrapper
{
    /// <summary>
    /// With DataContract, Json.NET serializes only members marked DataMember.
    /// </summary>
    [DataContract]
    public class JsonQueryOut
    {
        public JsonQueryOut() { }
        // the name of the data property cannot
        // be data, as it conflicts with xml
        [DataMember]
        public bool Success { get; set; }
        [DataMember]
        public string Message { get; set; }
        [DataMember]
        public int RunId { get; set; }
        [DataMember]
        public DataTable RawOutput { get; set; }
        /// <summary>
        /// The writers here set only Success and Message, so RunId serializes as 0 and the others
        /// as null.
        /// </summary>
        [DataMember]
        public stEpfdStatus EpfdMaskStatus { get; set; }
    }
}
