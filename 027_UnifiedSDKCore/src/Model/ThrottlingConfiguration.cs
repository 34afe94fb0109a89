/*
 * Holds the traffic throttling settings: an on/off switch, an optional global limit and per-client
 * speed limits, each carrying the process names it applies to. Parse fills an instance from a
 * JObject. It sets the scalar values through their setters so that PropertyChanged fires, and it
 * refills the existing SpeedLimits collection in place. ToJson flattens the limits into a list of
 * ClientId/In/Out entries plus a separate Process map from ClientId to process names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnifiedSDK.Core.Model
{
    public class ThrottlingConfiguration : INotifyPropertyChanged
    {
        private ObservableCollection<SpeedLimit> _speedLimits;
        private bool _isEnabled;
        private SpeedLimit _globalSpeedLimit;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                OnChange();
            }
        }

        public SpeedLimit GlobalSpeedLimit
        {
            get => _globalSpeedLimit;
            set
            {
                _globalSpeedLimit = value;
                OnChange();
            }
        }

        public ObservableCollection<SpeedLimit> SpeedLimits
        {
            get => _speedLimits;
            private set => _speedLimits = value;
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
            // SpeedLimits must have distinct ClientIds, because ToDictionary throws
            // ArgumentException on a duplicate key.
            return JsonConvert.SerializeObject(new
            {
                IsEnabled,
                GlobalSpeedLimit,
                SpeedLimits = SpeedLimits.Select(p => new
                {
                    p.ClientId,
                    p.In,
                    p.Out
                }),
                Process = SpeedLimits.ToDictionary(p => p.ClientId, p => p.ProcessesList.Select(pi => pi.ProcessName))
            });
        }

        public ThrottlingConfiguration()
        {
            SpeedLimits = [];
        }

        public ThrottlingConfiguration Parse(string json)
        {
            var o = JObject.Parse(json);
            return Parse(o);
        }

        private ThrottlingConfiguration Parse(JObject o)
        {
            IsEnabled = o["isEnabled"].ToObject<bool>();
            // A missing key and an explicit JSON null both clear the global limit.
            if (o.ContainsKey("globalSpeedLimit") && o["globalSpeedLimit"].Type != JTokenType.Null)
            {
                GlobalSpeedLimit = o["globalSpeedLimit"].ToObject<SpeedLimit>();
            }
            else
            {
                GlobalSpeedLimit = null;
            }

            // Clearing and refilling the collection, rather than assigning a new one, keeps the
            // same ObservableCollection instance for anyone already bound to it.
            SpeedLimits.Clear();
            foreach (var s in o["speedLimits"].ToObject<ObservableCollection<SpeedLimit>>())
            {
                SpeedLimits.Add(s);
            }
            // Each process entry is attached to the first speed limit with the same ClientId, and
            // a key with no matching limit makes First throw. Example: process {"5": ["a","b"]}
            // adds items a and b to the limit whose ClientId is 5.
            foreach (var kvp in o["process"].ToObject<Dictionary<int, List<string>>>().ToDictionary(o => this.SpeedLimits.First(s => s.ClientId == o.Key), o => o.Value))
            {
                foreach (var ps in kvp.Value)
                {
                    kvp.Key.ProcessesList.Add(new ThrottlingProcessItem
                    {
                        ProcessName = ps
                    });
                }
            }
            return this;
        }

        private void OnChange([CallerMemberName] string propertyName = null)
        {
            // Returning early skips building the event args when nobody is subscribed.
            if (PropertyChanged == null)
                return;
            var eventArgs = new PropertyChangedEventArgs(propertyName);
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
