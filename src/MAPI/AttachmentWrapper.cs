/*
 * Adapts an Outlook Attachment to the common item-wrapper contract of its base class, which holds
 * the COM object. Attachment values such as content ID, MIME tag, flags and hidden state are read
 * and written as MAPI properties through the base class's property helpers. Index, file name and
 * display name come straight from the Outlook object. Save, EntryID and ParentFolder throw
 * NotImplementedException, so generic callers must not use them on attachments.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Office.Interop.Outlook;

namespace AddinImpl.MAPI
{
    /// <summary>
    /// This class wraps Outlook Attachment objects.
    /// </summary>
    public class AttachmentWrapper : OutlookItemWrapper<Attachment>
    {
        #region Properties

        private Attachment Attachment
        {
            get { return this.COM; }
        }

        #endregion

        #region constructors
        public AttachmentWrapper(Attachment attach) : base(attach)
        {
            // A null attachment is rejected here, but only after the base constructor has already
            // received it.
            if (attach == null)
                throw new ArgumentNullException("attach");
        }

        #endregion constructors

        #region Methods

        /// <summary>
        /// Hides the base Detach with new and forwards to it, returning the underlying Attachment.
        /// </summary>
        public new Attachment Detach()
        {
            return base.Detach();
        }

        #endregion

        #region Attachment specific Properties

        public Int32 Index
        {
            get { return Attachment.Index; }
        }

        public String ContentId
        {
            get { return this.PropToString(MAPIConstants.PR_ATTACH_CONTENT_ID); }
            set { this.SetProperty(MAPIConstants.PR_ATTACH_CONTENT_ID, value); }
        }

        public String MimeTag
        {
            get { return this.PropToString(MAPIConstants.PR_ATTACH_MIME_TAG); }
            set { this.SetProperty(MAPIConstants.PR_ATTACH_MIME_TAG, value); }
        }

        public Int32 AttachmentFlags
        {
            get { return this.PropToInt(MAPIConstants.PR_ATTACHMENT_FLAGS); }
            set { this.SetProperty(MAPIConstants.PR_ATTACHMENT_FLAGS, value); }
        }

        public Boolean Hidden
        {
            get { return this.PropToBool(MAPIConstants.PR_ATTACHMENT_HIDDEN); }
            set { this.SetProperty(MAPIConstants.PR_ATTACHMENT_HIDDEN, value); }
        }

        public void SetHTMLAttachmentProperties(String contentId, String mimeTag)
        {
            // Both properties go through one SetProperties call, with each value at the same
            // position as its property name.
            String[] properties = { MAPIConstants.PR_ATTACH_CONTENT_ID, MAPIConstants.PR_ATTACH_MIME_TAG };
            Object[] values = { contentId, mimeTag };

            SetProperties(properties, values);
        }

        public String FileName
        {
            get { return Attachment.FileName; }
        }

        #endregion

        #region IOutlookItemWrapper Members

        ///<summary>
        /// Not supported on the Attachment.
        ///</summary>
        ///<exception cref="System.NotImplementedException"></exception>
        public override void Save()
        {
            throw new NotImplementedException("Outlook.Attachment has no Save() implementation");
        }

        public override String EntryID
        {
            get { throw new NotImplementedException("Outlook.Attachment has no EntryID implementation"); }
        }

        public override String Subject
        {
            get
            {
                // Subject maps onto the attachment's DisplayName, so generic code that renames
                // items changes the attachment's shown name.
                return Attachment.DisplayName;
            }
            set
            {
                Attachment.DisplayName = value;
            }
        }

        public override MAPIFolderWrapper ParentFolder
        {
            get { throw new NotImplementedException("Outlook.Attachment has no ParentFolder"); }
        }

        public override PropertyAccessorWrapper MAPIAccessor
        {
            // Each read builds a new PropertyAccessorWrapper, or returns null when Outlook gives
            // no accessor.
            get { PropertyAccessor acc = Attachment.PropertyAccessor; return acc == null ? null : new PropertyAccessorWrapper(acc); }
        }

        public override UserPropertiesWrapper UserProperties
        {
            // Attachments carry no user properties here; callers get null rather than an empty
            // wrapper.
            get { return null; }
        }

        public override String StoreID
        {
            // The store entry ID is a binary MAPI property, turned into a string by the base
            // helper.
            get { return PropBinaryToString(MAPIConstants.PR_STORE_ENTRY_ID); }
        }
        #endregion
    }
}
