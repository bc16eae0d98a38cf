// The state service cipher (written for the missing class): UTF-8 bytes XOR the key's UTF-8 bytes, carried as base64.
using System;
using System.Text;

namespace LUFAPI.net.encryption {
  public class XOR {
    public static string encrypt(string text, string key) {
      return Convert.ToBase64String(apply(Encoding.UTF8.GetBytes(text), key));
    }

    public static string dycrypt(string text, string key) {
      return Encoding.UTF8.GetString(apply(Convert.FromBase64String(text), key));
    }

    // An empty key leaves the bytes as they are.
    private static byte[] apply(byte[] bytes, string key) {
      byte[] k = Encoding.UTF8.GetBytes(key ?? "");
      if (k.Length > 0) {
        for (int i = 0; i < bytes.Length; i++) bytes[i] ^= k[i % k.Length];
      }
      return bytes;
    }
  }
}
