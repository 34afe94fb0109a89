namespace UnifiedSDK.Tunnel.Model.WfpInterop;

/// <summary>
/// Provides an easily accessible name and optional description for a WFP object.
/// The data within the text fields must be null-terminated.
/// </summary>
internal sealed class DisplayData
{
    internal DisplayData(string name)
    {
        Name = name;
    }

    /// <summary>
    /// Description stays null when the single-argument constructor is used.
    /// </summary>
    internal DisplayData(string name, string description)
    {
        Name = name;
        Description = description;
    }

    /// <summary>
    /// A Unicode string, with a maximum string length of 256 characters, including a null-terminator.
    /// This is a common requirement for the structure of each resource WFP uses; therefore, it's important this length is not exceeded.
    /// </summary>
    internal string Name { get; set; }

    /// <summary>
    /// A Unicode string, with a maximum string length of 256 characters, including a null-terminator.
    /// This is a common requirement for the structure of each resource WFP uses; therefore, it's important this length is not exceeded.
    /// </summary>
    internal string? Description { get; set; }
}
