/*
 * Runs a stored procedure that returns pending launches and turns each result row into a
 * LancamentoDTO, using its own connection from the connection_BD setting. An empty result gives an
 * empty list rather than null. The sender checks for that empty list and logs that there is
 * nothing to send.
 */
using Arredondar.Negocios.Dados.DTO;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;


namespace Arredondar.Negocios.Dados.Repositorio
{
    public class LancamentoRepositorio
    {
        public static List<LancamentoDTO> ObterLancamentos()
        {
            List<LancamentoDTO> retorno = new List<LancamentoDTO>();

            try
            {
                string connectionString = ConfigurationManager.ConnectionStrings["connection_BD"].ConnectionString;

                var script = "exec LX_ARREDONDAR_LANCAMENTOS_PENDENTES";

                using (SqlConnection conn = new SqlConnection(connectionString))
                using (SqlCommand command = new SqlCommand(script, conn))
                {
                    conn.Open();

                    SqlDataReader drConsulta = command.ExecuteReader();

                    // Rows are added in the order the procedure returns them, and that is the
                    // order in which they are later sent.
                    while (drConsulta.Read())
                    {
                        retorno.Add(new LancamentoDTO(drConsulta));
                    }

                    drConsulta.Close();
                    conn.Close();
                }
            }
            catch (System.IO.IOException)
            {
                throw new Exception();
            }

            return retorno;
        }
    }
}
