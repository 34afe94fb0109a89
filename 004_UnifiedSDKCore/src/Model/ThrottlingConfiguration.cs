/*
 * Holds the throttling on/off switch, an optional global SpeedLimit and a list of per-client
 * SpeedLimits, and converts them to and from a single JSON object. ToJson writes each client's
 * process names into a separate processLimits map keyed by ClientId. Parse rebuilds the
 * SpeedLimits first and then attaches those names to the matching entries. Setting IsEnabled or
 * GlobalSpeedLimit raises PropertyChanged, and the collection reports its own changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnifiedSDK.Core.Model
{
    public class ThrottlingConfiguration : INotifyPropertyChanged
    {
        private bool isEnabled;
        private SpeedLimit globalSpeedLimit;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                isEnabled = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<SpeedLimit> SpeedLimits { get; private set; } = new ObservableCollection<SpeedLimit>();

        public SpeedLimit GlobalSpeedLimit
        {
            get { return globalSpeedLimit; }
            set
            {
                globalSpeedLimit = value;
                OnPropertyChanged();
            }
        }

        public static ThrottlingConfiguration FromJson(string json)
        {
            return new ThrottlingConfiguration().Parse(json);
        }

        public static ThrottlingConfiguration FromJson(JObject obj)
        {
            return new ThrottlingConfiguration().Parse(obj);
        }

        public string ToJson()
        {
            // Uses JsonConvert defaults rather than JsonHelper settings; the ToDictionary below
            // throws if two SpeedLimits share a ClientId.
            return JsonConvert.SerializeObject(new
            {
                isEnabled = IsEnabled,
                globalLimit = GlobalSpeedLimit,
                speedLimits = SpeedLimits.Select(p => new
                {
                    p.ClientId,
                    p.In,
                    p.Out
                }),
                processLimits = SpeedLimits.ToDictionary(
                    p => p.ClientId,
                    p => p.ProcessesList.Select(pi => pi.ProcessName))
            });
        }

        public ThrottlingConfiguration Parse(string json)
        {
            JObject obj = JObject.Parse(json);
            return this.Parse(obj);
        }

        private ThrottlingConfiguration Parse(JObject obj)
        {
            // isEnabled, speedLimits and processLimits must be present, otherwise reading them
            // fails.
            IsEnabled = obj["isEnabled"].ToObject<bool>();
            if (obj.ContainsKey("globalLimit") && obj["globalLimit"].Type != JTokenType.Null)
                GlobalSpeedLimit = obj["globalLimit"].ToObject<SpeedLimit>();
            else
                GlobalSpeedLimit = null;
            // Clearing replaces rather than merges, so reparsing the same instance keeps only the
            // JSON's entries, and process names attach to the newly read objects.
            SpeedLimits.Clear();
            foreach (var sl in obj["speedLimits"].ToObject<ObservableCollection<SpeedLimit>>())
                SpeedLimits.Add(sl);

            // Each processLimits key must match a ClientId in speedLimits, or First throws; for
            // example, {"7":["a.exe"]} adds an item named a.exe to the limit whose ClientId is 7.
            foreach (var pr in obj["processLimits"].ToObject<Dictionary<int, List<string>>>()
                          .ToDictionary(
                              p => SpeedLimits.First(s => s.ClientId == p.Key),
                              p => p.Value))
                foreach (var process in pr.Value)
                    pr.Key.ProcessesList.Add(new ThrottlingProcessItem { ProcessName = process });

            return this;
        }

        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
