/*
 * Builds lists of user-defined field name/value pairs that identify Outlook items. A schedule list
 * always holds the schedule ID and adds the program ID only when one is given; a media list holds
 * just the object ID.
 */
using AddinImpl.Processor;
using System.Collections.Generic;
using Outlook = Microsoft.Office.Interop.Outlook;
namespace AddinImpl.MAPI
{
    public class UDFList : List<UserDefinedFieldValue>
    {
        public static UDFList GetSearchList(string scheduleID, string programID = null)
        {
            var udfList = new UDFList();
            udfList.Add(new UserDefinedFieldValue(ProcessListingData.ourScheduleIduserProp, scheduleID));
            // A null or empty programID leaves a one-entry list.
            if (!string.IsNullOrEmpty(programID))
                udfList.Add(new UserDefinedFieldValue(ProcessListingData.ourProgIduserProp, programID));
            return udfList;
        }
        public static UDFList GetMediaSearchList(string objectID)
        {
            var udfList = new UDFList()
            {
                new UserDefinedFieldValue(ProcessListingData.ourMediaItemObjectIduserProp, objectID),
            };
            return udfList;
        }
    }
}
