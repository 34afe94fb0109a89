namespace Backend.UserApi.Misc
{
    /// <summary>
    /// One name=value pair of a query string; the value is sent as its ToString text.
    /// </summary>
    public class QueryKeyValue
    {
        public QueryKeyValue(string key, object value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }

        public object Value { get; }
    }
}
