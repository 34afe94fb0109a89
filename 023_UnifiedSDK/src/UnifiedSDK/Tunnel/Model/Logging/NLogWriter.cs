using System;
 using NLog;
 using UnifiedSDK.Core.Logging;
 using UnifiedSDK.Core.Model.Enums;
 using UnifiedSDK.Tunnel.Model.Extensions;
 using LogLevel = UnifiedSDK.Core.Model.Enums.LogLevel;
 
 namespace UnifiedSDK.Tunnel.Model.Logging
 {
     #region -- System --
 
     # pragma warning disable
 
     #endregion 
 
     public class NLogWriter : ILogWriter
     {
         #region -- Variables --
 
         /// <summary>
         /// Null until Initialize and again after Dispose; every logging call checks it.
         /// </summary>
         private ILogger _logger;        
 
         #endregion 
 
         #region -- Implementation of IDisposable --
 
         public event EventHandler Disposed;
 
         #endregion
 
         #region -- Implementation of ILogWriter --
 
         /// <summary>
         /// Initialize does not assign this, so it stays empty.
         /// </summary>
         public string Name { get; private set; } = string.Empty;
 
         public bool IsDisposed { get; private set; }
 
         public ILogWriter Initialize(string name)
         {
             // Unlike a create-once design, every call replaces the logger, and a null name maps
             // to "". LogManager.GetLogger hands back the same cached NLog logger for a repeated
             // name. Calling this after Dispose restores logging even though IsDisposed stays
             // true.
             _logger = NLog.LogManager.GetLogger(name ?? string.Empty);
 
             return this;
         }
 
         public void Debug(string message)
         {
             try { _logger?.Debug(message); }
             catch { }
         }
 
         public void Debug(Exception exception)
         {
             try { _logger?.Debug(exception); }            
             catch { }
         }
 
         public void Debug(string message, Exception exception)
         {
             try { _logger?.Debug(exception, message); }
             catch { }
         }
 
         public void Error(string message)
         {
             try { _logger?.Error(message); }
             catch { }
         }
 
         public void Error(string message, Exception exception)
         {
             try { _logger?.Error(exception, message); }
             catch { }
         }
 
         public void Error(Exception exception)
         {
             try { _logger?.Error(exception); }
             catch { }
         }
 
         public void Warning(string message)
         {
             try { _logger?.Warn(message); }
             catch { }
         }
 
         public void Warning(string message, Exception exception)
         {
             try { _logger?.Warn(exception, message); }
             catch { }
         }
 
         public void Warning(Exception exception)
         {
             try { _logger?.Warn(exception); }
             catch { }
         }
 
         public void Info(string message)
         {
             try { _logger?.Info(message); }
             catch { }
         }
 
         public void Info(Exception exception)
         {
             try { _logger?.Info(exception); }
             catch { }
         }
 
         public void Info(string message, Exception exception)
         {
             try { _logger?.Info(exception, message); }
             catch { }
         }
 
         public void Write(LogLevel lvl, string message)
         {
             // lvl.ToNlog() supplies the NLog LogLevel that Log requires.
             try { _logger?.Log(lvl.ToNlog(), message); }
             catch { }
         }
 
         public void Write(LogLevel lvl, Exception exception)
         {
             try { _logger?.Log(lvl.ToNlog(), exception); }
             catch { }
         }
 
         public void Write(LogLevel lvl, string message, Exception exception)
         {
             try { _logger?.Log(lvl.ToNlog(), exception, message); }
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
                 if (disposing)
                 {
                     _logger = null;
                 }
 
                 IsDisposed = true;
 
                 // Handlers run after IsDisposed is set, so they observe the writer as disposed.
                 Disposed?.Invoke(this, EventArgs.Empty);
             }
         }        
         #endregion
     }    
 }
