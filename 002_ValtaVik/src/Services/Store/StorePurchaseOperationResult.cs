namespace ValtaVik.Services.Store
{
    /// <summary>
    /// Outcome of a purchase; FailureReason says why it did not succeed.
    /// </summary>
    public class StorePurchaseOperationResult
    {
        public StorePurchaseOperationResult(bool success)
        {
            Success = success;
        }

        public StorePurchaseOperationResult(bool success, FailureReason failureReason)
        {
            Success = success;
            FailureReason = failureReason;
        }

        public bool Success { get; }

        public FailureReason FailureReason { get; }
    }
}
