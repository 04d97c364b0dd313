namespace Arredondar.Negocios
{
    public class Program
    {
        /// <summary>
        /// Calls the token address, then sends the pending transactions.
        /// </summary>
        public static void Main()
        {
            RequestToken.TokenRequest();
            RequestDados.EnviarDados();
        }
    }
}
