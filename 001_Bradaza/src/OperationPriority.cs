namespace Bradaza
{
    /// <summary>
    /// Low is 0, so an unset priority reads as Low. InterOpEventArgs starts every request at
    /// Normal, which RequestTask queues at the back like Low.
    /// </summary>
    public enum OperationPriority
    {
        Low,
        High,
        Normal
    }
}
