// Stand-in for the core tools (torneTec.Veos.Common.Libraries.VeosCore.Tools), which can't be had: only the members
// that the facade calls.
namespace torneTec.Veos.Common.Libraries.VeosCore.Tools
{
  using System;
  using System.IO;
  using System.Security.Cryptography;

  /// <summary>
  ///   Computes hashes over files.
  /// </summary>
  public static class HashingHelper
  {
    /// <summary>
    ///   Creates the SHA-256 hash of the whole contents of the file.
    /// </summary>
    /// <param name="path">The path of the file.</param>
    /// <returns>The hash as a hex string.</returns>
    public static string CreateHashForFileReference(string path)
    {
      return Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path)));
    }
  }
}
