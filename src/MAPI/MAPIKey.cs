/*
 * Identifies an Outlook item by its entry id and store id, as OutlookItemWrapper's MAPIKey
 * property builds it. Equality and hashing use both strings.
 */
using System;

namespace AddinImpl.MAPI
{
    [Serializable]
    public struct MAPIKey
    {
        public string entryID;
        public string storeID;

        public MAPIKey(string entryId = null, string storeId = null)
        {
            // Null ids become empty strings, so two keys built from missing ids are equal, and
            // neither is Valid.
            entryID = entryId == null ? String.Empty : entryId;
            storeID = storeId == null ? String.Empty : storeId;
        }

        public void Empty()
        {
            // Empty strings, as the constructor makes of null ids, so hashing still works.
            entryID = storeID = String.Empty;
        }

        public bool Valid { get { return !String.IsNullOrEmpty(entryID) && !String.IsNullOrEmpty(storeID); } }

        public static bool operator ==(MAPIKey a, MAPIKey b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(MAPIKey a, MAPIKey b)
        {
            return !a.Equals(b);
        }

        public override bool Equals(Object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;

            MAPIKey key = (MAPIKey)obj;
            // Both strings must compare equal, so matching entry ids in different stores give
            // different keys.
            return (String.Compare(entryID, key.entryID) == 0 &&
                   String.Compare(storeID, key.storeID) == 0);
        }

        public override int GetHashCode()
        {
            return entryID.GetHashCode() ^ storeID.GetHashCode();
        }
    }
}
