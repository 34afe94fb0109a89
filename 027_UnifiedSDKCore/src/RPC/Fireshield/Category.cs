/*
 * Pairs a category name with its FireshieldCategoryType in a Fireshield configuration.
 */
using System;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Core.RPC.Fireshield
{
    public class Category
    {
        public FireshieldCategoryType Type { get; set; }
        public string Name { get; set; }
    }   
}
