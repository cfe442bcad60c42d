/*
 * Holds a search's settings as public fields only, with no methods or checks, so each value is
 * whatever the caller last assigned.
 */
using System;
using DM2WebLib;
using DM2WebLib.Query_XML_Classes;

namespace SysaVan
{
    /// <summary>
    /// The basic options of a keyword or raw FQL search, copied into the query nodes before the
    /// search is sent.
    /// </summary>
    class BasicSearchOptions
    {
        /// <summary>
        /// These three option objects start as new empty instances and can be filled in place,
        /// while apptypeAdv and commonFieldAdminComp start as null until assigned.
        /// </summary>
        public CommonFields fields = new CommonFields();
        public EMailsAdvanced EmailOptions = new EMailsAdvanced();
        public FilesAdvanced FileOptions = new FilesAdvanced();
        public AppTypeAdvanced apptypeAdv;
        public IdmQueryBase commonFieldAdminComp;

        public string KeyWords;
        public bool IsRawQuery;
        public FastRequestSource QuerySource;
        public Guid QueryId;
        public SearchDataResidingOn SearchDataOn;
        /// <summary>
        /// Offset, page size and size limits are unsigned and stay 0 when left unset.
        /// </summary>
        public ulong StartOffset;
        public ulong PageSize;
        public ulong MinumumFileSize;
        public ulong MaximumFileSize;
        public QueryType Query_Type;
        public bool SearchHintIsRequired;

        public bool SearchFiles;
        public bool SearchEmails;
        public bool FileArchived;
        public bool FilesBackedUp;
        public bool SPArchived;
        public bool SPBackedUp;
        public bool ExEMailArchived;
        public bool ExEMailBackedup;
        public bool ExEMailJournaled;
        public bool LotusNotes;
    }
}
