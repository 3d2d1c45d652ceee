/*
 * Holds the Outlook property schema names used through PropertyAccessor and in @SQL Restrict
 * filters, plus folder type values compared against PR_FOLDER_TYPE. The private constructor leaves
 * only the constants usable.
 */
namespace AddinImpl.MAPI
{
    public class MAPIConstants
    {
        private MAPIConstants()
        {
        }

        #region PR_Fields

        public const string PR_MESSAGE_ID = "http://schemas.microsoft.com/mapi/proptag/0x1035001F";
        public const string PR_ATTACHMENT_HIDDEN = "http://schemas.microsoft.com/mapi/proptag/0x7FFE000B";
        public const string PR_ATTACH_CONTENT_ID = "http://schemas.microsoft.com/mapi/proptag/0x3712001F";
        public const string PR_ATTACH_MIME_TAG = "http://schemas.microsoft.com/mapi/proptag/0x370E001F";
        public const string PR_ATTACHMENT_FLAGS = "http://schemas.microsoft.com/mapi/proptag/0x7FFD0003";
        public const string PR_STORE_ENTRY_ID = "http://schemas.microsoft.com/mapi/proptag/0x0FFB0102";
        public const string PR_FOLDER_TYPE = "http://schemas.microsoft.com/mapi/proptag/0x36010003";   

        /// <summary>
        /// Prefix for user-defined item properties; MAPIFolderWrapper appends a property name to
        /// it, inside double quotes, when building item filters.
        /// </summary>
        public const string TheOutlookUserDefineFieldSchema = "http://schemas.microsoft.com/mapi/string/" + "{00020329-0000-0000-C000-000000000046}/";

        public enum PR_FOLDER_TYPES
        {
            FOLDER_GENERIC = 1,
            FOLDER_SEARCH = 2,
        }

        #endregion
    }
}
