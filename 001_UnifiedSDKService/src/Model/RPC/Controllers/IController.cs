/*
 * RPC controller contract: it creates response items and executes a function for a requested
 * return type.
 */
using System;
using UnifiedSDK.Core.RPC;

namespace UnifiedSDK.Service.Model.RPC.Controllers;

internal interface IController {
    IItem CreateResponseItem();

    object Execute(Type returnType, Func<object> function);
}
