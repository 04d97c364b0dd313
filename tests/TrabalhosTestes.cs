using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Arredondar.Negocios.Dados.Repositorio;
using Arredondar.Negocios.Dados.Token;
using Arredondar.Negocios.Stubs;
using Xunit;

namespace Arredondar.Negocios.Testes
{
    /// <summary>
    /// Runs the jobs against both stand-ins; one class, so the tests never share the fixed ports at once.
    /// </summary>
    public class TrabalhosTestes
    {
        const string Chave = "11222333000181-chaverevendedor";

        const string Json1 = "{\"id\":1,\"cnpj\":\"11222333000181\",\"datatransacao\":\"20261201\",\"valorarredondado\":0.35}";

        const string Json2 = "{\"id\":2,\"cnpj\":\"44555666000172\",\"datatransacao\":\"20261202\",\"valorarredondado\":1.20}";

        static TrabalhosTestes()
        {
            SqlServidor.Iniciar();
            WebServico.Iniciar();
        }

        public TrabalhosTestes()
        {
            SqlServidor.Banco = new Banco { Chave = Chave };
            WebServico.Chave = Chave;
            WebServico.Recebidas.Clear();
            SqlServidor.Recusada = null;
        }

        static void Pendentes()
        {
            SqlServidor.Banco.Lancamentos.Add(new Lancamento { Id = 1, DataLancamento = new DateTime(2026, 12, 1, 10, 30, 0), Valor = 0.35m, Cnpj = "11222333000181" });
            SqlServidor.Banco.Lancamentos.Add(new Lancamento { Id = 2, DataLancamento = new DateTime(2026, 12, 2, 16, 5, 0), Valor = 1.20m, Cnpj = "44555666000172   " });
        }

        [Fact]
        public void EnviarDados_EnviaConfirmaERegistraCadaLancamento()
        {
            Pendentes();

            RequestDados.EnviarDados();

            Assert.Equal(new[] { Json1, Json2 }, WebServico.Recebidas.ConvertAll(t => Newtonsoft.Json.JsonConvert.SerializeObject(t)));
            Assert.True(SqlServidor.Banco.Lancamentos.TrueForAll(l => l.Enviado));
            Assert.Equal(new[] { true, true }, SqlServidor.Banco.Logs.ConvertAll(l => l.Sucesso));
            var envio = "Serviço executado com sucesso!\nDados de Envio:\n";
            Assert.Equal(new[] { envio + Json1, envio + Json2 }, SqlServidor.Banco.Logs.ConvertAll(l => l.Detalhe));
        }

        [Fact]
        public void EnviarDados_SemPendentesRegistraSucesso()
        {
            RequestDados.EnviarDados();

            var log = Assert.Single(SqlServidor.Banco.Logs);
            Assert.True(log.Sucesso);
            Assert.Equal("Não há lançamentos!", log.Detalhe);
        }

        [Fact]
        public void EnviarDados_TokenRecusadoRegistraErroEDeixaPendente()
        {
            Pendentes();
            WebServico.Chave = "11222333000181-outrachave";

            RequestDados.EnviarDados();

            Assert.Empty(WebServico.Recebidas);
            Assert.True(SqlServidor.Banco.Lancamentos.TrueForAll(l => !l.Enviado));
            Assert.Equal(new[] { false, false }, SqlServidor.Banco.Logs.ConvertAll(l => l.Sucesso));
            Assert.EndsWith("\nDados de Envio:\n" + Json1, SqlServidor.Banco.Logs[0].Detalhe);
            Assert.EndsWith("\nDados de Envio:\n" + Json2, SqlServidor.Banco.Logs[1].Detalhe);
        }

        [Fact]
        public void EnviarDados_ConfirmacaoRecusadaRegistraErroComDados()
        {
            Pendentes();
            SqlServidor.Recusada = "exec LX_ARREDONDAR_CONFIRMA_ENVIO_WS @id;";

            RequestDados.EnviarDados();

            Assert.Equal(2, WebServico.Recebidas.Count);
            Assert.True(SqlServidor.Banco.Lancamentos.TrueForAll(l => !l.Enviado));
            Assert.Equal(new[] { false, false }, SqlServidor.Banco.Logs.ConvertAll(l => l.Sucesso));
            Assert.EndsWith("\nDados de Envio:\n" + Json1, SqlServidor.Banco.Logs[0].Detalhe);
            Assert.EndsWith("\nDados de Envio:\n" + Json2, SqlServidor.Banco.Logs[1].Detalhe);
        }

        [Fact]
        public void TokenRequest_ImprimeStatusOuFalhaComTokenRecusado()
        {
            var console = Console.Out;
            var saida = new StringWriter();
            Console.SetOut(saida);
            try
            {
                RequestToken.TokenRequest();
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Equal("OK", saida.ToString());

            WebServico.Chave = "11222333000181-outrachave";
            Assert.Throws<WebException>(() => RequestToken.TokenRequest());
        }

        [Fact]
        public void GerarToken_UsaCnpjEMd5DaChaveComAData()
        {
            var hash = MD5.HashData(Encoding.ASCII.GetBytes("chaverevendedor" + DateTime.Today.ToString("yyyyMMdd")));

            Assert.Equal("11222333000181-" + Convert.ToHexStringLower(hash), Token.GerarToken());

            SqlServidor.Banco.Chave = "11222333000181chaverevendedor";
            Assert.Throws<IndexOutOfRangeException>(() => Token.GerarToken());
        }

        [Fact]
        public void Log_CortaSoMensagemAcimaDe1000EGravaNuloVazio()
        {
            LogRepositorio.LogErro(new Exception(new string('a', 1001)), "sufixo");
            LogRepositorio.LogErro(new Exception(new string('b', 1000)), "sufixo");
            LogRepositorio.LogSucesso(null);

            Assert.Equal(new List<string> { new string('a', 999), new string('b', 1000) + "sufixo", "" }, SqlServidor.Banco.Logs.ConvertAll(l => l.Detalhe));
            Assert.Equal(new[] { false, false, true }, SqlServidor.Banco.Logs.ConvertAll(l => l.Sucesso));
        }
    }
}
