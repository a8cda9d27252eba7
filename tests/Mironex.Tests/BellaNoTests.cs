using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using BellaNo;
using BellaNo.Util;
using CyriFen.Enums;
using Framework.Helpers;
using Xunit;

namespace Mironex.Tests
{
    public class BellaNoTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the connection string is set before every
        /// one.
        /// </summary>
        public BellaNoTests()
        {
            Banco.Conectar();
        }

        [Fact]
        public void EncryptMd5_DaOHashMinusculo()
        {
            Assert.Equal("202cb962ac59075b964b07152d234b70", Encryption.EncryptMd5("123"));
        }

        [Fact]
        public async System.Threading.Tasks.Task SaveImage_GravaEmSubpastaNova()
        {
            // A random folder name keeps runs from colliding or reading old leftovers.
            string pasta = "teste_" + Guid.NewGuid().ToString("N");
            byte[] imagem = { 1, 2, 3, 4, 5 };

            await imagem.SaveImage("foto.jpg", pasta);

            // The test expects SaveImage to write under LocalApplicationData, so it reads the file
            // back from there.
            string raiz = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string caminho = Path.Combine(raiz, pasta);
            Assert.Equal(imagem, File.ReadAllBytes(Path.Combine(caminho, "foto.jpg")));
            Directory.Delete(caminho, true);

            // A blank folder (" ") is expected to put the file directly in the root, not in a
            // subfolder.
            await imagem.SaveImage(pasta + ".jpg", " ");
            caminho = Path.Combine(raiz, pasta + ".jpg");
            Assert.Equal(imagem, File.ReadAllBytes(caminho));
            File.Delete(caminho);
        }

        [Fact]
        public void SqlServerDb_ConnectFechaAConexaoAnterior()
        {
            using (SqlServerDb db = new SqlServerDb())
            {
                // Keeps the first connection so its state can still be checked after Connect
                // replaces it.
                SqlConnection anterior = db.GetConnection();
                db.Connect(SqlServerDb.DbMironex);
                Assert.Equal(ConnectionState.Closed, anterior.State);
            }
        }

        [Fact]
        public void Enums_SerializamPeloDataContract()
        {
            // One value from each enum. Each round trip must return an equal value.
            foreach (Enum valor in new Enum[] { EGrupoUsuario.Auditor, ETipoMovimento.SaidaEstoque, ETipoOperacao.Venda })
            {
                DataContractSerializer serializador = new DataContractSerializer(valor.GetType());
                using (MemoryStream stream = new MemoryStream())
                {
                    serializador.WriteObject(stream, valor);
                    // Rewind first. Otherwise ReadObject starts reading at the end of the written
                    // XML.
                    stream.Position = 0;
                    Assert.Equal(valor, serializador.ReadObject(stream));
                }
            }
        }

        [Fact]
        public void UsuarioDAL_Consultas()
        {
            // The expected ids, logins and groups depend on the rows already in the test database.
            UsuarioDAL dal = new UsuarioDAL();

            Assert.Equal(1, dal.SelectUsuarioLogin("coletor").Id);
            Assert.Null(dal.SelectUsuarioLogin("removido"));
            Assert.Equal("vendedor", dal.SelectById(2).Login);
            Assert.Null(dal.SelectById(999));
            Assert.Contains(dal.SelectAll(), u => u.Login == "auditor" && u.GrupoUsuario.Id == 8);
            Assert.Equal("auditor", dal.SelectByFiltro("Auditora").Single().Login);
            // When nothing matches, the result is null rather than an empty list.
            Assert.Null(dal.SelectByFiltro("ninguém"));
            Assert.Equal("auditor", dal.SelectByFiltroDetailed("Ana", "8", "1", "2", "1").Single().Login);
            Assert.Null(dal.SelectByFiltroDetailed(null, "6", null, "2", null));
            Assert.Equal(8, dal.SelectByIdIdGrupo(3, "8").GrupoUsuario.Id);
            Assert.Null(dal.SelectByIdIdGrupo(3, "5"));
            Assert.Null(dal.SelectByIdIdGrupo(3, null));
        }

        [Fact]
        public void UsuarioDAL_Credenciais()
        {
            UsuarioDAL dal = new UsuarioDAL();

            Assert.Equal(5, dal.Login("coletor", "123").GrupoUsuario.Id);
            Assert.Null(dal.Login("coletor", "errada"));
            Assert.Null(dal.Login("ninguem", "123"));
            // When the third argument is true, an empty password is expected to still return the
            // user.
            Assert.Equal(3, dal.Login("auditor", "", true).Id);
            // Expected to be false for a login that exists and true for one that does not.
            Assert.False(dal.ValidaLogin("coletor"));
            Assert.True(dal.ValidaLogin("novo.usuario"));
        }

        [Fact]
        public void GrupoUsuarioDAL_Consultas()
        {
            GrupoUsuarioDAL dal = new GrupoUsuarioDAL();

            // Assert.Equal compares the items in order, so SelectAll must return groups sorted
            // this way.
            Assert.Equal(new[] { "Auditor", "Coletor", "Vendedor" }, dal.SelectAll().Select(g => g.Nome));
            Assert.Equal(6, dal.SelectByFiltro("Vend").Single().Id);
            Assert.Null(dal.SelectByFiltro("Gerente"));
            Assert.True(dal.SelectById(5).PermiteBaixaContaminados);
            Assert.Null(dal.SelectById(99));
            Assert.True(dal.CheckPendencies(8));
            Assert.False(dal.CheckPendencies(7));
        }
    }
}
