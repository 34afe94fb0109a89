/*
 * Serializable subscriber profile combining identity, carrier, timestamps, device and session
 * counts, plus nested Purchase, Social and Bundle objects.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace UnifiedSDK.Core.Model;

[System.Serializable]
public class Subscriber
{
    public string Locale { get; set; }
    public string CarrierId { get; set; }
    public string CarrierName { get; set; }
    public string AuthenticationMethod { get; set; }
    public string GivenName { get; set; }
    public int Condition { get; set; }
    public List<Purchase> Purchases { get; set; }
    public string ExtRef { get; set; }
    /// <summary>
    /// Stored as a DateTime, unlike Purchase.CheckTime, which is kept as a string.
    /// </summary>
    public DateTime RegistrationTime { get; set; }
    public DateTime ConnectionTime { get; set; }
    public Social Social { get; set; }
    public string Name { get; set; }
    public long Id { get; set; }
    public int ActivatedDevices { get; set; }
    public int ActiveSessions { get; set; }
    public Bundle Bundle { get; set; }
}
