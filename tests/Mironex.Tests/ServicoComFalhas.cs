using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Mironex.Tests
{
    /// <summary>
    /// Stands between the app and the running service on a free local port: passes every call on, but answers
    /// the operations named with an HTTP error, as a failing server or a dropped network would.
    /// </summary>
    public sealed class ServicoComFalhas : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string[] operacoes;

        public string Url { get; }

        public ServicoComFalhas(params string[] operacoes)
        {
            this.operacoes = operacoes;
            // Port 0 lets the OS choose a free port. The TcpListener is stopped so HttpListener
            // can bind that port.
            TcpListener livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();
            Url = string.Format("http://localhost:{0}/UsuarioWCD.svc", porta);
            // The prefix covers every path on the port. Url is the address the app is pointed at.
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", porta));
            listener.Start();
            // Requests are served one at a time, in arrival order, on a pool thread.
            Task.Run(() => Atender());
        }

        void Atender()
        {
            while (listener.IsListening)
            {
                HttpListenerContext chamada;
                try
                {
                    // GetContext throws once Dispose closes the listener, and that ends the loop.
                    chamada = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                // SOAPAction arrives in quotes, so the quotes are trimmed before matching
                // "/Operation". A missing header becomes "" and never matches.
                string acao = (chamada.Request.Headers["SOAPAction"] ?? "").Trim('"');
                if (operacoes.Any(o => acao.EndsWith("/" + o)))
                {
                    // A bare 503 with no body, as an unavailable server would send.
                    chamada.Response.StatusCode = 503;
                    chamada.Response.Close();
                    continue;
                }

                HttpWebRequest pedido = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["UsuarioWcd"]);
                pedido.Method = "POST";
                pedido.ContentType = chamada.Request.ContentType;
                pedido.Headers["SOAPAction"] = chamada.Request.Headers["SOAPAction"];
                using (Stream corpo = pedido.GetRequestStream())
                {
                    chamada.Request.InputStream.CopyTo(corpo);
                }

                HttpWebResponse resposta;
                try
                {
                    resposta = (HttpWebResponse)pedido.GetResponse();
                }
                catch (WebException ex)
                {
                    // HTTP error statuses, such as SOAP faults, arrive as WebException. Relaying
                    // ex.Response passes the real status and body on to the app.
                    resposta = (HttpWebResponse)ex.Response;
                }
                using (resposta)
                {
                    chamada.Response.StatusCode = (int)resposta.StatusCode;
                    chamada.Response.ContentType = resposta.ContentType;
                    resposta.GetResponseStream().CopyTo(chamada.Response.OutputStream);
                }
                chamada.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
