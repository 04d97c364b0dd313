using System;
using System.IO;
using System.Net;
using System.Configuration;
using Arredondar.Negocios.Dados.Token;

namespace Arredondar.Negocios
{
    public class RequestToken
    {
        /// <summary>
        /// Calls the token endpoint with an empty POST body and prints the status line to the
        /// console.
        /// </summary>
        public static void TokenRequest()
        {
            var ambienteTeste = ConfigurationManager.AppSettings["ambienteHomologacao"] == "True";
            var token = Token.GerarToken();

            // Uses separate config keys from the data endpoints: "webTokenTestes" and "webToken".
            var chaveTestesOrProducao = (ambienteTeste ? "webTokenTestes" : "webToken");

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings[chaveTestesOrProducao] + token);

            request.Method = "POST";

            // Opening and closing the request stream sends the POST with a zero-length body.
            Stream _sWriter = request.GetRequestStream();
            _sWriter.Close();

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            Console.Write(response.StatusDescription);

            _sWriter = response.GetResponseStream();

            var responseReader = new StreamReader(_sWriter);
            responseReader.ReadToEnd();

            _sWriter.Close();
            responseReader.Close();
            response.Close();
        }
    }
}
