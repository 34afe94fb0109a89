// Stands in for openvpn.exe as VpnProcessHandler starts it (--config FILE): reads the options the
// config file gives, serves the management interface on the --management address, connects to the
// first --remote it reaches over --proto, sends the --auth-user-pass credentials there and counts
// the bytes it sends and receives. Management lines: >INFO: on connect, >STATE: (TCP_CONNECT or
// RESOLVE, AUTH, CONNECTED with the tunnel's local address and the server's address and port,
// EXITING), >BYTECOUNT:rx,tx every N seconds after "bytecount N", and SUCCESS:/ERROR: answers to
// the commands OpenVpnTunnel sends ("state on", "bytecount N"); the tunnel starts once state
// notifications are on. Its log goes to --log-append. It ends on SIGTERM, or (Windows) when the
// --service event is set, with exit code 0; when no --remote takes the connection or the server
// refuses the credentials, with 1.
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace OpenVpn.Stub;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length != 2 || args[0] != "--config")
        {
            Console.Error.WriteLine("usage: OpenVpn.Stub --config FILE");
            return 1;
        }

        var options = File.ReadAllLines(args[1])
            .Select(Tokenize)
            .Where(p => p.Count > 0)
            .ToList();
        using var vpn = new OpenVpnProcess(options);
        return vpn.Run();
    }

    /// <summary>
    /// Splits one config line into words; quoted words may hold spaces and backslash escapes.
    /// </summary>
    private static List<string> Tokenize(string line)
    {
        var words = new List<string>();
        var word = new StringBuilder();
        bool quoted = false, inWord = false;
        for (var i = 0; i < line.Length; i++)
        {
            var c = line[i];
            if (quoted && c == '\\' && i + 1 < line.Length)
            {
                word.Append(line[++i]);
            }
            else if (c == '"')
            {
                quoted = !quoted;
                inWord = true;
            }
            else if (!quoted && char.IsWhiteSpace(c))
            {
                if (inWord) words.Add(word.ToString());
                word.Clear();
                inWord = false;
            }
            else
            {
                word.Append(c);
                inWord = true;
            }
        }

        if (inWord) words.Add(word.ToString());
        return words;
    }
}
