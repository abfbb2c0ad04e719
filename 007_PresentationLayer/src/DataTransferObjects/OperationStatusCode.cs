namespace ValtaTo.DataTransferObjects
{
    public enum OperationStatusCode
    {
        None,
        OK,
        Success,
        SUCCESS,
        Failed,
        Failure,
        FAILURE,
        NotSet,
        RecordNotFound,
        LMS_InvalidOrMissingToken
    }
}
