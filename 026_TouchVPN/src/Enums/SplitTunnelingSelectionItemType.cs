/*
 * The kind of split-tunnelling entry: a domain or a process.
 */
namespace TouchVPN.Enums
{
    public enum SplitTunnelingSelectionItemType
    {
        Domain,
        Process
    }
}
