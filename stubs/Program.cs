// Starts the stand-ins for SQL Server and for the remote web service, filled from banco.json, and runs until stopped.
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json;

namespace Arredondar.Negocios.Stubs
{
    public class Program
    {
        /// <summary>
        /// Fills the tables from banco.json and serves until the process is stopped.
        /// </summary>
        public static void Main()
        {
            SqlServidor.Banco = JsonConvert.DeserializeObject<Banco>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "banco.json")));
            WebServico.Chave = SqlServidor.Banco.Chave;
            SqlServidor.Iniciar();
            WebServico.Iniciar();
            Console.WriteLine("SQL Server em 127.0.0.1:1433, serviço web em http://127.0.0.1:5080/. Ctrl+C encerra.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
