/*
 * Turns an Outlook version string into an OlVersion value and a display name. The constructor
 * parses once and keeps the raw string, and both are then exposed read-only. Only the first two
 * characters are examined.
 */
using System;
using Microsoft.Office.Interop.Outlook;

namespace AddinImpl.MAPI.Version
{
    /// <summary>
    /// Members are declared oldest first, so comparisons such as below ol2010 follow release order,
    /// with olUnknown lowest.
    /// </summary>
    public enum OlVersion
                {
                    olUnknown,
                    ol2000,
                    ol2002,
                    ol2003,
                    ol2007,
                    ol2010,
                    ol2013,
                    ol2016
                };

    public class OutlookVersion
    {
        OlVersion myVersion;
        string myOriginalVersionInfo;

        public OutlookVersion(string versioninfo)
        {
            InitVersion(versioninfo);
        }

        public string VersionName
        {
            get
            {
                // Any value not listed, including olUnknown, gives the unknown text.
                switch (myVersion)
                {
                    case OlVersion.ol2016: return "Outlook® 2016";
                    case OlVersion.ol2013: return "Outlook® 2013";
                    case OlVersion.ol2010: return "Outlook® 2010";
                    case OlVersion.ol2007: return "Outlook® 2007";
                    case OlVersion.ol2003: return "Outlook® 2003";
                    case OlVersion.ol2002: return "Outlook® 2002";
                    case OlVersion.ol2000: return "Outlook® 2000";
                    default: return "Outlook version unknown";
                }
            }
        }
        public OlVersion Version { get { return myVersion; } }

        public string OriginalVersionInfo { get { return myOriginalVersionInfo; } }
       

        /// <summary>
        /// Worked examples: "9.0.0" gives ol2000, "12.0" gives ol2007, "14.0" gives ol2010, and
        /// "17.0" falls to the default branch and gives ol2016. Any second character other than 1,
        /// 2, 4 or 5 gives ol2016, and a first character other than 9 or 1 stays olUnknown.
        /// </summary>
        private OlVersion InitVersion(string VersionInfo)
        {
            myVersion = OlVersion.olUnknown;
            myOriginalVersionInfo = VersionInfo;
            // A string of two characters or fewer, such as "16", stays olUnknown; a null string
            // throws here.
            if (myOriginalVersionInfo.Length > 2)
            {
                switch (myOriginalVersionInfo[0])
                {
                    case '9':
                        myVersion = OlVersion.ol2000;
                        break;
                    case '1':
                        switch (myOriginalVersionInfo[1])
                        {
                            case '1':
                                myVersion = OlVersion.ol2003;
                                break;

                            case '2':
                                myVersion = OlVersion.ol2007;
                                break;

                            case '4':
                                myVersion = OlVersion.ol2010;
                                break;

                            case '5':
                                myVersion = OlVersion.ol2013;
                                break;
                            case '6':
                                myVersion = OlVersion.ol2016;
                                break;
                            default:
                                myVersion = OlVersion.ol2016;
                                break;
                        }
                        break;

                }
            }
            return myVersion;
        }
    }
}
