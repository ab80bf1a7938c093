/*
 * Encrypts and decrypts saved text with AES in CBC mode under one fixed key. Encrypt puts a fresh
 * random IV in front of the ciphertext and base64-encodes both. Decrypt splits the first 16 bytes
 * back off as the IV, so the two methods must keep this layout in step.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Torrobex.Game {
/// <summary>
/// AES for saved data: the text becomes base64 of IV + cipher.
/// </summary>
static class Crypt
{
    /// <summary>
    /// A SHA-256 digest is 32 bytes, which makes this an AES-256 key.
    /// </summary>
    static readonly byte[] key = SHA256.HashData(Encoding.UTF8.GetBytes("Torrobex.Game.Save"));

    public static string Encrypt(string text)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = key;
            aes.GenerateIV();
            byte[] plain = Encoding.UTF8.GetBytes(text);
            byte[] cipher = aes.EncryptCbc(plain, aes.IV);
            byte[] all = new byte[aes.IV.Length + cipher.Length];
            Buffer.BlockCopy(aes.IV, 0, all, 0, aes.IV.Length);
            Buffer.BlockCopy(cipher, 0, all, aes.IV.Length, cipher.Length);
            return Convert.ToBase64String(all);
        }
    }

    public static string Decrypt(string data)
    {
        byte[] all = Convert.FromBase64String(data);
        using (Aes aes = Aes.Create())
        {
            aes.Key = key;
            byte[] iv = new byte[16];
            Buffer.BlockCopy(all, 0, iv, 0, 16);
            byte[] cipher = new byte[all.Length - 16];
            Buffer.BlockCopy(all, 16, cipher, 0, cipher.Length);
            // DecryptCbc removes the PKCS7 padding that EncryptCbc added by default.
            return Encoding.UTF8.GetString(aes.DecryptCbc(cipher, iv));
        }
    }
}
}
