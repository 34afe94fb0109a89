using Newtonsoft.Json;

namespace Foundation.Sentry.Model;

/// <summary>
/// One call-stack entry as serialized for the error-reporting service; the JSON names are camelCase
/// and must match what the service expects.
/// </summary>
public class StackFrame
{
  /// <summary>Memory address</summary>
  [JsonProperty(PropertyName = "address")]
  public string Address { get; set; }

  /// <summary>Code / operations / instructions performed</summary>
  [JsonProperty(PropertyName = "code")]
  public string Code { get; set; }

  /// <summary>Object name without package</summary>
  [JsonProperty(PropertyName = "className")]
  public string ClassName { get; set; }

  /// <summary>Performed method</summary>
  [JsonProperty(PropertyName = "methodName")]
  public string MethodName { get; set; }

  /// <summary>
  /// Code line number containing operations mentioned in <see cref="P:Foundation.Sentry.Model.StackFrame.Code" />
  /// </summary>
  [JsonProperty(PropertyName = "lineNumber")]
  public int? LineNumber { get; set; }

  /// <summary>Source code file name</summary>
  [JsonProperty(PropertyName = "fileName")]
  public string FileName { get; set; }
}
