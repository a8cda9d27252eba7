/*
 * Records one stock movement for a part on a service order and returns a message for the user
 * instead of throwing. The two flags on the input choose both the operation and the direction of
 * the movement, and each is stored as its integer enum value in a single insert.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using CyriFen;
using CyriFen.Enums;

namespace BellaNo
{
    public class BaixaInstitutoDAL : BaseDAL
    {
        public string AtualizaMovimentacao(BaixaInstituto baixa)
        {
            // Instituto chooses a sale over a collection, and Instituto or Contaminado makes it a
            // stock exit. For example, Instituto false and Contaminado true give Coleta with
            // SaidaEstoque, while both false give Coleta with EntradaEstoque.
            ETipoOperacao operacao = baixa.Instituto ? ETipoOperacao.Venda : ETipoOperacao.Coleta;
            ETipoMovimento movimento = baixa.Instituto || baixa.Contaminado ? ETipoMovimento.SaidaEstoque : ETipoMovimento.EntradaEstoque;

            try
            {
                List<SqlParameter> prms = new List<SqlParameter>();
                prms.Add(new SqlParameter("@id_filial", SqlDbType.Int) { Value = baixa.IdFilial });
                prms.Add(new SqlParameter("@id_peca", SqlDbType.Int) { Value = baixa.IdPeca });
                prms.Add(new SqlParameter("@numero_os", SqlDbType.VarChar, 50) { Value = baixa.NumeroOS });
                prms.Add(new SqlParameter("@id_usuario", SqlDbType.Int) { Value = baixa.IdUsuario });
                prms.Add(new SqlParameter("@is_contaminado", SqlDbType.Bit) { Value = baixa.Contaminado });
                prms.Add(new SqlParameter("@id_tipo_operacao", SqlDbType.Int) { Value = (int)operacao });
                prms.Add(new SqlParameter("@id_tipo_movimento", SqlDbType.Int) { Value = (int)movimento });

                using (SqlServerDb DB = new SqlServerDb())
                {
                    DB.Execute(@"INSERT INTO movimentacao_estoque (id_filial, id_peca, numero_os, id_usuario, is_contaminado, id_tipo_operacao, id_tipo_movimento)
                                 VALUES (@id_filial, @id_peca, @numero_os, @id_usuario, @is_contaminado, @id_tipo_operacao, @id_tipo_movimento)", prms, CommandType.Text);
                    DB.Commit();
                }

                // The operation is formatted by its enum name, so the message begins with "Venda"
                // or "Coleta".
                return string.Format("{0} da peça {1} (OS {2}) registrada com sucesso.", operacao, baixa.IdPeca, baixa.NumeroOS);
            }
            catch (Exception)
            {
                // Every failure ends here, including an Execute that throws before Commit is
                // reached. Callers see it only in the returned text.
                return string.Format("Não foi possível registrar a {0} da peça {1}.", operacao, baixa.IdPeca);
            }
        }
    }
}
