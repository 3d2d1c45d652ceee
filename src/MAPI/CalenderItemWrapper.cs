using System;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using DVBLink_for_Outlook;
using AddinImpl.Listing;
using AddinImpl.MAPI;
using AddinImpl.Utils;
using AddinImpl.Processor;

namespace AddinImpl.MAPI
{
    /// <summary>
    /// Wraps an Outlook calendar item.
    /// </summary>
    public class CalenderItemWrapper : OutlookItemWrapper<AppointmentItem>
    {
        /// <summary>
        /// The cid tag.  This separates the prefix from the thumb name within an
        /// attachment's content id property.
        /// </summary>
        private const string TheCidTag = "@";
        /// <summary>
        /// The watch image file.  This is set to a full file location when
        /// the user first uses a wrapper.
        /// </summary>
        private static string ourWatchImageFile;

        /// <summary>
        /// Gets the wrapped calendar item.
        /// </summary>
        /// <value>
        /// The wrapped calendar item.
        /// </value>
        public AppointmentItem CalenderItem
        {
            get
            {
                return COM;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalenderItemWrapper"/> class.
        /// </summary>
        /// <param name="calItem">A calender item.  This value can not be null.</param>
        /// <exception cref="System.ArgumentNullException">If <paramref name="calItem"/>
        /// is  null.</exception>
        public CalenderItemWrapper (AppointmentItem calItem)
            : base(calItem)
        {
            // The base constructor has already stored the item by the time this check runs, so a
            // null only fails here.
            if (calItem == null)
            {
                throw new ArgumentNullException(nameof(calItem));
            }
            // The image file name is resolved once per process and shared by every wrapper; later
            // wrappers reuse the cached value.
            if (string.IsNullOrEmpty(ourWatchImageFile))
            {
                ourWatchImageFile = ThisAddIn.Handler.GetImageFileName("WatchImage.png");
            }
        }

        /// <summary>
        /// Wraps the specified o l item.
        /// </summary>
        /// <param name="olItem">The o l item.</param>
        /// <returns>If <paramref name="olItem"/> is a <see
        /// cref="AppointmentItem"/> then a new wrapper for it
        /// otherwise null.</returns>
        public static CalenderItemWrapper Wrap(object olItem)
        {
            // Any other Outlook item type, or null, yields null rather than an exception.
            if (olItem is AppointmentItem calender)
            {
                return new CalenderItemWrapper(calender);
            }
            return null;
        }

        /// <summary>
        /// Adds/Updates the body and attachment.
        /// </summary>
        /// <param name="bodyText">The body text.</param>
        /// <param name="MediaStreams">The media streams including thumb.</param>
        public void AddUpdateBodyAndAttachment(string bodyText, MediaItemStreams MediaStreams)
        {
            _AddUpdateBodyAndAttachment(bodyText, MediaStreams);
        }

        /// <summary>
        /// Internal helper for <see cref="AddUpdateBodyAndAttachment"/>.
        /// </summary>
        /// <param name="bodyText">The body text.</param>
        /// <param name="MediaStreams">The media streams including thumb.</param>
        private void _AddUpdateBodyAndAttachment(string bodyText, MediaItemStreams MediaStreams)
        {
            // Without a non-empty stream URL no playlist is attached, but the body below is still
            // updated.
            if (MediaStreams != null && MediaStreams.Stream != null && !string.IsNullOrEmpty(MediaStreams.Stream.Stream))
            {
                string thumbCid = ProcessListingData.ourThumb;
                // The content id is "001", then "@", then the thumb name, for example "001@thumb";
                // it marks the playlist attachment so a second call finds it and does not attach
                // it again.
                string playlistCid = "001" + TheCidTag + thumbCid;
                string tempPlaylistFile = null;
                try
                {
                    AttachmentWrapper playlistAtt;
                    // The using block releases the wrapper found; one created inside it is released
                    // there.
                    using (playlistAtt = GetAttachment(playlistCid, null))
                    {
                        if (playlistAtt == null)
                        {
                            // The playlist is written to a temporary file because Outlook attaches
                            // by value from a file path.
                            tempPlaylistFile = FileTools.CreateM3u(MediaStreams.Stream.Stream, MediaStreams.Stream.Name);

                            var att = CalenderItem.Attachments.Add(tempPlaylistFile, OlAttachmentType.olByValue, Type.Missing, MediaStreams.Stream.Name);
                            playlistAtt = new AttachmentWrapper(att);
                            playlistAtt.ContentId = playlistCid;
                            playlistAtt.Dispose();
                        }
                    }
                }
                finally
                {
                    // Outlook has copied the file into the item by now, so the temporary file is
                    // removed even when attaching throws.
                    if (!string.IsNullOrEmpty(tempPlaylistFile))
                    {
                        System.IO.File.Delete(tempPlaylistFile);
                    }
                }
            }

            // The body is only assigned when it differs, so an unchanged item is not marked as
            // modified.
            if (CalenderItem.Body != bodyText)
            {
                CalenderItem.Body = bodyText;
            }
        }

        /// <summary>
        /// Gets the attachment matching the content id or file name.
        /// </summary>
        /// <param name="contentId">The content id.</param>
        /// <param name="filename">Name of the file.</param>
        /// <returns>An attachment if it can be found and created, <c>Null</c> otherwise.</returns>
        private AttachmentWrapper GetAttachment(string contentId, string filename)
        {
            // Outlook attachment collections are 1-based, so the loop runs from Count down to 1.
            for (int i = CalenderItem.Attachments.Count; i > 0; i--)
            {
                using (AttachmentWrapper att = new AttachmentWrapper(CalenderItem.Attachments[i]))
                {
                    // A non-null content id takes precedence; the file name is only compared when
                    // contentId is null.
                    if (contentId != null)
                    {
                        if (att.ContentId == contentId)
                        {
                            // Detach takes the COM object out of the loop wrapper so its disposal
                            // does not release the attachment being returned.
                            return new AttachmentWrapper(att.Detach());
                        }
                    }
                    else
                    {
                        if (att.FileName == filename)
                        {
                            return new AttachmentWrapper(att.Detach());
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Saves this item.
        /// </summary>
        public override void Save()
        {
            // Saving only happens when Outlook reports unsaved changes, and cached data for the
            // entry is reset only after a real save.
            if (!CalenderItem.Saved)
            {
                CalenderItem.Save();
                DynamicHandler.ResetDataFor(EntryID);
            }
        }

        /// <summary>
        /// Gets the entryid.
        /// </summary>
        /// <value>
        /// The entryid.
        /// </value>
        public override string EntryID
        {
            get
            {
                return CalenderItem.EntryID;
            }
        }

        /// <summary>
        /// Gets or sets the subject.
        /// </summary>
        /// <value>
        /// The subject.
        /// </value>
        public override string Subject
        {
            get
            {
                return CalenderItem.Subject;
            }
            set
            {
                CalenderItem.Subject = value;
            }
        }

        /// <summary>
        /// Gets the listing key.
        /// </summary>
        /// <returns>Gets the key from the properties.</returns>
        public EpgListingKey GetListingKey()
        {
            return _GetListingKey();
        }

        /// <summary>
        /// Internal helper for <see cref="GetListingKey"/>.
        /// </summary>
        /// <returns>Gets the key from the properties.</returns>
        private EpgListingKey _GetListingKey()
        {
            var channelId = GetUserDefinedProperty(ProcessListingData.ourChannelIduserProp);
            // Without a channel id the item is not treated as a listing and no key is built.
            if (channelId == null)
            {
                return null;
            }
            var progId = GetUserDefinedProperty(ProcessListingData.ourProgIduserProp);
            var schedule = GetUserDefinedProperty(ProcessListingData.ourScheduleuserProp);
            var recording = GetUserDefinedProperty(ProcessListingData.ourRecordinguserProp);
            // A missing programme id becomes an empty string, while a missing schedule or
            // recording stays null.
            EpgListingKey lst = new EpgListingKey((string)channelId.Value, progId == null ? "" : (string)progId.Value,
                    schedule == null ? null : (string)schedule.Value,
                    recording == null ? null : (string)recording.Value);
            var mediaID = GetUserDefinedProperty(ProcessListingData.ourMediaItemObjectIduserProp);
            // Media info is only read when a media object id is present.
            if (mediaID != null)
            {
                lst.MediaObjectID = (string)mediaID.Value;
                var mediaInfo = GetUserDefinedProperty(ProcessListingData.ourMediaInfo);
                if (mediaInfo != null)
                {
                    lst.SetMedia((string)mediaInfo.Value);
                }
            }
            lst.StartUTC = CalenderItem.StartUTC;
            lst.EndUTC = CalenderItem.EndUTC;
            return lst;
        }

        /// <summary>
        /// Gets the parent folder.
        /// </summary>
        /// <value>
        /// The parent folder.
        /// </value>
        public override MAPIFolderWrapper ParentFolder
        {
            get 
            {
                // Returns null when the parent is not a folder.
                return (CalenderItem.Parent is MAPIFolder fld) ? new MAPIFolderWrapper(fld) : null;
            }
        }

        /// <summary>
        /// Gets the MAPI properties accessor.
        /// </summary>
        /// <value>
        /// The MAPI properties accessor.
        /// </value>
        public override PropertyAccessorWrapper MAPIAccessor
        {
            get 
            {
                return new PropertyAccessorWrapper(CalenderItem.PropertyAccessor);
            }
        }

        /// <summary>
        /// Gets the user properties.
        /// </summary>
        /// <value>
        /// The user properties.
        /// </value>
        public override UserPropertiesWrapper UserProperties
        {
            get { return new UserPropertiesWrapper(CalenderItem.UserProperties); }
        }

        /// <summary>
        /// Gets the Store id from the folder.
        /// </summary>
        /// <value>
        /// The store ID.
        /// </value>
        public override string StoreID
        {
            get
            {
                // Throws if ParentFolder is null, that is when the item's parent is not a folder.
                using (var pfolder = ParentFolder)
                {
                    return pfolder.StoreID;
                }
            }
        }
    }
}
