namespace Foundation.Common.Threading
{
    /// <summary>
    /// Carries no value; the result type of a task that only signals.
    /// </summary>
    internal struct Void
    {
    }
}
