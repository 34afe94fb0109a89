/*
 * Builds a web request for one update URL.
 */
using System;
using System.Net;

namespace Foundation.Update;

internal interface IUpdateRequestFactory
{
    WebRequest Create(Uri url);
}
