/*
 * Dials a connection entry through a native API and reports its progress as events. A caller dials
 * with an entry and a credential, and the returned handle is kept in _connection under _syncRoot.
 * The native side then calls OnDialCallback for each state change, which raises StateChanged and,
 * on an error or on reaching Connected, queues a result that is raised on the thread pool. Any
 * result other than connected also disposes and clears _connection, so a hang-up, a cancel or a
 * dial error leaves the object ready to dial again.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;
using EDDAJBOHIPDPIOKDHBELLHDAICMMOKALDNHP;
using EDDAJBOHIPDPIOKDHBELLHDAICMMOKALDNHP.DELHHEHOEEOBIKPLFGLLKABPIOAJPAJEIANH;
using EDDAJBOHIPDPIOKDHBELLHDAICMMOKALDNHP.IPIBAIHMPHFBKNKLOKLGHLFIGIGHHFOEGPGH;
using UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras;
using UnifiedSDK.Tunnel.Model.Common;
using GNBICMILFOFGCGLDCBHAPMBNGLCFLJEDPINM;

namespace QUARIRIX
{
    internal sealed class CKHDJDJJPOHAJHGODMNIBEHMFAIGINLKEICP : LHMIKOIJFMCMHONKAEFCJCHLMJDFPAJNGOLJ, IDisposable
    {
        private readonly object _syncRoot;

        /// <summary>
        /// Set by a dial and cleared by QueueResult when a non-connected result is queued; every
        /// read and write happens under _syncRoot.
        /// </summary>
        private KJILMCDOOABAHHEIIKMBHAEKKFBHPAOJGIDP _connection;

        /// <summary>
        /// Held in a field so the delegate stays reachable as long as this instance does, because
        /// the native side invokes it after Dial has returned.
        /// </summary>
        private readonly LHAJDGJGHIGHJBDMEOABDLOJPCEDAKMFKNML _dialCallback;

        /// <summary>
        /// Raised from a pool thread with each queued result, whether connected, failed with an
        /// error, or ended by a hang-up.
        /// </summary>
        public event EventHandler<HLKAAFBJLGPKFFMAHOPOLLFKEBDPAPKHGDCI> AFHNIPBHIIIEMNKLLANICIJJGLPHABNJKDBF;

        /// <summary>
        /// Receives exceptions thrown inside the dial callback or by handlers of the result event.
        /// </summary>
        public event EventHandler<ErrorEventArgs> KECFODBIJAHPMFCPACHEHPEOBONCPFMEFMFN;

        public event ValueEventHandler<JDMBAOHKCPHPHPPFDAIKGJIKLBLJMPEDDJMC> StateChanged;

        public CKHDJDJJPOHAJHGODMNIBEHMFAIGINLKEICP()
        {
            _syncRoot = new object();
            _dialCallback = new LHAJDGJGHIGHJBDMEOABDLOJPCEDAKMFKNML(OnDialCallback);
        }

        /// <summary>
        /// Builds the dial parameters before taking the lock, then dials under it with default
        /// options and stores the handle before returning it.
        /// </summary>
        public KJILMCDOOABAHHEIIKMBHAEKKFBHPAOJGIDP ABHCKDGEDEEBHGGBPHNAOFFLJIAJCBOCMEJH(IEntry entry, System.Net.NetworkCredential credential)
        {
            HGOIKBKCJNOCIKDBJKKHKFEEHJHPFFHBHCHC dialParams = CreateDialParams(entry.ProfileName, credential);
            lock (_syncRoot)
            {
                _connection = Dial(entry.PhoneBookPath, dialParams, default(AGELGPOLOFPOAOLLKMNLKCONFCDOFMBCMEAP), _dialCallback);
                return _connection;
            }
        }

        /// <summary>
        /// Hangs up and queues a non-connected result, which also disposes and clears _connection;
        /// when there is no connection, both steps do nothing.
        /// </summary>
        public void CEOAAPDAEJDMMFNIGBLKGHBHBOHDIIHCOOFF()
        {
            lock (_syncRoot)
            {
                HangUp(_connection);
                QueueResult(_connection, null, hangup: false, connected: false);
            }
        }

        /// <summary>
        /// Works like the method above but passes the token into the queued result for the event's
        /// handlers.
        /// </summary>
        public void JFCLEHLCMGCDOMCLCPLPFPGBCGHPBHMIDALI(CancellationToken cancellationToken)
        {
            lock (_syncRoot)
            {
                HangUp(_connection);
                QueueResult(_connection, null, hangup: false, connected: false, cancellationToken);
            }
        }

        /// <summary>
        /// Hangs up and disposes the current connection but leaves the field set.
        /// </summary>
        public void Dispose()
        {
            lock (_syncRoot)
            {
                HangUp(_connection);
                KJILMCDOOABAHHEIIKMBHAEKKFBHPAOJGIDP connection = _connection;
                if (connection != null)
                {
                    connection.Dispose();
                }
            }
        }

        private static KJILMCDOOABAHHEIIKMBHAEKKFBHPAOJGIDP Dial(string phonebookPath, HGOIKBKCJNOCIKDBJKKHKFEEHJHPFFHBHCHC dialParams, AGELGPOLOFPOAOLLKMNLKCONFCDOFMBCMEAP options, LHAJDGJGHIGHJBDMEOABDLOJPCEDAKMFKNML callback)
        {
            KFHCLGJHLOLGKHLHCKBIFGJKBHECEFOEGGMM connection = null;
            int optionsSize = Marshal.SizeOf(typeof(AGELGPOLOFPOAOLLKMNLKCONFCDOFMBCMEAP));
            IntPtr optionsPtr = Marshal.AllocHGlobal(optionsSize);
            try
            {
                // Each struct's first field is set to its own marshalled size before it is copied
                // to unmanaged memory, and the options also carry a nested struct that gets its
                // own size.
                options.FEILKIPFNEJIFCHCHLFIKONLGOCLIHEKLMIA = optionsSize;
                options.GIALGCNMKMKIEJLAAPKDJFFCGAKKMFFPEPHB.FEILKIPFNEJIFCHCHLFIKONLGOCLIHEKLMIA = Marshal.SizeOf(typeof(ACJMNDAHOKLGMKDDADCMHHDBDHLIANGDAOOO));
                Marshal.StructureToPtr(options, optionsPtr, fDelete: true);
                int paramsSize = Marshal.SizeOf(typeof(HGOIKBKCJNOCIKDBJKKHKFEEHJHPFFHBHCHC));
                IntPtr paramsPtr = Marshal.AllocHGlobal(paramsSize);
                try
                {
                    dialParams.FEILKIPFNEJIFCHCHLFIKONLGOCLIHEKLMIA = paramsSize;
                    Marshal.StructureToPtr(dialParams, paramsPtr, fDelete: true);
                    // Passes the phonebook path, both buffers, the value 2 and the callback, and
                    // the native call fills the out handle.
                    BAFIJFIIBGIANCPCHOIMIGOBFDCOLGINIPAP.NMLMJFHEFMFJIDEDJNJECIFCMMJEPCNDDGNH(NMELEKIAFCAPEDDOGIGNDGINOAPEIKLAFCOH.KNAKKKMHOBDIACFHEICLCILDBLDKFPKPFNOD(optionsPtr, phonebookPath, paramsPtr, 2, callback, out connection));
                    return connection;
                }
                catch
                {
                    // If anything in the block throws, whatever handle the out parameter received
                    // is hung up before the exception is rethrown.
                    HangUp(connection);
                    throw;
                }
                finally
                {
                    // Both buffers are freed in finally blocks, so they are released whether the
                    // call returns or throws.
                    Marshal.FreeHGlobal(paramsPtr);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(optionsPtr);
            }
        }

        private static void HangUp(KJILMCDOOABAHHEIIKMBHAEKKFBHPAOJGIDP connection)
        {
            if (connection != null)
            {
                // Blocks the calling thread until the asynchronous hang-up finishes, even when the
                // caller holds _syncRoot.
                CLBJGGCGBABMHGKGGDJJLOALJLKBNBFKJPBN.NPKLODNLOEPFHGIGPELIKJLCMPCFOGAOJECD(connection).GetAwaiter().GetResult();
            }
        }

        private static HGOIKBKCJNOCIKDBJKKHKFEEHJHPFFHBHCHC CreateDialParams(string entryName, System.Net.NetworkCredential credential)
        {
            // Copies only the entry name and the credential's user name, password and domain; the
            // size field is set later in Dial.
            return new HGOIKBKCJNOCIKDBJKKHKFEEHJHPFFHBHCHC
            {
                ACMOPIIALKILBNIJPCAOFIODLGOIMFNOHKED = entryName,
                HJOCAKFICIIGEPFMCPAEPBOHPDJAPJDFFGAM = credential.UserName,
                LAIBNLOIFOBOMDPPMDNEOHNACCHEAAMNLACE = credential.Password,
                EEJPJLKGDMCHNLLEOOECAKHAGJPENFEBIPGE = credential.Domain
            };
        }

        /// <summary>
        /// Returns false after an error and true otherwise, including after an exception is
        /// reported. For example, errorCode 5 raises StateChanged, hangs up the wrapper, queues a
        /// result with an exception built from 5, clears _connection and returns false.
        /// </summary>
        private bool OnDialCallback(IntPtr callbackId, int subEntry, IntPtr handle, int message, JDMBAOHKCPHPHPPFDAIKGJIKLBLJMPEDDJMC state, int errorCode, int extendedErrorCode)
        {
            // A temporary wrapper around the raw handle, separate from _connection and disposed in
            // finally unless it was handed to a queued result.
            KFHCLGJHLOLGKHLHCKBIFGJKBHECEFOEGGMM connection = new KFHCLGJHLOLGKHLHCKBIFGJKBHECEFOEGGMM(handle);
            bool queued = false;
            try
            {
                OnStateChanged(state);
                if (errorCode != 0)
                {
                    HangUp(connection);
                    queued = true;
                    QueueResult(connection, BAFIJFIIBGIANCPCHOIMIGOBFDCOLGINIPAP.LODFAKBOJKMHBABFCDCCDCJDNFLBENBOHCEH(errorCode), hangup: false, connected: false);
                    return false;
                }
                // Intermediate states only raise StateChanged, and the wrapper is then disposed in
                // finally.
                if (state == JDMBAOHKCPHPHPPFDAIKGJIKLBLJMPEDDJMC.Connected)
                {
                    queued = true;
                    QueueResult(connection, null, hangup: false, connected: true);
                }
            }
            catch (Exception exception)
            {
                KECFODBIJAHPMFCPACHEHPEOBONCPFMEFMFN?.Invoke(this, new ErrorEventArgs(exception));
            }
            finally
            {
                if (!queued)
                    connection.Dispose();
            }
            return true;
        }

        private void QueueResult(KJILMCDOOABAHHEIIKMBHAEKKFBHPAOJGIDP connection, Exception error, bool hangup, bool connected, CancellationToken cancellationToken = default(CancellationToken))
        {
            // With no connection nothing is queued and _connection is left as it is.
            if (connection == null)
            {
                return;
            }
            HLKAAFBJLGPKFFMAHOPOLLFKEBDPAPKHGDCI parameter = new HLKAAFBJLGPKFFMAHOPOLLFKEBDPAPKHGDCI(connection, error, hangup, connected, null, cancellationToken);
            // Handlers run on a pool thread, so the native callback and the hang-up methods do not
            // wait for them.
            System.Threading.ThreadPool.QueueUserWorkItem(this.RaiseResult, parameter);
            if (!connected)
            {
                // Disposes the stored connection, not the one passed in; the lock is re-entrant,
                // so callers already holding _syncRoot get through.
                lock (_syncRoot)
                {
                    _connection?.Dispose();
                    _connection = null;
                }
            }
        }

        private void OnStateChanged(JDMBAOHKCPHPHPPFDAIKGJIKLBLJMPEDDJMC state)
        {
            StateChanged?.Invoke(this, new ValueEventArgs<JDMBAOHKCPHPHPPFDAIKGJIKLBLJMPEDDJMC>(state));
        }

        private void RaiseResult(object state)
        {
            try
            {
                this.AFHNIPBHIIIEMNKLLANICIJJGLPHABNJKDBF?.Invoke(this, (HLKAAFBJLGPKFFMAHOPOLLFKEBDPAPKHGDCI)state);
            }
            catch (Exception e)
            {
                // Handler exceptions are sent to the error event instead of escaping on the pool
                // thread.
                this.KECFODBIJAHPMFCPACHEHPEOBONCPFMEFMFN?.Invoke(this, new ErrorEventArgs(e));
            }
        }
    }
}
