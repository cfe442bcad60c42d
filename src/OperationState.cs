namespace SysaVan
{
    /// <summary>
    /// Outcome of a bulk compliance job.
    /// </summary>
    public enum OperationState
    {
        SUCCESS,
        PARTIAL_SUCCESS,
        RETRY_PREFERRED,
        FAILED
    }
}
