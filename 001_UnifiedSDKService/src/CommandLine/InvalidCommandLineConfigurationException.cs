/*
 * Thrown by the command-line loader for unexpected arguments, unknown options or missing values;
 * its constructors only pass their arguments on to Exception.
 */
using System;

namespace UnifiedSDK.Service.CommandLine;

public class InvalidCommandLineConfigurationException : Exception {
    public InvalidCommandLineConfigurationException() {
    }

    public InvalidCommandLineConfigurationException(string message) : base(message) {
    }

    public InvalidCommandLineConfigurationException(string message, Exception inner) : base(message, inner) {
    }
}
