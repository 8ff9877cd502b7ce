/*
 * States in an operation's life; Unknown comes first, so it is zero and the default.
 */
namespace Bradaza
{
    public enum OperationStatus
    {
        Unknown,
        NotStarted,
        Started,
        Pending,
        InProgress,
        Completed,
        Error,
        Cancelled
    }
}
