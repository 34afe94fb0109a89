/*
 * A writer that does nothing. Every logging overload discards its input, and Initialize returns
 * the same instance without using the name. Name is always empty and IsDisposed is always false.
 * Dispose does nothing but raise Disposed.
 */
using System;
 
 using UnifiedSDK.Core.Logging;
 using UnifiedSDK.Core.Model.Enums;
 
 namespace UnifiedSDK.Tunnel.Model.Logging
 {
     public class DumpLogWriter : ILogWriter
     {
         # region -- Implementation of IDisposable --
 
         public event EventHandler Disposed;
 
         # endregion
 
         #region -- Implementation of ILogWriter --
 
         public string Name => string.Empty;
 
         /// <summary>
         /// Because this is constant false, a cache check such as LogFactory's treats the instance
         /// as live even after Dispose.
         /// </summary>
         public bool IsDisposed => false;
 
         public void Debug(string message) { }
 
         public void Debug(Exception exception) { }
 
         public void Debug(string message, Exception exception) { }
 
         public void Dispose()
         {
             // No flag guards this, so each call to Dispose raises Disposed again.
             Disposed?.Invoke(this, EventArgs.Empty);
 
             GC.SuppressFinalize(this);
         }
 
         public void Error(string message) { }
 
         public void Error(string message, Exception exception) { }
 
         public void Error(Exception exception) { }
 
         public void Warning(string message) { }
 
         public void Warning(string message, Exception exception) { }
 
         public void Warning(Exception exception) { }
 
         public void Info(string message) { }
 
         public void Info(Exception exception) { }
 
         public void Info(string message, Exception exception) { }
 
         public ILogWriter Initialize(string name)
         {
             return this;
         }
 
         public void Write(LogLevel lvl, string message) { }
 
         public void Write(LogLevel lvl, Exception exception) { }
 
         public void Write(LogLevel lvl, string message, Exception exception) { }
        
         # endregion         
     }
 }
