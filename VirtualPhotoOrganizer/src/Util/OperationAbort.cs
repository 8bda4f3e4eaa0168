namespace VirtualPhotoOrganizer.Util
{
    /// <summary>
    /// A flag that the user interface raises and a worker thread reads to stop its work.
    /// </summary>
    internal class OperationAbort
    {
        public volatile bool Value;
    }
}
