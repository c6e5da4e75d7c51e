/*
 * A signed manifest plus package names mapped to base64-encoded package bytes.
 */
using System.Collections.Generic;

namespace FenriNor.Core;

public sealed record ClientCatalogDocument(string Manifest, Dictionary<string, string> Packages);
