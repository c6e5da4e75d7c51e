/*
 * Holds two P-256 public keys as ECParameters, keyed by strings from StringTable and built once at
 * type initialization. Each point's X and Y are base64url-decoded with a length of 32, the byte
 * size of a P-256 coordinate.
 */
using System.Security.Cryptography;

namespace App.Codes;

using System.Collections.Generic;

using App.Text;
using FenriNor.Core;

internal static class EcPublicKeys
{
    public static readonly IReadOnlyDictionary<string, ECParameters> PublicKeys = new Dictionary<string, ECParameters>
    {
        [StringTable.Ng()] = new ECParameters { Curve = ECCurve.NamedCurves.nistP256, Q = new System.Security.Cryptography.ECPoint { X = Base64Url.Decode(StringTable.NH(), 32), Y = Base64Url.Decode(StringTable.Nh(), 32) } },
        [StringTable.NI()] = new ECParameters { Curve = ECCurve.NamedCurves.nistP256, Q = new System.Security.Cryptography.ECPoint { X = Base64Url.Decode(StringTable.Ni(), 32), Y = Base64Url.Decode(StringTable.NJ(), 32) } }
    };
}
