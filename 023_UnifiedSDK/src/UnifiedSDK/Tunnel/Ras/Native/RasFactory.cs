/*
 * Provides the native IRasFactory. Building it runs runtime bootstrapping, and each create method
 * returns a new object.
 */
namespace UnifiedSDK.Tunnel.Ras.Native
{
    using System.IO;
    using System.Runtime.CompilerServices;

    internal sealed class RasFactory : IRasFactory
    {
        public RasFactory()
        {
            // Bootstrapping runs in the constructor, so it finishes before any create method can
            // be called.
            RuntimeSupport.Bootstrapper.Initialize();
        }

        public IRasConnectionMonitor CreateConnectionMonitor()
        {
            return new RasConnectionMonitor();
        }

        public IRasDialer CreateDialer()
        {
            return new RasDialer();
        }

        public IRasConnectionProvider CreateConnectionProvider()
        {
            return new RasConnectionProvider();
        }

        public IRasPhonebook CreatePhonebook(string folderName)
        {
            // The phonebook path joins the temp directory, the caller's folderName and a fixed
            // name from the string table, so folderName "Vpn" gives the temp directory, then Vpn,
            // then that name.
            return new RasPhonebook(
                System.IO.Path.Combine(
                    System.IO.Path.GetTempPath(),
                    folderName,
                    EncodedText.StringTable.Get(10410)));
        }
    }
}
