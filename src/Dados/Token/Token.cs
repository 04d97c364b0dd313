/*
 * Builds an access token from the key read by ChaveRepositorio. The text before the first hyphen
 * is kept as the CNPJ, and the segment after it is hashed with MD5 together with today's date. The
 * result is the CNPJ, a hyphen and 32 hex digits, all lowercased.
 */
using Arredondar.Negocios.Dados.Repositorio;
using System;
using System.Text;
using System.Security.Cryptography;

namespace Arredondar.Negocios.Dados.Token
{
    public class Token
    {
        public static string GerarToken()
        {
            string retornar = "";

            // Each key overwrites the result, so with several rows only the last counts, and with
            // none the method returns an empty string.
            foreach (var chave in ChaveRepositorio.ObterChave())
            {
                var chaveCompleta = chave.Chave.Trim();
                var cnpj = chaveCompleta.Split('-')[0];
                // A key with no hyphen makes index 1 out of range, and the call throws.
                var chaveRevendedor = chaveCompleta.Split('-')[1];
                var data = DateTime.Today.ToString("yyyyMMdd");

                MD5 md5 = MD5.Create();
                byte[] inputBytes = Encoding.ASCII.GetBytes(chaveRevendedor + data);
                byte[] hash = md5.ComputeHash(inputBytes);

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("X2"));
                }

                retornar = cnpj + "-" + sb.ToString();
                retornar = retornar.ToLower();
            }
            return retornar;
        }
    }
}
