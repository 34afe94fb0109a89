/*
 * Builds a configuration object from command-line arguments, driven by the CommandLineKey
 * attributes on the configuration type. The constructor caches each tagged property under
 * "--PropertyName" and under "-alias" for each alias, with case-insensitive lookup. Load first
 * returns early if a help switch appears. Otherwise it starts from a JSON arguments file when one
 * is named, then applies the command-line options on top, so options given on the command line
 * override values from the file. GetHelpText renders the same cached metadata, and malformed input
 * raises InvalidCommandLineConfigurationException, or ArgumentException when a value cannot be
 * converted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnifiedSDK.Service.CommandLine;

internal class CommandLineConfigurationLoader<TConfiguration>
where TConfiguration : new() {
    #region Ctor

    public CommandLineConfigurationLoader() {
        InitializeMetadataCache(typeof(TConfiguration));
    }

    #endregion

    private static readonly string[] HelpSwitches = ["--help", "-?", "/?"];

    private static readonly string[] ArgumentsFileSwitches = ["--ArgumentsFilePath", "-af"];

    private readonly Dictionary<string, CommandLinePropertyMetadata> metadataByPropertyName = new(StringComparer.OrdinalIgnoreCase);

    public TConfiguration Load(string[] commandLineArguments, out bool helpRequested) {
        // A help switch anywhere, even in a value position, wins. The return value is then
        // default, which is null for a class, so callers must check helpRequested before using the
        // result.
        helpRequested = commandLineArguments.Any(arg => HelpSwitches.Contains(arg, StringComparer.OrdinalIgnoreCase));
        if (helpRequested) {
            return default!;
        }

        var config = new TConfiguration();

        var argumentsFilePath = GetArgumentsFilePath(commandLineArguments);
        if (!string.IsNullOrEmpty(argumentsFilePath)) {
            config = ArgumentsFileLoader.LoadFromJsonFile<TConfiguration>(argumentsFilePath);
        }

        // Runs after the file load so the command line overrides file values; it also skips the
        // file switch and its path.
        LoadArguments(commandLineArguments, config);

        return config;
    }

    public string GetHelpText(string executableName) {
        StringBuilder sb = new();
        sb.AppendLine("Usage:");
        sb.AppendLine($"  {executableName} [options]");
        sb.AppendLine();
        sb.AppendLine("Options:");

        // Each property is stored under several keys, so this keeps one entry per property. For
        // example, InstallService is printed as "--InstallService, -install, -i".
        foreach (var metadata in metadataByPropertyName.Values.DistinctBy(m => m.Property.Name)) {
            if (metadata.Attribute.Hidden) {
                continue;
            }

            sb.Append($"  --{metadata.Property.Name}");

            var shortAliases = string.Join(", ", metadata.Attribute.Aliases.Select(x => $"-{x}"));
            if (shortAliases.Length > 0) {
                sb.Append($", {shortAliases}");
            }

            sb.AppendLine();
            sb.Append($"    {metadata.Attribute.Description}.");
            if (metadata.Attribute.IsFlag) {
                sb.Append(" Flag, no value required.");
            }

            sb.AppendLine();
            sb.AppendLine();
        }

        sb.AppendLine($"  {string.Join(", ", ArgumentsFileSwitches)} <path>");
        sb.AppendLine("    Specifies the path to a JSON arguments file. The file supports the same properties as the command line.");
        sb.AppendLine();

        sb.AppendLine($"  {string.Join(", ", HelpSwitches)}");
        sb.AppendLine("    Displays this help message.");

        return sb.ToString();
    }

    private static void SetPropertyValue(TConfiguration config, PropertyInfo property, string value) {
        // Nullable types are unwrapped so the converter for the underlying type is used; for
        // example, "Debug" for LogLevel? goes through the enum converter. Only format and
        // not-supported failures are rewrapped as ArgumentException; other exceptions pass through
        // unchanged.
        var propertyType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
        var converter = System.ComponentModel.TypeDescriptor.GetConverter(propertyType);
        try {
            var convertedValue = converter.ConvertFromString(value);
            property.SetValue(config, convertedValue);
        }
        catch (Exception ex) when (ex is FormatException or NotSupportedException) {
            throw new ArgumentException($"Cannot convert '{value}' to {propertyType.Name} for {property.Name}", ex);
        }
    }

    private static string? GetArgumentsFilePath(string[] args) {
        // The loop stops one before the end so args[i + 1] always exists. A file switch given as
        // the last argument is therefore ignored, and only the first occurrence is used.
        for (var i = 0; i < args.Length - 1; i++) {
            if (ArgumentsFileSwitches.Contains(args[i], StringComparer.OrdinalIgnoreCase)) {
                return args[i + 1];
            }
        }

        return null;
    }

    /// <summary>
    /// Only public properties that carry the attribute are registered. If two properties share an
    /// alias, the one registered later replaces the earlier one for that key.
    /// </summary>
    private void InitializeMetadataCache(Type type) {
        foreach (var prop in type.GetProperties()) {
            var attr = prop.GetCustomAttribute<CommandLineKeyAttribute>();
            if (attr is null) {
                continue;
            }

            var metadata = new CommandLinePropertyMetadata(prop, attr);

            foreach (var alias in attr.Aliases) {
                metadataByPropertyName[$"-{alias}"] = metadata;
            }

            metadataByPropertyName[$"--{prop.Name}"] = metadata;
        }
    }

    private void LoadArguments(string[] commandLineArguments, TConfiguration config) {
        var argumentCount = commandLineArguments.Length;

        for (var argumentIndex = 0; argumentIndex < argumentCount; argumentIndex++) {
            var argument = commandLineArguments[argumentIndex];

            // There are no positional arguments: every token must be an option, and values are
            // only read as the token that follows an option.
            if (!argument.StartsWith('-')) {
                throw new InvalidCommandLineConfigurationException($"{ErrorMessages.UnexpectedArgument} {argument}");
            }

            if (ArgumentsFileSwitches.Contains(argument, StringComparer.OrdinalIgnoreCase)) {
                argumentIndex++;
                continue;
            }

            if (!metadataByPropertyName.TryGetValue(argument, out var metadata)) {
                throw new InvalidCommandLineConfigurationException($"{ErrorMessages.UnknownCommandLineOption} {argument}");
            }

            // Flags never consume the next token, so "-pa -r cfg.json" sets AllowedAdminOnly and
            // then reads -r normally.
            if (metadata.Attribute.IsFlag) {
                metadata.Property.SetValue(config, true);
                continue;
            }

            if (argumentIndex + 1 >= argumentCount) {
                throw new InvalidCommandLineConfigurationException($"{ErrorMessages.MissingValueForOption} {argument}");
            }

            var value = commandLineArguments[++argumentIndex];
            // A dash-led value is treated as a missing value. This catches "-i -r x", but it also
            // means a value that really begins with '-' cannot be passed on the command line.
            if (string.IsNullOrEmpty(value) || value.StartsWith('-')) {
                throw new InvalidCommandLineConfigurationException($"{ErrorMessages.MissingValueForOption} {argument}");
            }

            SetPropertyValue(config, metadata.Property, value);
        }
    }

    private static class ErrorMessages {
        public const string MissingValueForOption = "Missing value for option:";

        public const string UnknownCommandLineOption = "Unknown command line option:";

        public const string UnexpectedArgument = "Unexpected argument:";
    }

    /// <summary>
    /// Pairs a property with its attribute so lookups by any alias reach both.
    /// </summary>
    private record CommandLinePropertyMetadata(PropertyInfo Property, CommandLineKeyAttribute Attribute);
}
