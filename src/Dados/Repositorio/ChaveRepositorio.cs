/*
 * Reads key rows by selecting the result of a database scalar function as CHAVE. It opens a fresh
 * connection from the connection_BD setting and wraps each row in a ChaveDTO. The returned list
 * holds one element, because a select with no FROM clause returns one row.
 */
using Arredondar.Negocios.Dados.DTO;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;

namespace Arredondar.Negocios.Dados.Repositorio
{
    public class ChaveRepositorio
    {
        public static List<ChaveDTO> ObterChave()
        {
            string sqlCommand = "select dbo.FX_ARREDONDAR_CHAVE_WS() as CHAVE";

            try
            {
                string connectionString = ConfigurationManager.ConnectionStrings["connection_BD"].ConnectionString;
                using (SqlConnection conn = new SqlConnection(connectionString))
                using (SqlCommand command = new SqlCommand(sqlCommand, conn))
                {
                    conn.Open();

                    SqlDataReader reader = command.ExecuteReader();

                    List<ChaveDTO> retorno = new List<ChaveDTO>();

                    // Each ChaveDTO reads the current row, so it must be built before the next
                    // Read call moves the reader.
                    while (reader.Read())
                    {
                        retorno.Add(new ChaveDTO(reader));
                    }

                    reader.Close();
                    conn.Close();

                    return retorno;
                }
            }
            catch (System.IO.IOException)
            {
                throw new Exception();
            }
        }
    }
}
