namespace SytaRel.Enumerations
{
    /// <summary>
    /// Why connecting to a NAS failed.
    /// </summary>
    public enum Reason
    {
        ERROR_NO,
        ERROR_SMB_LOGIN_FAIL,
        ERROR_SSH_LOGIN_FAIL,
        ERROR_CAN_NOT_REACH,
        ERROR_NET_IS_UNCONNECTED,
        ERROR_INVALID_HOST,
        ERROR_TIMEOUT,
        ERROR_CANCEL
    }
}
