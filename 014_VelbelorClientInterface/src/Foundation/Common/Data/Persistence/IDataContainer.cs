// Written for the callers in 014 (no file held it): a named store of values (TrialController keeps
// its last show time in one).
namespace Foundation.Common.Data.Persistence
{
    public interface IDataContainer
    {
        IDataContainer Open(string name);

        bool TryRead<T>(string key, out T value);

        void Write<T>(string key, T value);
    }
}
