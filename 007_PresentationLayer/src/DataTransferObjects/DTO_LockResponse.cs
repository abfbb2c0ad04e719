namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// The outcome of taking, renewing or releasing a chapter lock: the lock, or why not (a message and a code).
    /// </summary>
    public class DTO_LockResponse
    {
        public string Message { get; set; }
        public bool Success { get; set; }
        public string ErrorCode { get; set; }
        public DTO_ChapterLock Lock { get; set; }

        public static DTO_LockResponse CreateSuccess(DTO_ChapterLock chapterLock) =>
            new DTO_LockResponse { Success = true, Message = "Lock acquired", Lock = chapterLock };

        public static DTO_LockResponse CreateConflict(DTO_ChapterLock chapterLock) =>
            new DTO_LockResponse { Success = false, Message = "Chapter is locked by another user", ErrorCode = "LOCK_CONFLICT", Lock = chapterLock };

        public static DTO_LockResponse CreateError(string message, string errorCode) =>
            new DTO_LockResponse { Success = false, Message = message, ErrorCode = errorCode };
    }
}
