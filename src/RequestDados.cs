/*
 * Sends each pending launch to a configured web address, one POST per launch, and then marks it as
 * sent in the database. A fresh token is generated for every launch. Each launch is serialized to
 * JSON and placed in the query string inside square brackets. A launch is confirmed only after its
 * request returns a response. Failures of the request or of the confirmation are logged with the
 * JSON, and the loop goes on to the next launch.
 */
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using System.Configuration;
using Arredondar.Negocios.Dados.Repositorio;
using Arredondar.Negocios.Dados.DTO;
using Arredondar.Negocios.Dados.Token;
using System.Data.SqlClient;

namespace Arredondar.Negocios
{
    public class RequestDados
    {
        public static void EnviarDados()
        {
            var lancamentos = LancamentoRepositorio.ObterLancamentos();

            if (lancamentos.Count == 0)
                LogRepositorio.LogSucesso("Não há lançamentos!");
            else
            { 
                foreach (var item in lancamentos)
                {
                    // The setting must equal "True" exactly; "true" or a missing value selects the
                    // production address.
                    var ambienteTeste = ConfigurationManager.AppSettings["ambienteHomologacao"] == "True";

                    var jsonT = JsonConvert.SerializeObject(item);
                    var token = Token.GerarToken();
                    var chaveTestesOrProducao = (ambienteTeste ? "webTestes" : "web");
                    // The request carries no body: the launch travels in the address, appended
                    // after the configured prefix and the token.
                    var endereco = ConfigurationManager.AppSettings[chaveTestesOrProducao] + token + "&transacoes=[" + jsonT + "]";

                    try
                    {
                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(endereco);

                        request.ContentType = "application/json";
                        request.Method = "POST";

                        using (var sr = new StreamReader(request.GetResponse().GetResponseStream()))
                        {
                            // The response text is read and discarded. A non-success status makes
                            // GetResponse throw a WebException, which the outer catch logs.
                            sr.ReadToEnd();
                        }

                        try
                        {
                            string connectionString = ConfigurationManager.ConnectionStrings["connection_BD"].ConnectionString;

                            var script = "exec LX_ARREDONDAR_CONFIRMA_ENVIO_WS @id;";

                            using (SqlConnection conn = new SqlConnection(connectionString))
                            {
                                SqlCommand command = new SqlCommand(script, conn);

                                conn.Open();

                                // The confirmation procedure receives the launch id, so only
                                // launches whose request succeeded get confirmed.
                                command.Parameters.AddWithValue("@id", item.id);
                                command.ExecuteReader();

                                command.Connection.Close();
                                conn.Close();
                            }

                            LogRepositorio.LogSucesso("Serviço executado com sucesso!\nDados de Envio:\n" + jsonT);
                        }
                        catch (Exception e)
                        {
                            LogRepositorio.LogErro(e, "\nDados de Envio:\n" + jsonT);
                        }
                    }
                    catch (Exception e)
                    {
                        LogRepositorio.LogErro(e, "\nDados de Envio:\n" + jsonT);
                    }
                }
            }
            
        }
    }
}
