using Newtonsoft.Json;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Dbax32wrapper
{
    /// <summary>
    /// Runs one extract, store or delete call in the native mask library and reports the native
    /// status in the JSON file.
    /// </summary>
    public class DbaxMask
    {
        private const string DLL_NAME = "EpfdMasksApi.dll";
        public uint ntc_id { get; set; }
        public uint mask_id { get; set; }
        public string out_file { get; set; }

       public MaskOperation MaskOperation { get; set; }


        //        EXPORT EPFD_WC_STATUS WINAPI EPFD_Masks_Extract(const unsigned int inNoticeID, const unsigned int inMaskID,
        //const wchar_t* const inMasksDBPath, const wchar_t* const inMasksXMLFilePath);
            [DllImport(DLL_NAME, EntryPoint = "_EPFD_Masks_Extract@16", CharSet = CharSet.Unicode)]
        public static extern stEpfdStatus EPFD_Masks_Extract(uint inNoticeID, uint inMaskID, 
            string inMasksDBPath, string inMasksXMLFilePath);

        //EPFD_WC_STATUS WINAPI EPFD_Masks_Count(const unsigned int inNoticeID, const wchar_t* const inMasksDBPath,
        //unsigned int* const outNumMasks);// outNumMasks must point to a valid, existing address
        [DllImport(DLL_NAME, EntryPoint = "_EPFD_Masks_Count@12", CharSet = CharSet.Unicode)]
        public static extern stEpfdStatus EPFD_Masks_Count(uint inNoticeID, string inMasksDBPath, out int outNumMasks);

        //EPFD_WC_STATUS WINAPI EPFD_Masks_List(const unsigned int inNoticeID, wchar_t* const inMasksDBPath,
        //unsigned int* const outMaskIDList, wchar_t* const outF_mask);
        [DllImport(DLL_NAME, EntryPoint = "EPFD_Masks_List", CharSet = CharSet.Unicode)]
        public static extern stEpfdStatus EPFD_Masks_List(uint inNoticeID, StringBuilder inMasksDBPath,
            ref UInt32 outMaskIDList, StringBuilder outF_mask);

        //EPFD_WC_STATUS WINAPI EPFD_Masks_List2(const unsigned int inNoticeID,
        //    wchar_t* const inMasksDBPath,
        //    unsigned int* const outMaskIDList, wchar_t* const outF_mask, wchar_t* const outF_mask_type);
        [DllImport(DLL_NAME, EntryPoint = "EPFD_Masks_List2", CharSet = CharSet.Unicode)]
        public static extern stEpfdStatus EPFD_Masks_List2(uint inNoticeID, StringBuilder inMasksDBPath,
            ref UInt32 outMaskIDList, StringBuilder outF_mask, StringBuilder outF_mask_type);

        //EPFD_WC_STATUS WINAPI EPFD_Masks_DeleteRecord(const unsigned int inNoticeID, const unsigned int inMaskID,
        //const wchar_t* const inMasksDBPath);
        [DllImport(DLL_NAME, EntryPoint = "_EPFD_Masks_DeleteRecord@12", CharSet = CharSet.Unicode)]
        public static extern stEpfdStatus EPFD_Masks_DeleteRecord(uint inNoticeID, uint inMaskID,
            string inMasksDBPath);


        //        EXPORT EPFD_WC_STATUS WINAPI EPFD_Masks_Store(const unsigned int inNoticeID, const unsigned int inMaskID,
        //const wchar_t* const inMasksDBPath, const wchar_t* const inMasksXMLFilePath);
        [DllImport(DLL_NAME, EntryPoint = "_EPFD_Masks_Store@16", CharSet = CharSet.Unicode)]
        public static extern stEpfdStatus EPFD_Masks_Store(uint inNoticeID, uint inMaskID,
            string inMasksDBPath, string inMasksXMLFilePath);



        #region public methods

        /// <summary>
        /// errorMessage is never set before the result is written, so Success is true even when the
        /// native call fails. Callers must read EpfdMaskStatus.
        /// </summary>
        public static string MaskOp(string dbFile, string jsonFile,  DbaxMask m)
        {
            string errorMessage = string.Empty;

            // run mask export dll
            stEpfdStatus maskStatus = stEpfdStatus.EPFD_WC_UNKNOWN;
            // An operation value outside the three cases makes no native call and reports
            // EPFD_WC_UNKNOWN.
            switch (m.MaskOperation)
            {
                case MaskOperation.Extract:
                    maskStatus = EPFD_Masks_Extract(m.ntc_id, m.mask_id, dbFile, m.out_file);
                    break;
                case MaskOperation.Store:
                    maskStatus = EPFD_Masks_Store(m.ntc_id, m.mask_id, dbFile, m.out_file);
                    break;
                case MaskOperation.Delete:
                    // Delete takes no file, so out_file is ignored here.
                    maskStatus = EPFD_Masks_DeleteRecord(m.ntc_id, m.mask_id, dbFile);
                    break;
            }
            // write result
            try
            {
                // Only a failure to write the status file produces a non-empty return value.
                using (StreamWriter output = new StreamWriter(jsonFile, false))
                {
                    JsonQueryOut retval = new JsonQueryOut();
                    retval.Success = string.IsNullOrEmpty(errorMessage);
                    retval.Message = errorMessage;
                    retval.EpfdMaskStatus = maskStatus;
                    var serializedResult = JsonConvert.SerializeObject(retval, Formatting.None);
                    output.Write(serializedResult);
                }
            }
            catch (Exception ex)
            {
                errorMessage = "Error writing Json file";
            }
 
            return errorMessage;
        }
        #endregion public methods
    }

}
