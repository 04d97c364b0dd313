/*
 * Posts the token from Token to the token address chosen by the ambienteHomologacao setting, with
 * an empty request body, and writes the response's status description to the console. The response
 * content is read and discarded. An error status makes GetResponse throw, and nothing here catches
 * it.
 */
using System;
using System.IO;
using System.Net;
using System.Configuration;
using Arredondar.Negocios.Dados.Token;

namespace Arredondar.Negocios
{
    public class RequestToken
    {
        public static void TokenRequest()
        {
            var ambienteTeste = ConfigurationManager.AppSettings["ambienteHomologacao"] == "True";
            var token = Token.GerarToken();

            var chaveTestesOrProducao = (ambienteTeste ? "webTokenTestes" : "webToken");

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings[chaveTestesOrProducao] + token);

            request.Method = "POST";

            // Opening and closing the request stream sends the POST with no content.
            Stream stream = request.GetRequestStream();
            stream.Close();

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            Console.Write(response.StatusDescription);

            stream = response.GetResponseStream();

            var responseReader = new StreamReader(stream);
            responseReader.ReadToEnd();

            stream.Close();
            responseReader.Close();
            response.Close();
        }
    }
}
