using DM2WebDB;
using DM2WebLib.Result_XML_Classes;

namespace SysaVan
{
    /// <summary>
    /// A result item read back from a result set, with its restore status.
    /// </summary>
    class ResultItemDataHolder
    {
        public ResultItemDataHolder(ResultItem resultItem, dmResultSet.ERestoreStatus restoreStatus)
        {
            ResultItemData = resultItem;
            RestoreStatus = restoreStatus;
        }

        public ResultItem ResultItemData { get; private set; }

        public dmResultSet.ERestoreStatus RestoreStatus { get; private set; }
    }
}
