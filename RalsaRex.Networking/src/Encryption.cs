/*
 * Produces lowercase hexadecimal SHA-1 and MD5 digests of UTF-8 text, and derives a session id by
 * hashing the server and client endpoint strings joined with a hyphen. All three methods take one
 * shared static lock, so digest calls run one at a time across threads. GenerateSessionId
 * re-enters that lock through GetSHA1, which works because a thread may re-acquire a lock it
 * already holds. Both hash helpers swallow any exception and return null.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Security.Cryptography;

namespace RalsaRex.Networking
{
    public class Encryption
    {
        static object _threadSafeLock = new object();
        /// <summary>
        /// The same endpoint pair always yields the same id, so both sides can compute it
        /// independently.
        /// </summary>
        public static string GenerateSessionId(EndPoint server, EndPoint client)
        {
            lock (_threadSafeLock)
            {
                return GetSHA1(server.ToString() + "-" + client.ToString()); //SHA1 hash.
            }
        }

        public static string GetSHA1(string s)
        {
            lock (_threadSafeLock)
            {
                try
                {
                    using (var sha1 = new SHA1CryptoServiceProvider())
                    {
                        // BitConverter gives "AB-CD-..."; stripping hyphens and lowercasing leaves
                        // 40 hex characters for SHA-1's 20 bytes.
                        return BitConverter.ToString(
                            sha1.ComputeHash(Encoding.UTF8.GetBytes(s)))
                            .Replace("-", "").ToLower();
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        public static string GetMD5(string s)
        {
            lock (_threadSafeLock)
            {
                try
                {
                    using (MD5 md5Hash = MD5.Create())
                    {

                        byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(s));
                        StringBuilder sBuilder = new StringBuilder();
                        for (int i = 0; i < data.Length; i++)
                        {
                            // "x2" pads each byte to two lowercase digits, so byte 10 becomes "0a"
                            // and the result is always 32 characters.
                            sBuilder.Append(data[i].ToString("x2"));
                        }
                        return sBuilder.ToString();
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }
    }
}
