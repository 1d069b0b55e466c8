/*
 * Runs one extract, store or delete operation on a mask database through a native 32-bit library,
 * then writes the native status code to a JSON result file. The library's functions are bound by
 * P/Invoke, and MaskOp picks one of them from the MaskOperation property.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Dbax32wrapper
{
    public class DbaxMask
    {
        public uint ntc_id { get; set; }
        public uint mask_id { get; set; }
        public string out_file { get; set; }
        public MaskOperation MaskOperation { get; set; }

        //Masks dll info
        const string DLL_NAME = "EpfdMasksApi.dll";

        [DllImport(DLL_NAME, EntryPoint = "_EPFD_Masks_Extract@16", CharSet = CharSet.Unicode)]
        public static extern stEpfdStatus EPFD_Masks_Extract(uint inNoticeID, uint inMaskID, string inMasksDBPath, string inMasksXMLFilePath);
        [DllImport(DLL_NAME, EntryPoint = "_EPFD_Masks_Count@12", CharSet = CharSet.Unicode)]
        public static extern stEpfdStatus EPFD_Masks_Count(uint inNoticeID, string inMasksDBPath, out int outNumMasks);
        [DllImport(DLL_NAME, EntryPoint = "EPFD_Masks_List", CharSet = CharSet.Unicode)]
        public static extern stEpfdStatus EPFD_Masks_List(uint inNoticeID, StringBuilder inMasksDBPath, ref uint outMaskIDList, StringBuilder outF_mask);
        [DllImport(DLL_NAME, EntryPoint = "EPFD_Masks_List2", CharSet = CharSet.Unicode)]
        public static extern stEpfdStatus EPFD_Masks_List2(uint inNoticeID, StringBuilder inMasksDBPath, ref uint outMaskIDList, StringBuilder outF_mask, StringBuilder outF_mask_type);
        [DllImport(DLL_NAME, EntryPoint = "_EPFD_Masks_DeleteRecord@12", CharSet = CharSet.Unicode)]
        public static extern stEpfdStatus EPFD_Masks_DeleteRecord(uint inNoticeID, uint inMaskID, string inMasksDBPath);
        [DllImport(DLL_NAME, EntryPoint = "_EPFD_Masks_Store@16", CharSet = CharSet.Unicode)]
        public static extern stEpfdStatus EPFD_Masks_Store(uint inNoticeID, uint inMaskID, string inMasksDBPath, string inMasksXMLFilePath);

        /// <summary>
        /// out_file is passed as the XML path for Extract and Store; Delete takes no file path.
        /// </summary>
        public static string MaskOp(string dbFile, string jsonFile, DbaxMask m)
        {
            var message = string.Empty;
            var jsonReturnBack = new JsonQueryOut()
            {
            };

            // EPFD_WC_UNKNOWN remains the reported status if MaskOperation matches none of the
            // three cases.
            stEpfdStatus returnStatus = stEpfdStatus.EPFD_WC_UNKNOWN;

            switch(m.MaskOperation)
            {
                case MaskOperation.Extract:
                    returnStatus = EPFD_Masks_Extract(m.ntc_id, m.mask_id, dbFile, m.out_file);
                break;
                case MaskOperation.Store:
                    returnStatus = EPFD_Masks_Store(m.ntc_id, m.mask_id, dbFile, m.out_file);
                    break;
                case MaskOperation.Delete:
                    returnStatus = EPFD_Masks_DeleteRecord(m.ntc_id, m.mask_id, dbFile);
                    break;
            }
            
            try
            {
                using (StreamWriter outputFile = new StreamWriter(jsonFile, false))
                {
                    // The native result is carried only in EpfdMaskStatus. message is still empty
                    // here, so Success is true whenever this file gets written, and readers must
                    // look at the status code for the outcome.
                    jsonReturnBack.Success = string.IsNullOrEmpty(message);
                    jsonReturnBack.Message = message;
                    jsonReturnBack.EpfdMaskStatus = returnStatus;

                    string jsonString = JsonConvert.SerializeObject(jsonReturnBack, Newtonsoft.Json.Formatting.None);
                    outputFile.Write(jsonString);
                }
            }
            catch (Exception)
            {
                message = "Error writing Json file";
            }
            return message;
        }
    }
}
