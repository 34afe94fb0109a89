// Stand-in for the WireGuard embeddable tunnel library's Keypair (generated through tunnel.dll):
// a random 32-byte private key and its X25519 public key (BouncyCastle's RFC 7748 X25519), both
// Base64, as the callers use them (the public key goes to the node API, the private key into the
// tunnel configuration).
using System.Security.Cryptography;
using Org.BouncyCastle.Math.EC.Rfc7748;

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
        var publicKey = new byte[X25519.PointSize];
        X25519.ScalarMultBase(privateKey, 0, publicKey, 0);
        return new Keypair(Convert.ToBase64String(publicKey), Convert.ToBase64String(privateKey));
    }
}
