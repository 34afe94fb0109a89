// Written for the callers in 014 (no file held it): a data container over the settings file; a
// container opened by name keeps its values under "name.key".
using Foundation.Common.Settings;

namespace Foundation.Common.Data.Persistence
{
    public sealed class SettingsDataContainer : IDataContainer
    {
        private readonly JsonSettingsStore store;
        private readonly string prefix;

        public SettingsDataContainer(JsonSettingsStore store)
            : this(store, string.Empty)
        {
        }

        private SettingsDataContainer(JsonSettingsStore store, string prefix)
        {
            this.store = store;
            this.prefix = prefix;
        }

        public IDataContainer Open(string name) => new SettingsDataContainer(store, prefix + name + ".");

        public bool TryRead<T>(string key, out T value) => store.TryGet(prefix + key, out value);

        public void Write<T>(string key, T value) => store.Set(prefix + key, value);
    }
}
