namespace Bradaza
{
    /// <summary>
    /// Low is 0, so an unset priority reads as Low.
    /// </summary>
    public enum OperationPriority
    {
        Low,
        High
    }
}
