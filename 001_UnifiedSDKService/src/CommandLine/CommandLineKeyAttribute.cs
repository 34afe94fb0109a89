/*
 * Marks a property as a command-line option: each alias is matched as "-alias", flags take no
 * value, and hidden options are accepted but left out of the help text.
 */
using System;

namespace UnifiedSDK.Service.CommandLine;

[AttributeUsage(AttributeTargets.Property)]
internal sealed class CommandLineKeyAttribute : Attribute {
    public CommandLineKeyAttribute(string[] aliases, string description, bool isFlag = false, bool hidden = false) {
        Aliases = aliases;
        Description = description;
        IsFlag = isFlag;
        Hidden = hidden;
    }

    public string[] Aliases { get; }

    public string Description { get; }

    public bool IsFlag { get; }

    public bool Hidden { get; }
}
