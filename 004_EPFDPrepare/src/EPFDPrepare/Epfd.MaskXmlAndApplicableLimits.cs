/*
 * Reads a satellite-system mask XML file into a MaskItemDetailed and checks it against the limit
 * rows in limits. Problems that still leave usable data are collected as error and warning
 * strings; only a file that cannot be used returns null with a fatal message. RenumberNtc extracts
 * a stored mask to a temp file through EPFD_Masks_Wrapper, rewrites its ids with ModifyMask, and
 * stores it back. The three CreateApplicable methods query a notice file through DB and match its
 * groups, frequencies or scenario bands against limits_full rows, filtering by date, reference and
 * direction. The group and scenario variants also reset and refill the shared
 * GlobalApplicableLimits list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using Dbax32wrapper;


namespace EPFDPrepare
{
  public static partial class Epfd
  {
    /// <summary>
    /// Loads the file, with schema validation when validate is true, then finds the mask element
    /// and reads its attributes. Each attribute that is missing or unparsable adds an entry to
    /// _errors and falls back to a default, so reading continues. Callers must check fatal first,
    /// because a null result comes with a message in fatal.
    /// </summary>
    public static MaskItemDetailed GetMaskData(string file, out string fatal, bool validate)
    {
      // Holds schema validation events as (severity, message, line, position). It is filled only
      // when validate is true and is handed to the result as _xmlValidation.
      List<Tuple<string, string, int, int>> out_val = new List<Tuple<string, string, int, int>>();
      MaskItemDetailed maskItem = new MaskItemDetailed()
      {
        _errors = new List<string>(),
        _warnings = new List<string>()
      };
      fatal = null;
      string maskIdText;
      string refBwText;
      string lowFreqText;
      string highFreqText;
      string esIdText;
      MaskType type = MaskType.NULL;
      string basePath = "";
      XmlDocument xmlDocument = new XmlDocument();
      using (StreamReader streamReader = new StreamReader(file))
      {
        XmlReaderSettings settings = new XmlReaderSettings();
        if (validate)
        {
          // The schema is added with an empty target namespace from the relative path
          // mask_schema.xsd.
          settings.Schemas.Add("", "mask_schema.xsd");
          settings.ValidationType = ValidationType.Schema;
          // With a handler attached, schema violations are passed to out_val instead of being
          // thrown by Load. An invalid but well-formed file therefore still loads, and only
          // unreadable XML reaches the catch below.
          settings.ValidationEventHandler += (sender, e) => xmlSettingsValidationEventHandler(sender, e, ref out_val);
          settings.ValidationFlags = System.Xml.Schema.XmlSchemaValidationFlags.ProcessInlineSchema | System.Xml.Schema.XmlSchemaValidationFlags.ProcessSchemaLocation | System.Xml.Schema.XmlSchemaValidationFlags.ReportValidationWarnings | System.Xml.Schema.XmlSchemaValidationFlags.ProcessIdentityConstraints | System.Xml.Schema.XmlSchemaValidationFlags.AllowXmlAttributes;
        }
        else
          settings.ValidationType = ValidationType.None;
        using (XmlReader reader = XmlReader.Create(streamReader, settings))
        {
          try
          {
            xmlDocument.Load(reader);
          }
          catch (Exception ex)
          {
            // fatal carries the reason and null is returned; no partial MaskItemDetailed is
            // produced.
            fatal = "Error reading mask data: " + ex.Message;
            return null;
          }
        }
      }
      if (xmlDocument.SelectSingleNode("/satellite_system") == null)
      {
        fatal = "No satellite_system node is present in the file " + file + ". Please check if it is in correct format";
        return null;
      }
      // The null-conditional gives null for an absent attribute, which the checks below turn into
      // an error plus a default value.
      string satName = xmlDocument.SelectSingleNode("/satellite_system/@sat_name")?.Value;
      string ntcId = xmlDocument.SelectSingleNode("/satellite_system/@ntc_id")?.Value;
      if (ntcId == null)
      {
        maskItem._errors.Add("No ntc_id is present in the mask. Please check if it is in correct format");
        // "0" is a parsable placeholder, so the notice id parse at the end does not add a second
        // error for the same problem.
        ntcId = "0";
      }
      if (satName == null)
      {
        maskItem._errors.Add("No sat_name is present in the mask. Please check if it is in correct format");
        satName = string.Empty;
      }
      // These three checks are not exclusive, and each later match overwrites type and basePath.
      // If several mask elements are present, pfd_mask wins over eirp_mask_es, which wins over
      // eirp_mask_ss. basePath ends in "/@", so appending a name selects an attribute of that
      // element.
      if (xmlDocument.SelectSingleNode("/satellite_system/eirp_mask_ss") != null)
      {
        type = MaskType.EIRP_SS;
        basePath = "/satellite_system/eirp_mask_ss/@";
        maskItem.Type = type;
        maskItem.DataType = "off-axis";
      }
      if (xmlDocument.SelectSingleNode("/satellite_system/eirp_mask_es") != null)
      {
        type = MaskType.EIRP_ES;
        basePath = "/satellite_system/eirp_mask_es/@";
        maskItem.Type = type;
        maskItem.DataType = "off-axis";
      }
      // EIRP masks always get DataType "off-axis"; a PFD mask takes it from its own type
      // attribute, or "NOT DEFINED" when that attribute is missing.
      if (xmlDocument.SelectSingleNode("/satellite_system/pfd_mask") != null)
      {
        type = MaskType.PFD;
        basePath = "/satellite_system/pfd_mask/@";
        if (xmlDocument.SelectSingleNode("/satellite_system/pfd_mask/@type") == null)
        {
          maskItem._errors.Add("No type of pfd mask is given in the mask. Please check if it is in correct format");
          maskItem.DataType = "NOT DEFINED";
        }
        else
          maskItem.DataType = xmlDocument.SelectSingleNode(basePath + "type").Value;
        maskItem.Type = type;
      }
      if (type == MaskType.NULL)
      {
        fatal = "No accepted type of mask found in the file " + file + ".\r\nPlease check if it is in correct format (EIRP_SS, EIRP_ES, PFD)";
        return null;
      }
      // refbw_khz is optional, and null here later leaves Reference_Bandwidth_kHz null without
      // adding an error.
      if (xmlDocument.SelectSingleNode(basePath + "refbw_khz") != null)
        refBwText = xmlDocument.SelectSingleNode(basePath + "refbw_khz").Value;
      else
        refBwText = null;
      // A missing attribute makes SelectSingleNode return null, so .Value throws. One error is
      // logged, and all three texts are set to "0" together.
      try
      {
        maskIdText = xmlDocument.SelectSingleNode(basePath + "mask_id").Value;
        lowFreqText = xmlDocument.SelectSingleNode(basePath + "low_freq_mhz").Value;
        highFreqText = xmlDocument.SelectSingleNode(basePath + "high_freq_mhz").Value;
      }
      catch
      {
        maskItem._errors.Add("Error reading basic parameters of the mask");
        maskIdText = "0";
        lowFreqText = "0";
        highFreqText = "0";
      }
      double low_freq = 0.0;
      double high_freq = 0.0;
      // The invariant culture makes "." the decimal separator whatever the machine locale, so
      // "10.7" parses as 10.7.
      if (!double.TryParse(lowFreqText, NumberStyles.Float, CultureInfo.InvariantCulture, out low_freq))
      {
        maskItem._errors.Add("Low frequency is not in valid numerical format");
        low_freq = 0.0;
      }
      if (!double.TryParse(highFreqText, NumberStyles.Float, CultureInfo.InvariantCulture, out high_freq))
      {
        maskItem._errors.Add("High frequency is not in valid numerical format");
        high_freq = 0.0;
      }
      // Keeps limits whose range strictly overlaps the mask band; touching edges do not count. For
      // a mask from 10700 to 12750 MHz, a limit from 12750 to 13250 fails because 12750 < 12750 is
      // false.
      List<DataRow> limitRows = limits.Where(r => r.Field<double>("min") < high_freq && r.Field<double>("max") > low_freq).ToList();
      // The mask type picks the link direction: EIRP_SS keeps "is", EIRP_ES keeps "up" and PFD
      // keeps "down". _EmiRcp is "R" for EIRP_ES and "E" for the other two.
      switch (type)
      {
        case MaskType.EIRP_SS:
          limitRows = limitRows.Where(r => r.Field<string>("link_direction").Equals("is")).ToList();
          maskItem._EmiRcp = "E";
          break;
        case MaskType.EIRP_ES:
          limitRows = limitRows.Where(r => r.Field<string>("link_direction").Equals("up")).ToList();
          maskItem._EmiRcp = "R";
          break;
        case MaskType.PFD:
          limitRows = limitRows.Where(r => r.Field<string>("link_direction").Equals("down")).ToList();
          maskItem._EmiRcp = "E";
          break;
      }
      // An empty match is only an error; the mask is still returned, and the bandwidth check below
      // is then skipped.
      if (!limitRows.Any())
        maskItem._errors.Add(string.Format("Given frequency range of the mask - {0} MHz to {1} MHz and type - '{2}' does not correspond to any Article 22 limit (i.e. there are no limits for the given frequency range and transmission direction)", low_freq, high_freq, Epfd.MaskTypeName[type]));
      maskItem.Reference_Bandwidth_kHz = null;
      if (!string.IsNullOrEmpty(refBwText))
      {
        int refBw;
        // Unlike the frequencies, this uses the current culture and integer style. A value such as
        // "4.5" fails and becomes 0.
        if (!int.TryParse(refBwText, out refBw))
        {
          maskItem._errors.Add("Reference bandwidth (in kHz) is not in valid numerical format");
          refBw = 0;
        }
        maskItem.Reference_Bandwidth_kHz = refBw;
        // Collects the distinct rf_band_wdth values of the matched limits. For example, with
        // bandwidths {40, 1000} and refBw 4, the error lists "40, 1000".
        List<int> bandwidths = limitRows.Select(r => r.Field<int>("rf_band_wdth")).Distinct().ToList();
        if (bandwidths.Any() && !bandwidths.Contains(refBw))
          maskItem._errors.Add(string.Format("For given type of the mask - '{0}' there are no Article 22 limits which are using given reference bandwidth of the mask - {1} kHz.\r\nAvailable reference bandwidthes are: {2} kHz.\r\nPlease provide the mask with appropriate refBW.", Epfd.MaskTypeName[type], refBw, string.Join(", ", bandwidths)));
      }
      // ES_ID is read only for EIRP_ES masks. If the attribute is missing, .Value throws, the
      // empty catch swallows it, and EsId is left unset with no error.
      if (maskItem.Type == MaskType.EIRP_ES)
      {
        try
        {
          esIdText = xmlDocument.SelectSingleNode(basePath + "ES_ID").Value;
          if (!string.IsNullOrEmpty(esIdText))
          {
            int esId;
            if (!int.TryParse(esIdText, out esId))
            {
              maskItem._errors.Add("ES Id is not in valid numerical format");
              maskItem.EsId = null;
            }
            else
            {
              maskItem.EsId = esId;
              // A negative ES_ID adds no warning.
              if (esId > -1)
                maskItem._warnings.Add("ES_ID is greater that -1. Any ES_ID > -1 points to specific earth station in e_as_stn table of SRS data. In case typical earth station is used please correct ES_ID to -1");
            }
          }
        }
        catch
        {
        }
      }
      maskItem._Satellite_Name = satName;
      maskItem.LowFrequency = low_freq;
      maskItem.HighFrequency = high_freq;
      int noticeId;
      // If parsing fails, noticeId stays 0 and an error is recorded. For example, "12a" is stored
      // as 0.
      if (!int.TryParse(ntcId, out noticeId))
        maskItem._errors.Add("Notice ID is not in valid numerical format");
      maskItem._NoticeID = noticeId;
      int maskId;
      if (!int.TryParse(maskIdText, out maskId))
        maskItem._errors.Add("Mask ID is not in valid numerical format");
      maskItem.MaskID = maskId;
      // The validation list is attached even when it is empty, as it is whenever validate is
      // false.
      maskItem._xmlValidation = out_val;
      xmlDocument = null;
      return maskItem;
    }

   
    /// <summary>
    /// Turns a validation event into a tuple tagged "WARNING" or "ERROR" with the schema
    /// exception's line and position. Any other severity is ignored. The list arrives by ref
    /// through the lambda in GetMaskData, which captures out_val.
    /// </summary>
    private static void xmlSettingsValidationEventHandler(
      object sender,
      System.Xml.Schema.ValidationEventArgs e,
      ref List<Tuple<string, string, int, int>> val_err)
    {
      if (e.Severity == System.Xml.Schema.XmlSeverityType.Warning)
      {
        Tuple<string, string, int, int> tuple = new Tuple<string, string, int, int>("WARNING", e.Message, e.Exception.LineNumber, e.Exception.LinePosition);
        val_err.Add(tuple);
      }
      else
      {
        if (e.Severity != System.Xml.Schema.XmlSeverityType.Error)
          return;
        Tuple<string, string, int, int> tuple = new Tuple<string, string, int, int>("ERROR", e.Message, e.Exception.LineNumber, e.Exception.LinePosition);
        val_err.Add(tuple);
      }
    }

    

    public static bool RenumberNtc(string file, uint ntc_id, uint mask_id, int new_ntc_id)
    {
      bool success = true;
      // GetTempFileName creates an empty file on disk, which is removed at the end whatever the
      // outcome.
      string fileName = Path.GetTempFileName();
      // The steps are extract to a temp file, rewrite the ntc_id in the copy, store it under the
      // new id, and only then delete the mask stored under the old id, so a failed store leaves
      // the mask where it was.
      if (Epfd.EPFD_Masks_Wrapper(ntc_id, mask_id, file, fileName, MaskOperation.Extract) != stEpfdStatus.EPFD_OKAY)
        success = false;
      else
      {
        // Passing -1.0 for both frequencies and a null eSId makes ModifyMask change only ntc_id
        // and mask_id in the extracted copy.
        Epfd.ModifyMask(fileName, new_ntc_id, (int) mask_id, -1.0, -1.0, null);
        if (Epfd.EPFD_Masks_Wrapper((uint) new_ntc_id, mask_id, file, fileName, MaskOperation.Store) != stEpfdStatus.EPFD_OKAY)
          success = false;
        // Storing under the same id has already replaced the mask, which must not be deleted then.
        else if (new_ntc_id != ntc_id && Epfd.EPFD_Masks_Wrapper(ntc_id, mask_id, file, string.Empty, MaskOperation.Delete) != stEpfdStatus.EPFD_OKAY)
          success = false;
      }
      // Cleanup failures are ignored and do not affect the returned success flag.
      if (File.Exists(fileName))
      {
        try
        {
          File.Delete(fileName);
        }
        catch
        {
        }
      }
      return success;
    }

    /// <summary>
    /// Rewrites attributes of a mask file in place. It finds the mask element with the same
    /// precedence as GetMaskData, where a later match overwrites path. mask_id and ntc_id are
    /// always set; ES_ID is set only for eirp_mask_es when eSId has a value. Values are formatted
    /// with Epfd.ci. A failed save is shown in a message box, not thrown or returned.
    /// </summary>
    public static void ModifyMask(
      string file,
      int ntc_id,
      int mask_id,
      double min_freq,
      double max_freq,
      int? eSId)
    {
      XmlReaderSettings settings = new XmlReaderSettings();
      settings.ValidationFlags = System.Xml.Schema.XmlSchemaValidationFlags.ProcessInlineSchema | System.Xml.Schema.XmlSchemaValidationFlags.ProcessSchemaLocation | System.Xml.Schema.XmlSchemaValidationFlags.ReportValidationWarnings | System.Xml.Schema.XmlSchemaValidationFlags.ProcessIdentityConstraints | System.Xml.Schema.XmlSchemaValidationFlags.AllowXmlAttributes;
      XmlDocument xmlDocument = new XmlDocument();
      using (FileStream fileStream = File.OpenRead(file))
      using (XmlReader reader = XmlReader.Create(fileStream, settings))
        xmlDocument.Load(reader);
      string path = "";
      if (xmlDocument.SelectSingleNode("/satellite_system/eirp_mask_ss") != null)
        path = "/satellite_system/eirp_mask_ss/@";
      if (xmlDocument.SelectSingleNode("/satellite_system/eirp_mask_es") != null)
      {
        path = "/satellite_system/eirp_mask_es/@";
        if (eSId.HasValue)
          xmlDocument.SelectSingleNode(path + "ES_ID").Value = eSId.Value.ToString(Epfd.ci);
      }
      if (xmlDocument.SelectSingleNode("/satellite_system/pfd_mask") != null)
        path = "/satellite_system/pfd_mask/@";
      xmlDocument.SelectSingleNode(path + "mask_id").Value = mask_id.ToString(Epfd.ci);
      xmlDocument.SelectSingleNode("/satellite_system/@ntc_id").Value = ntc_id.ToString(Epfd.ci);
      // -1.0 marks a frequency to be left as it is; any other value, including 0, is written.
      if (min_freq != -1.0)
        xmlDocument.SelectSingleNode(path + "low_freq_mhz").Value = min_freq.ToString(Epfd.ci);
      if (max_freq != -1.0)
        xmlDocument.SelectSingleNode(path + "high_freq_mhz").Value = max_freq.ToString(Epfd.ci);
      try
      {
        xmlDocument.Save(file);
      }
      catch (Exception ex)
      {
        string message = "Error saving mask file: " + ex.Message;
        MessageBox.Show(message);
      }
    }

    /// <summary>
    /// Adds a detail line for three known status codes and "unknown" for all others, then shows the
    /// text in a modal error box.
    /// </summary>
    public static void ShowMaskError(stEpfdStatus res, string Message)
    {
      string text = Message + "\r\n";
      switch (res)
      {
        case stEpfdStatus.EPFD_EC_XML:
          text += "Details: Problem with XML file";
          break;
        case stEpfdStatus.EPFD_EC_STNCLS:
          text += "Details: Problem class station unknown";
          break;
        case stEpfdStatus.EPFD_EC_MASK_XML:
          text += "Details: Value of input parameters in Masks store function is different from values in XML file.";
          break;
        default:
          text += "Details: unknown";
          break;
      }
      MessageBox.Show(text, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
    }

    /// <summary>
    /// For each group of the notice, the method visits each of its frequencies and each limit row
    /// overlapping that frequency. It keeps a limit when its start date is not after the group
    /// date, it is not a "9.7" reference on a native notice, and its direction suits the group's
    /// emi_rcp. It returns one tuple per (group, direction, bandwidth), widened to cover all kept
    /// limits, and fills GlobalApplicableLimits with each distinct kept limit.
    /// </summary>
    public static List<Epfd.LimitTuple> CreateApplicableGroupMasks(
      string file,
      int working_ntc_id)
    {
      List<Epfd.LimitTuple> limitTupleList = new List<Epfd.LimitTuple>();
      // The shared list is replaced, not appended to. CreateApplicableScenarioLimits also replaces
      // it, so it holds the results of whichever of the two ran last.
      Epfd.GlobalApplicableLimits = new List<Epfd.LimitTuple>();

      // The first row of the notice query supplies d_rcv and ntf_rsn. If d_rcv is null, the
      // current time is used instead.
      IEnumerable<DataRow> ntcResult = DB.QueryFile_IENumerableWrapper(DB.GetNoticeDateRcv, file, out bool _, working_ntc_id);
      DateTime d_rcv = DateTime.Now;
      if (!ntcResult.First().IsNull("d_rcv"))
        d_rcv = ntcResult.First().Field<DateTime>("d_rcv");
      // A notice counts as native when ntf_rsn is "N". Native notices drop limits whose
      // rr_reference contains "9.7".
      bool isNative = ntcResult.First().Field<string>("ntf_rsn").Equals("N");
      ILookup<int, DataRow> freqsByGroup = null;
      Dictionary<(int, string, int), Epfd.LimitTuple> limitsByKey = new Dictionary<(int, string, int), Epfd.LimitTuple>();
      HashSet<(int, string, int, double, double, string)> addedLimits = new HashSet<(int, string, int, double, double, string)>();
      foreach (DataRow grpRow in DB.QueryFile_IENumerableWrapper(DB.GetGrpIdsFromNotice, file, out bool _, working_ntc_id))
      {
        string emi_rcp = grpRow.Field<string>("emi_rcp");
        int grp = grpRow.Field<int>("grp_id");
        double groupFreqMin = grpRow.Field<double>("freq_min");
        double groupFreqMax = grpRow.Field<double>("freq_max");
        // The group date is d_prot_eff when present, otherwise the group's d_rcv, otherwise the
        // notice's d_rcv.
        DateTime grpDate = grpRow.IsNull("d_prot_eff") ? (grpRow.IsNull("d_rcv") ? d_rcv : grpRow.Field<DateTime>("d_rcv")) : grpRow.Field<DateTime>("d_prot_eff");
        // A group date on or before the cutoff built here is treated as missing and replaced by
        // the notice date.
        if (grpDate <= new DateTime(1900, 1, 1))
          grpDate = d_rcv;
        // The frequency lookup is built once, on the first group, and reused. ToLookup groups rows
        // by grp_id, so a group with no frequencies yields an empty sequence rather than an error.
        if (freqsByGroup == null)
          freqsByGroup = DB.QueryFile_IENumerableWrapper(DB.GetFreqsFromFreqForNotice, file, out bool _, working_ntc_id).ToLookup(f => f.Field<int>("grp_id"));
        using (IEnumerator<DataRow> enumerator = freqsByGroup[grp].GetEnumerator())
        {
          while (enumerator.MoveNext())
          {
            DataRow freqRow = enumerator.Current;
            // Uses the same strict overlap as GetMaskData, but tested against each frequency row
            // rather than the whole group band.
            foreach (DataRow limit in limits_full.Where(row => row.Field<double>("min") < freqRow.Field<double>("freq_max") && row.Field<double>("max") > freqRow.Field<double>("freq_min")))
            {
              // A missing valid_from gets a very early date, so that limit passes the date test
              // for any group dated after it.
              DateTime d_start = limit.IsNull("valid_from") ? new DateTime(1899, 1, 1) : limit.Field<DateTime>("valid_from");
              // A limit whose valid_from equals this one fixed date is compared using the earlier
              // fixed date instead.
              if (d_start == new DateTime(2025, 1, 1))
                d_start = new DateTime(2023, 12, 16);
              // Limits starting on the group date itself are kept; only those starting later are
              // skipped.
              if (!(d_start > grpDate))
              {
                double lim_freq_min = limit.Field<double>("min");
                double lim_freq_max = limit.Field<double>("max");
                int rf_band_wdth = limit.Field<int>("rf_band_wdth");
                string direction = limit.Field<string>("link_direction");
                string rr_reference = limit.Field<string>("rr_reference");
                if (!(rr_reference.Contains("9.7") & isNative))
                {
                  // Emitting groups ("E") skip uplink limits, and the next test makes receiving
                  // groups ("R") skip "is" and "down" limits. Any other emi_rcp value keeps every
                  // direction.
                  if (!direction.Equals("up") || !emi_rcp.Equals("E"))
                  {
                    if ((!direction.Equals("is") && !direction.Equals("down")) || !emi_rcp.Equals("R"))
                    {
                      Epfd.LimitTuple limitTuple;
                      // Limits sharing a key are merged by widening the range. For example,
                      // 10700–11700 and 11700–12200 give one tuple from 10700 to 12200. The merged
                      // tuple keeps rr_reference empty.
                      if (!limitsByKey.TryGetValue((grp, direction, rf_band_wdth), out limitTuple))
                      {
                        limitTuple = new Epfd.LimitTuple()
                        {
                          grp_id = grp,
                          direction = direction,
                          rf_band_wdth = rf_band_wdth,
                          lim_freq_max = lim_freq_max,
                          lim_freq_min = lim_freq_min,
                          rr_reference = ""
                        };
                        limitTupleList.Add(limitTuple);
                        limitsByKey.Add((grp, direction, rf_band_wdth), limitTuple);
                      }
                      else
                      {
                        limitTuple.lim_freq_min = Math.Min(limitTuple.lim_freq_min, lim_freq_min);
                        limitTuple.lim_freq_max = Math.Max(limitTuple.lim_freq_max, lim_freq_max);
                      }
                      // The set key includes the exact range and rr_reference, so each limit row
                      // appears once per group, carrying that group's date and band.
                      if (addedLimits.Add((grp, direction, rf_band_wdth, lim_freq_min, lim_freq_max, rr_reference)))
                        Epfd.GlobalApplicableLimits.Add(new Epfd.LimitTuple()
                        {
                          grp_id = grp,
                          date = grpDate,
                          direction = direction,
                          rf_band_wdth = rf_band_wdth,
                          lim_freq_max = lim_freq_max,
                          lim_freq_min = lim_freq_min,
                          grp_min = groupFreqMin,
                          grp_max = groupFreqMax,
                          rr_reference = rr_reference
                        });
                    }
                  }
                }
              }
            }
          }
        }
      }
      return limitTupleList;
    }

    /// <summary>
    /// Does the same as CreateApplicableGroupMasks but for the frequency bands of each scenario
    /// from LoadScenarios. Down bands count as emitting ("E") and up bands as receiving ("R"), and
    /// limit dates are compared with the notice date rather than a group date. It returns an empty
    /// list when limits_full is null, after GlobalApplicableLimits has already been emptied.
    /// </summary>
    public static List<Epfd.LimitTuple> CreateApplicableScenarioLimits(
      string file,
      int working_ntc_id)
    {
      List<Epfd.LimitTuple> limitTupleList = new List<Epfd.LimitTuple>();
      Epfd.GlobalApplicableLimits = new List<Epfd.LimitTuple>();
      if (limits_full == null)
        return limitTupleList;
      // Unlike the group variant, this one tolerates a null or empty notice result: d_rcv then
      // stays the current time and isNative stays false.
      IEnumerable<DataRow> ntcResult = DB.QueryFile_IENumerableWrapper(DB.GetNoticeDateRcv, file, out bool _, working_ntc_id);
      DateTime d_rcv = DateTime.Now;
      if (ntcResult != null && ntcResult.Any() && !ntcResult.First().IsNull("d_rcv"))
        d_rcv = ntcResult.First().Field<DateTime>("d_rcv");
      bool isNative = ntcResult != null && ntcResult.Any() && ntcResult.First().Field<string>("ntf_rsn").Equals("N");
      foreach (ScenarioEdit scenario in LoadScenarios(file, working_ntc_id))
      {
        foreach (var band in scenario.DownFreqRanges.Select(r => (emi: "E", min: r.FreqMin, max: r.FreqMax)).Concat(scenario.UpFreqRanges.Select(r => (emi: "R", min: r.FreqMin, max: r.FreqMax))))
        {
          // Limits overlapping the scenario band; touching edges do not count.
          foreach (DataRow dataRow in limits_full.Where(row => row.Field<double>("min") < band.max && row.Field<double>("max") > band.min))
          {
            DateTime d_start = dataRow.IsNull("valid_from") ? new DateTime(1899, 1, 1) : dataRow.Field<DateTime>("valid_from");
            if (d_start == new DateTime(2025, 1, 1))
              d_start = new DateTime(2023, 12, 16);
            // Each scenario band is tested against the notice receipt date; there is no per-band
            // date.
            if (!(d_start > d_rcv))
            {
              double lim_freq_min = dataRow.Field<double>("min");
              double lim_freq_max = dataRow.Field<double>("max");
              int rf_band_wdth = dataRow.Field<int>("rf_band_wdth");
              string direction = dataRow.Field<string>("link_direction");
              string rr_reference = dataRow.Field<string>("rr_reference");
              if (!(rr_reference.Contains("9.7") & isNative))
              {
                if (!direction.Equals("up") || !band.emi.Equals("E"))
                {
                  if ((!direction.Equals("is") && !direction.Equals("down")) || !band.emi.Equals("R"))
                  {
                    // One tuple per (scenario band, direction, reference bandwidth), as per group
                    // in CreateApplicableGroupMasks. The new tuple records the scenario band range
                    // in grp_min and grp_max.
                    Epfd.LimitTuple limitTuple = limitTupleList.Where(t => t.scen_id == scenario.ScenarioId && t.grp_min == band.min && t.grp_max == band.max && t.direction == direction && t.rf_band_wdth == rf_band_wdth).FirstOrDefault();
                    if (limitTuple == null)
                    {
                      limitTupleList.Add(new Epfd.LimitTuple()
                      {
                        scen_id = scenario.ScenarioId,
                        direction = direction,
                        rf_band_wdth = rf_band_wdth,
                        lim_freq_max = lim_freq_max,
                        lim_freq_min = lim_freq_min,
                        grp_min = band.min,
                        grp_max = band.max,
                        rr_reference = ""
                      });
                    }
                    else
                    {
                      limitTuple.lim_freq_min = Math.Min(limitTuple.lim_freq_min, lim_freq_min);
                      limitTuple.lim_freq_max = Math.Max(limitTuple.lim_freq_max, lim_freq_max);
                    }
                    // Each distinct limit row is kept once per scenario band, with its own range
                    // and rr_reference.
                    if (!Epfd.GlobalApplicableLimits.Where(t => t.scen_id == scenario.ScenarioId && t.grp_min == band.min && t.grp_max == band.max && t.direction == direction && t.rf_band_wdth == rf_band_wdth && t.lim_freq_min == lim_freq_min && t.lim_freq_max == lim_freq_max && t.rr_reference == rr_reference).Any())
                      Epfd.GlobalApplicableLimits.Add(new Epfd.LimitTuple()
                      {
                        scen_id = scenario.ScenarioId,
                        date = d_rcv,
                        direction = direction,
                        rf_band_wdth = rf_band_wdth,
                        lim_freq_max = lim_freq_max,
                        lim_freq_min = lim_freq_min,
                        grp_min = band.min,
                        grp_max = band.max,
                        rr_reference = rr_reference
                      });
                  }
                }
              }
            }
          }
        }
      }
      return limitTupleList;
    }

    /// <summary>
    /// Returns each distinct kept limit across all groups of the notice, with no group or scenario
    /// id attached. It does not touch GlobalApplicableLimits. It uses the same date, "9.7" and
    /// direction filters as CreateApplicableGroupMasks, but group dates are not checked against the
    /// early cutoff.
    /// </summary>
    public static List<Epfd.LimitTuple> CreateApplicableFrequencyBandsMasks(
      string file,
      int working_ntc_id)
    {
      List<Epfd.LimitTuple> limitTupleList = new List<Epfd.LimitTuple>();
      IEnumerable<DataRow> ntcResult = DB.QueryFile_IENumerableWrapper(DB.GetNoticeDateRcv, file, out bool _, working_ntc_id);
      DateTime d_rcv = DateTime.Now;
      if (!ntcResult.First().IsNull("d_rcv"))
        d_rcv = ntcResult.First().Field<DateTime>("d_rcv");
      bool isNative = ntcResult.First().Field<string>("ntf_rsn").Equals("N");
      foreach (DataRow grpRow in DB.QueryFile_IENumerableWrapper(DB.GetGrpIdsFromNotice, file, out bool _, working_ntc_id))
      {
        string emi_rcp = grpRow.Field<string>("emi_rcp");
        int grp = grpRow.Field<int>("grp_id");
        grpRow.Field<double>("freq_min");
        grpRow.Field<double>("freq_max");
        DateTime grpDate = grpRow.IsNull("d_prot_eff") ? (grpRow.IsNull("d_rcv") ? d_rcv : grpRow.Field<DateTime>("d_rcv")) : grpRow.Field<DateTime>("d_prot_eff");
        // Frequencies are queried once per group by grp_id, not through a shared lookup.
        using (IEnumerator<DataRow> enumerator = DB.QueryFile_IENumerableWrapper(DB.GetFreqsFromFreq, file, out bool _, grp).GetEnumerator())
        {
          while (enumerator.MoveNext())
          {
            DataRow freqRow = enumerator.Current;
            foreach (DataRow limit in limits_full.Where(row => row.Field<double>("min") < freqRow.Field<double>("freq_max") && row.Field<double>("max") > freqRow.Field<double>("freq_min")))
            {
              DateTime d_start = limit.IsNull("valid_from") ? new DateTime(1899, 1, 1) : limit.Field<DateTime>("valid_from");
              if (d_start == new DateTime(2025, 1, 1))
                d_start = new DateTime(2023, 12, 16);
              if (!(d_start > grpDate))
              {
                double lim_freq_min = limit.Field<double>("min");
                double lim_freq_max = limit.Field<double>("max");
                int rf_band_wdth = limit.Field<int>("rf_band_wdth");
                string direction = limit.Field<string>("link_direction");
                string rr_reference = limit.Field<string>("rr_reference");
                if (!(rr_reference.Contains("9.7") && isNative))
                {
                  if (!direction.Equals("up") || !emi_rcp.Equals("E"))
                  {
                    if ((!direction.Equals("is") && !direction.Equals("down")) || !emi_rcp.Equals("R"))
                    {
                      // Two limits are the same entry only when range, direction, bandwidth and
                      // rr_reference all match. The double comparisons are exact, and this works
                      // because the values come unchanged from the same limit rows.
                      if (limitTupleList.Where(row => row.lim_freq_min.Equals(lim_freq_min) && row.lim_freq_max.Equals(lim_freq_max) && row.direction.Equals(direction) && row.rf_band_wdth.Equals(rf_band_wdth) && row.rr_reference.Equals(rr_reference)).FirstOrDefault() == null)
                        limitTupleList.Add(new Epfd.LimitTuple()
                        {
                          direction = direction,
                          rf_band_wdth = rf_band_wdth,
                          lim_freq_max = lim_freq_max,
                          lim_freq_min = lim_freq_min,
                          rr_reference = rr_reference
                        });
                    }
                  }
                }
              }
            }
          }
        }
      }
      return limitTupleList;
    }

   
  }
}
