/*
 * Writes entries to a service log table, each with the database's current time, a flag of 1 for
 * success or 0 for error, and a detail text. Each call opens and closes its own connection. The
 * insert gives no column list, so it depends on the table's column order.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;

namespace Arredondar.Negocios.Dados.Repositorio
{
    public class LogRepositorio
    {
        public static void LogSucesso(string detalheInfo = "")
        {
            var consulta = "insert into LX_ARREDONDAR_SERVICO_LOG values (GETDATE(), 1 , @detalhe)";

            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["connection_BD"].ConnectionString))
            using (SqlCommand command = new SqlCommand(consulta, conn))
            {
                // A null detail is stored as an empty string.
                command.Parameters.AddWithValue("@detalhe", detalheInfo ?? "");

                conn.Open();

                command.ExecuteReader();

                command.Connection.Close();
                conn.Close();
            }
        }

        public static void LogErro(Exception error, string detalheErro = "")
        {
            var msgErro = error.Message + detalheErro;

            // A message longer than 1000 characters is cut to its first 999 and the detail text is
            // dropped. For example, a 1200-character message stores 999 characters and no detail.
            if(error.Message.Length > 1000)
            {
                msgErro = error.Message.Substring(0, 999);
            }

            var consulta = "insert into LX_ARREDONDAR_SERVICO_LOG values (GETDATE(), 0 , @detalhe)";

            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["connection_BD"].ConnectionString))
            using (SqlCommand command = new SqlCommand(consulta, conn))
            {
                command.Parameters.AddWithValue("@detalhe", msgErro);

                conn.Open();

                command.ExecuteReader();

                command.Connection.Close();
                conn.Close();
            }
        }
    }
}
