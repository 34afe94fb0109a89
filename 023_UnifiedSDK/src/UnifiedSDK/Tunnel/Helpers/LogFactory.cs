/*
 * Caches one log writer per name and reuses it until that writer reports itself disposed. On a
 * miss it resolves a new ILogWriter from SdkProvider and calls Initialize(name) on it. Every
 * access to the dictionary happens under a lock on the dictionary itself. Each writer it creates
 * is subscribed to OnWriter_Disposed, so disposing the writer from anywhere unsubscribes it and
 * removes the entry whose key equals the writer's Name.
 */
using System;
 using System.Collections.Generic;
 
 using UnifiedSDK.Core.Logging;
 
 namespace UnifiedSDK.Tunnel.Helpers
 {
     internal sealed class LogFactory
     {
         #region -- Variables --
 
         private readonly Dictionary<string, ILogWriter> _writers;
 
         #endregion
 
         #region -- Constructors --
 
         public LogFactory()
         {
             _writers = new Dictionary<string, ILogWriter>();
         }
 
         #endregion
 
         #region -- Public methods --
 
         public ILogWriter GetWriter<T>()
         {
             // The type's full name is the key, e.g. GetWriter<LogFactory>() looks up
             // "UnifiedSDK.Tunnel.Helpers.LogFactory".
             return GetWriter(typeof(T).FullName);
         }
 
         public ILogWriter GetWriter(string name)
         {
             lock (_writers)
             {
                 // A cached entry whose writer is already disposed falls through and is
                 // overwritten below.
                 if (_writers.ContainsKey(name) && !_writers[name].IsDisposed)
                 {
                     return _writers[name];
                 }
 
                 var logger = SdkProvider.Resolve<ILogWriter>().Initialize(name);
 
                 if (_writers.ContainsKey(name))
                 {
                     _writers[name] = logger;
                 }
                 else
                 {
                     _writers.Add(name, logger);
                 }
 
                 // Subscribing here lets disposal of the writer remove its own cache entry.
                 logger.Disposed += OnWriter_Disposed;
 
                 return logger;
             }
         }
 
         public void RemoveWriter(string name)
         {
             lock (_writers)
             {
                 if (_writers.ContainsKey(name))
                 {
                     // Dispose raises Disposed on this thread, and the handler re-enters this
                     // lock. That works because Monitor locks are reentrant. The handler removes
                     // by writer.Name; the Remove below then clears this key.
                     _writers[name].Dispose();
 
                     _writers.Remove(name);
                 }
             }
         }
 
         public void RemoveWriter(ILogWriter writer)
         {
             if (writer == null)
             {
                 throw new ArgumentNullException(nameof(writer));
             }
 
             lock (_writers)
             {
                 // Dictionary.Remove returns false for a missing key rather than throwing.
                 _writers.Remove(writer.Name);
             }
         }
 
         #endregion
 
         #region -- Event handlers --
 
         private void OnWriter_Disposed(object sender, EventArgs e)
         {
             var writer = sender as ILogWriter;
             if (writer == null)
             {
                 throw new ArgumentNullException(nameof(sender));
             }
 
             // Unsubscribing first means a second Disposed event from the same writer no longer
             // reaches this factory.
             writer.Disposed -= OnWriter_Disposed;
 
             RemoveWriter(writer);
         }
 
         #endregion
     }
 }
