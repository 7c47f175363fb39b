using System;
using System.Security.Cryptography;
using System.Text;
using System.Web.Mvc;

namespace EvriMex.Controllers
{
    public class PlayerController : Controller
    {
        /// <summary>
        /// One-way: the Base64 of the SHA-256 of the UTF-8 text, 44 characters long.
        /// </summary>
        public static string Encrypt(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }
    }
}
