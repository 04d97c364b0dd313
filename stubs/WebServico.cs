// Stand-in for the remote web service: an HttpListener on 127.0.0.1:5080 that checks the token of the day and records the transactions it is sent.
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace Arredondar.Negocios.Stubs
{
    [JsonObject(ItemRequired = Required.Always)]
    public class Transacao
    {
        public int id { get; set; }

        public string cnpj { get; set; }

        public string datatransacao { get; set; }

        public decimal valorarredondado { get; set; }
    }

    public class WebServico
    {
        /// <summary>
        /// The reseller key, "CNPJ-key", that the token of the day is checked against.
        /// </summary>
        public static string Chave;

        public static List<Transacao> Recebidas = new List<Transacao>();

        /// <summary>
        /// Listens on http://127.0.0.1:5080/ and answers each request in turn.
        /// </summary>
        public static void Iniciar()
        {
            var ouvinte = new HttpListener();
            ouvinte.Prefixes.Add("http://127.0.0.1:5080/");
            ouvinte.Start();
            new Thread(() =>
            {
                while (true)
                    Atender(ouvinte.GetContext());
            }) { IsBackground = true }.Start();
        }

        static void Atender(HttpListenerContext contexto)
        {
            var caminho = contexto.Request.Url.AbsolutePath;
            var resposta = contexto.Response;

            if (contexto.Request.QueryString["token"] != TokenDoDia())
                resposta.StatusCode = 401;
            else if (caminho == "/transacoes" || caminho == "/homologacao/transacoes")
            {
                try
                {
                    foreach (var transacao in JsonConvert.DeserializeObject<List<Transacao>>(contexto.Request.QueryString["transacoes"]))
                    {
                        Recebidas.Add(transacao);
                        Console.WriteLine("Serviço web " + caminho + ": " + JsonConvert.SerializeObject(transacao));
                    }
                }
                catch (Exception)
                {
                    resposta.StatusCode = 400;
                }
            }
            else if (caminho != "/token" && caminho != "/homologacao/token")
                resposta.StatusCode = 404;

            resposta.Close();
        }

        /// <summary>
        /// CNPJ + "-" + the lowercase MD5 of the key part and today's date as yyyyMMdd.
        /// </summary>
        static string TokenDoDia()
        {
            var partes = Chave.Split('-');
            var hash = MD5.HashData(Encoding.ASCII.GetBytes(partes[1] + DateTime.Today.ToString("yyyyMMdd")));
            return partes[0] + "-" + Convert.ToHexStringLower(hash);
        }
    }
}
