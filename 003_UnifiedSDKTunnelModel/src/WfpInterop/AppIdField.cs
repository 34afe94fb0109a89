namespace UnifiedSDK.Tunnel.Model.WfpInterop;

/// <summary>
/// Provides application id constants and initializes filter conditions based on provided `application path`.
/// </summary>
internal sealed class AppIdField : Field
{
    internal AppIdField(Guid key, string name) : base(key, name)
    {
    }

    /// <summary>
    /// Compares by the application id derived from the path. The raw path is kept for display.
    /// </summary>
    public static Condition operator ==(AppIdField field, string path)
    {
        return new MatchCondition(field, MatchType.Equal, WfpValue.CreateByteBlob(WfpObject.GetAppId(path)), path);
    }

    public static Condition operator !=(AppIdField field, string path)
    {
        return new MatchCondition(field, MatchType.NotEqual, WfpValue.CreateByteBlob(WfpObject.GetAppId(path)), path);
    }
}
