/*
 * Holds one key string read from the CHAVE column of the current row of a data reader.
 */
using System.Data;

namespace Arredondar.Negocios.Dados.DTO
{
    public class ChaveDTO
    {
        public ChaveDTO()
        {

        }

        public ChaveDTO(IDataReader dr)
        {
            Preencher(dr);
        }

        public string Chave { get; set; }
        
        public void Preencher(IDataReader dr)
        {
            Chave = dr.GetString(dr.GetOrdinal("CHAVE"));
        }
    }
}
