/*
 * Maps one row of a data reader to a launch record. Its lowercase property names become the JSON
 * field names when the record is serialized for sending.
 */
using System;
using System.Data;

namespace Arredondar.Negocios.Dados.DTO
{
    public class LancamentoDTO
    {
        public LancamentoDTO()
        {

        }

        public LancamentoDTO(IDataReader dr)
        {
            Completar(dr);
        }

        public int id { get; set; }

        public string cnpj { get; set; }

        public string datatransacao { get; set; }

        public decimal valorarredondado { get; set; }

        public void Completar(IDataReader dr)
        {
            id = dr.GetInt32(dr.GetOrdinal("ID"));
            var dataLancamento = dr.GetDateTime(dr.GetOrdinal("DATA_LANCAMENTO"));
            // Only the date part is kept, as eight digits: year, then month, then day.
            datatransacao = dataLancamento.ToString("yyyyMMdd");
            valorarredondado = dr.GetDecimal(dr.GetOrdinal("VALOR"));
            cnpj = dr.GetString(dr.GetOrdinal("CNPJ")).Trim();
        }
    }
}
