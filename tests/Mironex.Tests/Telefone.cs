/*
 * Test helper that drives the app through a launcher process and makes image files for tests.
 * UsarApp starts the launcher under mono with an app assembly path, writes the touch commands to
 * its standard input and returns everything it printed. Apos cuts that transcript down to what the
 * phone showed after one touch. AppApontadoPara copies the build output to a temporary folder with
 * a rewritten config. QrCode and Foto draw bitmaps and hand them to Salvar, which writes them to
 * temporary files.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ZXing;
using ZXing.Common;

namespace Mironex.Tests
{
    /// <summary>
    /// Runs the app on stubs/Launcher (the phone) with the user's touches, against the running service,
    /// and makes the images the user shows to the scanner and to the camera.
    /// </summary>
    public static class Telefone
    {
        /// <summary>
        /// Five levels up from the test binaries' directory, where both the app build and the
        /// launcher build are looked up.
        /// </summary>
        static readonly string Raiz = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        static readonly string PastaDoApp = Path.Combine(Raiz, "TelvoZo.Droid/bin/Debug/net48");

        public static string Usar(params string[] toques)
        {
            return UsarApp(Path.Combine(PastaDoApp, "TelvoZo.dll"), toques);
        }

        public static string UsarApp(string app, params string[] toques)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\"",
                Path.Combine(Raiz, "stubs/Launcher/bin/Debug/net48/Launcher.exe"), app))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (Process launcher = Process.Start(info))
            {
                // Touches go one per line, and closing stdin marks the end of input for the
                // launcher.
                launcher.StandardInput.WriteLine(string.Join("\n", toques));
                launcher.StandardInput.Close();
                // The output is read to its end before WaitForExit, so a full output pipe cannot
                // stall the child process while the test waits on it.
                string saida = launcher.StandardOutput.ReadToEnd();
                launcher.WaitForExit();
                return saida;
            }
        }

        /// <summary>What the phone showed after the user gave this touch (its first time, or the given time).</summary>
        public static string Apos(this string saida, string toque, int vez = 1)
        {
            int inicio = -1;
            for (int i = 0; i < vez; i++)
            {
                // For transcript "> tap a\nX\n> tap a\nY" with vez 2, the first search finds 0 and
                // the second, starting at 1, finds the second prompt.
                inicio = saida.IndexOf("> " + toque + "\n", inicio + 1);
            }
            // Adding 3 skips "> ", the touch and the newline.
            string tela = saida.Substring(inicio + toque.Length + 3);
            int proximo = tela.IndexOf("\n> ");
            return proximo < 0 ? tela : tela.Substring(0, proximo);
        }

        /// <summary>A copy of the built app whose setting ServiceMironexUrl points at the given address.</summary>
        public static string AppApontadoPara(string url)
        {
            string pasta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            foreach (string arquivo in Directory.GetFiles(PastaDoApp))
            {
                File.Copy(arquivo, Path.Combine(pasta, Path.GetFileName(arquivo)));
            }
            string config = Path.Combine(pasta, "TelvoZo.dll.config");
            // Every occurrence of the UsuarioWcd setting's value in the copied config is replaced
            // by the url.
            File.WriteAllText(config, File.ReadAllText(config).Replace(ConfigurationManager.AppSettings["UsuarioWcd"], url));
            return Path.Combine(pasta, "TelvoZo.dll");
        }

        public static string Entrar(string login)
        {
            // Types the login and a fixed password, then taps the sign-in button.
            return string.Format("type entUsuario {0}\ntype entSenha 123\ntap btnEntrar", login);
        }

        public static string QrCode(string texto)
        {
            BarcodeWriter writer = new BarcodeWriter { Format = BarcodeFormat.QR_CODE, Options = new EncodingOptions { Width = 300, Height = 300 } };
            return Salvar(writer.Write(texto), ImageFormat.Png);
        }

        public static string Foto(int largura, int altura, ImageFormat formato)
        {
            Bitmap foto = new Bitmap(largura, altura);
            using (Graphics g = Graphics.FromImage(foto))
            {
                g.Clear(Color.SteelBlue);
                g.FillEllipse(Brushes.Orange, 10, 10, largura / 2, altura / 2);
            }
            return Salvar(foto, formato);
        }

        static string Salvar(Bitmap imagem, ImageFormat formato)
        {
            // The extension comes from the format name, so ImageFormat.Png gives ".png".
            string arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "." + formato.ToString().ToLower());
            // The bitmap is disposed once saved, so callers cannot reuse it.
            using (imagem)
            {
                imagem.Save(arquivo, formato);
            }
            return arquivo;
        }
    }
}
