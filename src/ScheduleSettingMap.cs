/*
 * Caches a ScheduleSetting per Outlook EntryID, creating one on first request and keeping it for
 * later lookups. Lookup(control) picks the key from an inspector's current item or from a single
 * explorer selection. Otherwise it falls back to the current folder's EntryID. Settings for an
 * item not yet cached are seeded from the schedule of the item's listing key when it has one.
 */
using System.Collections.Generic;
using DVBLink.Mobile;
using Microsoft.Office.Interop.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;
using AddinImpl.MAPI;

namespace AddinImpl
{
  public class ScheduleSettingMap : Dictionary<string, ScheduleSetting>
  {
    /// <summary>
    /// Null or empty IDs give null. Otherwise the stored setting is returned, and a new one is
    /// created and stored when the key is missing or maps to null.
    /// </summary>
    public ScheduleSetting Lookup(string entryID)
    {
      if (string.IsNullOrEmpty(entryID))
      {
        return null;
      }

      ScheduleSetting selEntrySetting = null;
      try
      {
        selEntrySetting = this[entryID];
      }
      catch (KeyNotFoundException)
      {
      }

      if (selEntrySetting == null)
      {
        selEntrySetting = new ScheduleSetting();
        this[entryID] = selEntrySetting;
      }

      return selEntrySetting;
    }

    /// <summary>
    /// Returns null when there is neither an inspector nor a valid explorer.
    /// </summary>
    public ScheduleSetting Lookup(OfficeCommandControl control)
    {
      if (control.Inspector != null)
      {
        using (CalenderItemWrapper calItem = CalenderItemWrapper.Wrap(control.Inspector.CurrentItem))
        {
          return InitItemSettings(calItem, true);
        }
      }
      else if (MAPIValidation.IsValidExplorer(control.Explorer) == true)
      {
        using (var folder = new MAPIFolderWrapper(control.Explorer.CurrentFolder))
        {
          if (control.Explorer.Selection.Count == 1)
          {
            // Outlook selections are indexed from 1, so this is the only selected item.
            using (CalenderItemWrapper calItem = CalenderItemWrapper.Wrap(control.Explorer.Selection[1]))
            {
              ScheduleSetting selEntrySetting = InitItemSettings(calItem, false);
              if (selEntrySetting != null)
              {
                return selEntrySetting;
              }
            }
          }

          // Used when zero or several items are selected, or when the selected item yields no
          // setting.
          return Lookup(folder.EntryID);
        }
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// A cached entry wins. Otherwise a listing key with a schedule seeds a new setting. At
    /// inspector level a blank setting is created anyway, while at explorer level null is returned
    /// so the caller uses the folder's setting.
    /// </summary>
    private ScheduleSetting InitItemSettings(CalenderItemWrapper calItem, bool InspectorLevel)
    {
      if ((calItem == null) || (string.IsNullOrEmpty(calItem.EntryID) == true))
      {
        return null;
      }

      if (ContainsKey(calItem.EntryID) == true)
      {
        return Lookup(calItem.EntryID);
      }

      var key = calItem.GetListingKey();

      if ((key != null) && (key.ItemSchedule != null))
      {
        var result = Lookup(calItem.EntryID);
        if (result != null)
        {
          result.CopyFrom(key.ItemSchedule);

          return result;
        }
      }

      if (true == InspectorLevel)
      {
        return Lookup(calItem.EntryID);
      }

      return null;
    }
  }
}
