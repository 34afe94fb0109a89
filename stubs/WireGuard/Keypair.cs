// Stand-in for the WireGuard embeddable tunnel library's Keypair (generated through tunnel.dll):
// a random 32-byte private key and a random 32-byte public key, both Base64, as the callers use
// them (the public key goes to the node API, the private key into the tunnel configuration).
using System.Security.Cryptography;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Wireguard.Interop;

internal sealed class Keypair
{
    private Keypair(string publicKey, string privateKey) => (Public, Private) = (publicKey, privateKey);

    public string Public { get; }

    public string Private { get; }

    public static Keypair Generate()
    {
        var privateKey = RandomNumberGenerator.GetBytes(32);
        // Curve25519 clamping of the private scalar.
        privateKey[0] &= 248;
        privateKey[31] = (byte)((privateKey[31] & 127) | 64);
        return new Keypair(Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)), Convert.ToBase64String(privateKey));
    }
}
