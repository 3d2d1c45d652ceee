using System.Collections.Generic;
using DVBLink.Mobile;

namespace AddinImpl.MAPI
{
    /// <summary>
    /// Holds the existing items and searches used when cleaning.
    /// </summary>
    public class CleaningObject
    {
        /// <summary>
        /// The media UDF search list.
        /// </summary>
        public UDFList MediaSearch;
        /// <summary>
        /// The schedules UDF search list.
        /// </summary>
        public UDFList SchedulesSearch;
        /// <summary>
        /// The existing manual schedules.
        /// </summary>
        public List<string> ExistingManualSchedules = new List<string>();
        /// <summary>
        /// The existing existing media items.
        /// </summary>
        public List<string> ExistingMediaItems = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="CleaningObject"/> class.
        /// </summary>
        /// <param name="mediaLst">The media item list.</param>
        /// <param name="manualSchedules">The manual schedules.</param>
        /// <param name="mediaSearch">The media UDF search list.</param>
        /// <param name="ScheduleSearch">The schedules UDF search list.</param>
        public CleaningObject (MediaItems mediaLst, Schedules manualSchedules, UDFList mediaSearch, UDFList ScheduleSearch)
        {
            // The search lists are stored as given, even when null.
            MediaSearch = mediaSearch;
            SchedulesSearch = ScheduleSearch;
            // A null media list or schedule list leaves the matching id list empty rather than
            // failing.
            if (mediaLst != null)
            {
                foreach (var med in mediaLst)
                {
                    ExistingMediaItems.Add(med.object_id);
                }
            }
            if (manualSchedules != null)
            {
                foreach (var sch in manualSchedules)
                {
                    ExistingManualSchedules.Add(sch.ScheduleID);
                }
            }

        }
    }
}
