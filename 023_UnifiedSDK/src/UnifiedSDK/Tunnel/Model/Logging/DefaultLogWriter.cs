/*
 * Adapts ILogWriter onto Microsoft.Extensions.Logging. Initialize creates an ILogger from the
 * injected factory, and every Debug, Error, Warning, Info and Write overload forwards to that
 * logger. Each forwarding call null-checks the logger, so calls before Initialize or after Dispose
 * do nothing, and any exception from logging is swallowed. Dispose clears the logger, marks the
 * writer disposed and raises Disposed once, which is the event LogFactory listens to.
 */
using System;
 using Microsoft.Extensions.Logging;
 
 using UnifiedSDK.Core.Logging;
 using UnifiedSDK.Core.Model.Enums;
 using UnifiedSDK.Tunnel.Model.Extensions;
 using LogLevel = UnifiedSDK.Core.Model.Enums.LogLevel;
 
 namespace UnifiedSDK.Tunnel.Model.Logging
 {
     public class DefaultLogWriter : ILogWriter
     {
         #region -- Variables --
 
         /// <summary>
         /// The factory is only used to create the logger; this class never disposes it.
         /// </summary>
         private readonly ILoggerFactory _loggerFactory;       
         private ILogger _logger;
 
         #endregion
 
         #region -- Constructors --
 
         public DefaultLogWriter(ILoggerFactory loggerFactory)
         {
             _loggerFactory = loggerFactory;
             // Initialize names only the underlying logger, so Name stays the empty string set
             // here.
             this.Name = string.Empty;
         }
 
         #endregion 
 
         #region -- Implementation of IDisposable --
 
         public event EventHandler Disposed;
 
         #endregion
 
         #region -- Implementation of ILogWriter --
 
         public string Name { get; private set; }
 
         public bool IsDisposed { get; private set; }
 
         public ILogWriter Initialize(string name)
         {
             // Only the first call creates a logger. Initialize("A") followed by Initialize("B")
             // still logs under category "A", until Dispose clears the logger.
             if (_logger == null)
             {
                 // A null name becomes the empty category.
                 _logger = _loggerFactory.CreateLogger(name ?? string.Empty);
             }
 
             return this;
         }
 
         public void Debug(string message)
         {
             // The message is passed as a message template, so braces in it are parsed as
             // placeholders. Any exception that results is swallowed.
             try { _logger?.LogDebug(message); }
             catch { }
         }
 
         public void Debug(Exception exception)
         {
             // The overloads that take only an exception pass an empty message.
             try { _logger?.LogDebug(exception, string.Empty); }
             catch { }
         }
 
         public void Debug(string message, Exception exception)
         {
             try { _logger?.LogDebug(exception, message); }
             catch { }
         }
 
         public void Error(string message)
         {
             try { _logger?.LogError(message); }
             catch { }
         }
 
         public void Error(string message, Exception exception)
         {
             try { _logger?.LogError(exception, message); }
             catch { }
         }
 
         public void Error(Exception exception)
         {
             try { _logger?.LogError(exception, string.Empty); }
             catch { }
         }
 
         public void Warning(string message)
         {
             try { _logger?.LogWarning(message); }
             catch { }
         }
 
         public void Warning(string message, Exception exception)
         {
             try { _logger?.LogWarning(exception, message); }
             catch { }
         }
 
         public void Warning(Exception exception)
         {
             try { _logger?.LogWarning(exception, string.Empty); }
             catch { }
         }
 
         public void Info(string message)
         {
             try { _logger?.LogInformation(message); }
             catch { }
         }
 
         public void Info(Exception exception)
         {
             try { _logger?.LogInformation(exception, string.Empty); }
             catch { }
         }
 
         public void Info(string message, Exception exception)
         {
             try { _logger?.LogInformation(exception, message); }
             catch { }
         }
 
         public void Write(LogLevel lvl, string message)
         {            
             // lvl.ToMS() supplies the Microsoft LogLevel that Log requires.
             try { _logger?.Log(lvl.ToMS(), message); }
             catch { }
         }
 
         public void Write(LogLevel lvl, Exception exception)
         {            
             try { _logger?.Log(lvl.ToMS(), exception, string.Empty); }
             catch { }
         }
 
         public void Write(LogLevel lvl, string message, Exception exception)
         {            
             try { _logger?.Log(lvl.ToMS(), exception, message); }
             catch { }
         }
 
         public void Dispose()
         {
             Dispose(true);
             GC.SuppressFinalize(this);
         }
 
         protected virtual void Dispose(bool disposing)
         {
             // This guard makes Dispose idempotent, so Disposed fires at most once per instance.
             if (!IsDisposed)
             {
                 // On the non-disposing path only the state flag changes.
                 if (disposing)
                 {
                     _logger = null;
                 }
 
                 IsDisposed = true;
 
                 // IsDisposed is already true when handlers run, so a cache checking it treats
                 // this writer as dead.
                 Disposed?.Invoke(this, EventArgs.Empty);
             }
         }                            
 
         #endregion
     }
 }
