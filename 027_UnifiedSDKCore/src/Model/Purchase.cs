/*
 * Serializable record of one purchase: identifier, type, check-time string and active flag.
 */
using Newtonsoft.Json;
using System;

namespace UnifiedSDK.Core.Model;

[System.Serializable]
public class Purchase
{
    public string Id { get; set; }
    public string Type { get; set; }
    public string CheckTime { get; set; }
    public bool ActivePurchase { get; set; }
}
