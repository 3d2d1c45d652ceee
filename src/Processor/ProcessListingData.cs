/*
 * Hands out per-channel EPG work one item at a time and keeps a queue of those per-channel jobs.
 * ProcessListingData holds one channel and returns at most one cleaning object first. It then
 * takes media items, then manual schedules, then programs, removing each from its list. Each work
 * item comes with a UDFList of user-property values used to match existing folder items.
 * ProcessListingDataList resolves the head entry's folder through the provider, disposes entries
 * that are empty or have no folder, and routes schedule additions and removals to every entry
 * whose channel ID matches.
 */
using System;
using System.Collections.Generic;
using AddinImpl.MAPI;
using AddinImpl.Provider;

using Outlook = Microsoft.Office.Interop.Outlook;
using DVBLink.Mobile;

namespace AddinImpl.Processor
{
  public class ProcessListingData : IDisposable
  {
    public static string ourFolderChannelTag    = "DVBLinkID-";
    public static string ourNoRecordingTag      = "Epg";
    /// <summary>
    /// Used as the value of the ObjectID and ScheduleID fields in the two filter lists built for
    /// the cleaning object.
    /// </summary>
    public static string ourExistsTag           = "*";
    
    public static string ourManualSchedule      = "Manual";
    public static string ourEpgSchedule         = "Epg";

    public static string ourThumb = "Thumbnail";
    public static string ourStreamExt = ".m3u";

    // Define the user properties of the folder items
    public static UserDefinedFieldDefinition ourProgIduserProp         = new UserDefinedFieldDefinition("EpgProgramID", Outlook.OlUserPropertyType.olText);
    /// <summary>
    /// The channel ID field heads every non-cleaning search list; the program ID field serves both
    /// manual schedules and EPG programs.
    /// </summary>
    public static UserDefinedFieldDefinition ourChannelIduserProp      = new UserDefinedFieldDefinition("EpgChannelID", Outlook.OlUserPropertyType.olText);
    public static UserDefinedFieldDefinition ourRecordinguserProp      = new UserDefinedFieldDefinition("EpgRecording", Outlook.OlUserPropertyType.olText);
    public static UserDefinedFieldDefinition ourScheduleuserProp       = new UserDefinedFieldDefinition("EpgSchedule", Outlook.OlUserPropertyType.olText);
    public static UserDefinedFieldDefinition ourScheduleIduserProp     = new UserDefinedFieldDefinition("ScheduleID", Outlook.OlUserPropertyType.olText);
    public static UserDefinedFieldDefinition ourScheduleType           = new UserDefinedFieldDefinition("ScheduleType", Outlook.OlUserPropertyType.olText);

    public static UserDefinedFieldDefinition ourMediaItemObjectIduserProp = new UserDefinedFieldDefinition("ObjectID", Outlook.OlUserPropertyType.olText);
    public static UserDefinedFieldDefinition ourMediaInfo                 = new UserDefinedFieldDefinition("MediaItem", Outlook.OlUserPropertyType.olText);

    
    private Guid ID;

    /// <summary>
    /// Unix epoch built without a DateTimeKind, so ToUTC results are Unspecified. ToUTC(86400)
    /// gives 1970-01-02 00:00. FromUTC truncates fractional seconds through the long cast, so 1.9
    /// seconds past the epoch gives 1.
    /// </summary>
    public static DateTime originDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
    public static DateTime ToUTC(long time) { return originDateTime.AddSeconds(time); }
    public static long FromUTC(DateTime time) { return (long)(time - originDateTime).TotalSeconds; }
    /// <summary>
    /// Captured once in Init from DateTime.UtcNow, so it holds the job's creation time, not the
    /// current time.
    /// </summary>
    public DateTime CurTime { get; private set; }
    public MAPIFolderWrapper EpgFolder { get; set; }
    public Channel EpgChannel { get; set; }
    public bool HighPriority { get; set; }
    public bool ExecCleaning { get; set; }

    /// <summary>
    /// A null channel is accepted; the instance then reports IsValid false and is dropped by the
    /// list.
    /// </summary>
    public ProcessListingData(Channel ch, bool execCleaning)
    {
      EpgChannel = ch;
      Init(execCleaning);
    }

    private void Init(bool execCleaning)
    {
      CurTime = DateTime.UtcNow;
      HighPriority = false;
      ExecCleaning = execCleaning;

      if ((EpgChannel != null) && (EpgChannel.Programs != null))
      {
        // Runs once, before GetNextWork starts taking programs from index 0.
        EpgChannel.Programs.SchedulesFirst();
      }
      
      // Each instance gets its own Guid, registered with Logger here and removed in Dispose.
      ID = Guid.NewGuid();
      Logger.AddProcessingSrc(ID);
    }

    /// <summary>
    /// Dispose nulls the folder and channel, so a later run from the finalizer skips those steps.
    /// </summary>
    ~ProcessListingData()
    {
      Dispose();
    }

    /// <summary>
    /// The folder wrapper belongs to this instance and is disposed; the channel is only
    /// dereferenced.
    /// </summary>
    public virtual void Dispose()
    {
      if (EpgFolder != null)
      {
        EpgFolder.Dispose();
        EpgFolder = null;
      }
      if (EpgChannel != null)
      {
        EpgChannel = null;
      }

      Logger.RemoveProcessingSrc(ID);
    }

    public bool IsValid()
    {
      return _IsValid();
    }

    /// <summary>
    /// Valid only with a channel that still has at least one program, manual schedule or media
    /// item. For example, 0 programs, null ManualSchedules and 2 media items is valid. Since
    /// GetNextWork drains these lists, an entry turns invalid once all three are empty.
    /// </summary>
    private bool _IsValid()
    {
      if (EpgChannel == null)
      {
        return false;
      }

      if (((EpgChannel == null) || (EpgChannel.Programs == null) || (EpgChannel.Programs.Count < 1)) &&
          ((EpgChannel == null) || (EpgChannel.ManualSchedules == null) || (EpgChannel.ManualSchedules.Count < 1)) &&
          ((EpgChannel == null) || (EpgChannel.MediaItems == null) || (EpgChannel.MediaItems.Count < 1)))
      {
        return false;
      }

      return true;
    }

    public object GetNextWork(out UDFList searchList)
    {
      return _GetNextWork(out searchList);
    }

    /// <summary>
    /// Returns a CleaningObject, a MediaItem or a Program, or null once nothing is left. searchList
    /// is null for cleaning and otherwise holds the channel ID plus the item's key.
    /// </summary>
    private object _GetNextWork(out UDFList searchList)
    {
      Program iProg = null;
      MediaItem iItem = null;

      searchList = null;
      object objToReturn = null;

      // The flag is cleared before returning, so cleaning happens at most once. The cleaning
      // object receives the media item and manual schedule lists before any of their entries are
      // taken.
      if (ExecCleaning == true)
      {
        searchList = null;
        ExecCleaning = false;
        Logger.LogInfo("Preparing Cleaning object", false);

          UDFList filterListForMediaItems = new UDFList();
          filterListForMediaItems.Add(new UserDefinedFieldValue(ourMediaItemObjectIduserProp, ourExistsTag));

          UDFList filterListForSchedules = new UDFList();
          filterListForSchedules.Add(new UserDefinedFieldValue(ourScheduleIduserProp, ourExistsTag));
          filterListForSchedules.Add(new UserDefinedFieldValue(ourScheduleType, ourManualSchedule));

          return new CleaningObject(EpgChannel.MediaItems, EpgChannel.ManualSchedules, 
                                    filterListForMediaItems, filterListForSchedules);
      }

      // Built before the branches, so when all lists are empty the method returns null with a
      // search list holding only the channel ID.
      searchList = new UDFList();

      searchList.Add(new UserDefinedFieldValue(ourChannelIduserProp , EpgChannel.EpgChannelID));

      // first of all preparing media items

      if ((EpgChannel.MediaItems != null) && (EpgChannel.MediaItems.Count > 0))
      {
        Logger.LogInfo("Preparing MediaItems", false);
        // Media items come first, and removing index 0 makes each call consume exactly one item.
        objToReturn = iItem = EpgChannel.MediaItems[0] as MediaItem;
        EpgChannel.MediaItems.RemoveAt(0);
        searchList.Add(new UserDefinedFieldValue(ourMediaItemObjectIduserProp, iItem.object_id));
      } 
      else if ((EpgChannel.ManualSchedules != null) && (EpgChannel.ManualSchedules.Count > 0))
      {
        Logger.LogInfo("Preparing ManualSchedules", false);
        // The manual schedule is filled into a new Program, so callers get the same type as for
        // EPG programs and match on its ID.
        Schedule tmpSchedule = EpgChannel.ManualSchedules[0] as Schedule;
        EpgChannel.ManualSchedules.RemoveAt(0);
        objToReturn = iProg = new Program();
        tmpSchedule.Fill(iProg);
        searchList.Add(new UserDefinedFieldValue(ourProgIduserProp    , iProg.ID));
      }
      else if ((EpgChannel.Programs != null) && (EpgChannel.Programs.Count > 0))
      {
        Logger.LogInfo("Preparing Programs", false);
        objToReturn = iProg = EpgChannel.Programs[0] as Program;
        EpgChannel.Programs.RemoveAt(0);
        searchList.Add(new UserDefinedFieldValue(ourProgIduserProp    , iProg.ID));
      }
      return objToReturn;
    }

  }

  /// <summary>
  /// Queue of per-channel jobs, processed from index 0.
  /// </summary>
  public class ProcessListingDataList : List<ProcessListingData>
  {
    public ProcessListingData GetNextWork(DVBLinkEpgProvider parent)
    {
      return _GetNextWork(parent);
    }

    /// <summary>
    /// The folder is created lazily for the head entry only. If it is invalid, the entry is
    /// disposed and removed, and the call recurses. It ends with a valid entry or null on an empty
    /// list.
    /// </summary>
    private ProcessListingData _GetNextWork(DVBLinkEpgProvider parent)
    {
      if (Count < 1)
      {
        return null;
      }

      ProcessListingData result = this[0];

      if ((result.EpgChannel != null) && (result.EpgFolder == null))
      {
        // A null folder clears the channel, which makes IsValid fail and the entry be discarded.
        // On an exception the error is logged and the entry is judged by IsValid alone.
        try
        {
          result.EpgFolder = parent.GetCreateFolderFor(result.EpgChannel);
          if (result.EpgFolder == null)
          {
            result.EpgChannel = null;
          }
        }
        catch (Exception err)
        {
          Logger.Log(err, "");
        }
      }

      if (result.IsValid() == false)
      {
        DisposeElement(0);
        return GetNextWork(parent);
      }

      return result;
    }

    public Outlook.MAPIFolder Add(Schedule sched)
    {
      return _Add(sched);
    }

    /// <summary>
    /// Every entry with a matching channel ID gets the schedule. The first matching entry with a
    /// folder supplies the return value, which is null if there is no match or no folder.
    /// </summary>
    private Outlook.MAPIFolder _Add(Schedule sched)
    {
      Outlook.MAPIFolder ret = null;
      foreach (ProcessListingData iData in this)
      {
        if ((iData.EpgChannel != null) && (iData.EpgChannel.EpgChannelID == sched.EpgChannelID))
        {
          if ((ret == null) && (iData.EpgFolder != null)) ret = iData.EpgFolder.MAPIFolder;
          iData.EpgChannel.AddSchedule(sched);
        }
      }
      return ret;
    }

    public Outlook.MAPIFolder Remove(RecordingRemover recRemover)
    {
      return _Remove(recRemover);
    }

    /// <summary>
    /// Same routing as _Add, keyed on the remover's schedule channel ID, calling RemoveRecording on
    /// each match.
    /// </summary>
    private Outlook.MAPIFolder _Remove(RecordingRemover recRemover)
    {
      Outlook.MAPIFolder ret = null;
      foreach (ProcessListingData iData in this)
      {
        if ((iData.EpgChannel != null) && (iData.EpgChannel.EpgChannelID == recRemover.Schedule.EpgChannelID))
        {
          if ((ret == null) && (iData.EpgFolder != null)) ret = iData.EpgFolder.MAPIFolder;
          iData.EpgChannel.RemoveRecording(recRemover);
        }
      }
      return ret;
    }

    public Outlook.MAPIFolder Remove(MediaObjectRemover medRemover)
    {
      return _Remove(medRemover);
    }

    /// <summary>
    /// Keyed on the remover's ChannelID. Removal runs before the folder is picked, which does not
    /// change which folder is returned.
    /// </summary>
    private Outlook.MAPIFolder _Remove(MediaObjectRemover medRemover)
    {
      Outlook.MAPIFolder ret = null;
      foreach (ProcessListingData iData in this)
      {
        if ((iData.EpgChannel != null) && (iData.EpgChannel.EpgChannelID == medRemover.ChannelID))
        {
          iData.EpgChannel.RemoveMediaObject(medRemover);
          if ((ret == null) && (iData.EpgFolder != null)) ret = iData.EpgFolder.MAPIFolder;
        }
      }
      return ret;
    }

    public Outlook.MAPIFolder Remove(ScheduleRemover schedRemover)
    {
      return _Remove(schedRemover);
    }

    /// <summary>
    /// Removes the schedule by ScheduleID from every entry on the matching channel.
    /// </summary>
    private Outlook.MAPIFolder _Remove(ScheduleRemover schedRemover)
    {
      Outlook.MAPIFolder ret = null;
      foreach (ProcessListingData iData in this)
      {
        if ((iData.EpgChannel != null) && (iData.EpgChannel.EpgChannelID == schedRemover.ChannelID))
        {
          if ((ret == null) && (iData.EpgFolder != null)) ret = iData.EpgFolder.MAPIFolder;
          iData.EpgChannel.RemoveSchedule(schedRemover.ScheduleID);
        }
      }
      return ret;
    }

    /// <summary>
    /// Disposes and removes the head repeatedly until the list is empty.
    /// </summary>
    public void DisposeAll()
    {
      if (Count < 1) return;

      DisposeElement(0);
      DisposeAll();
    }

    /// <summary>
    /// Disposes before removing; an out-of-range index throws from the indexer before anything
    /// changes.
    /// </summary>
    public void DisposeElement(int elem)
    {
      this[elem].Dispose();
      RemoveAt(elem);
    }
  }

}
