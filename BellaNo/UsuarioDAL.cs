/*
 * Reads user records from the SQL Server tables usuario, grupo_usuario and the user relation
 * tables, and maps each chosen row to a Usuario, sometimes with a nested GrupoUsuario. Each method
 * creates its own SqlServerDb, runs one query and maps rows the same way: text columns holding
 * DBNull become empty strings, a DBNull is_removido becomes false, and id columns are converted
 * with no DBNull guard. Methods that wrap the context in using blocks turn any exception into
 * null. Login, ValidaLogin and SelectByIdIdGrupo call Connect and Disconnect themselves and let
 * exceptions reach the caller after disconnecting.
 */
using CyriFen;
using Framework.Helpers;
using System;
using System.Collections.Generic;
using System.Data;

namespace BellaNo
{
    /// <summary>
    /// Classe de usuario
    /// </summary>
    public class UsuarioDAL : BaseDAL
    {
        /// <summary>
        /// Retorna um usuario por login
        /// </summary>
        /// <param name="login">login do usuario</param>
        /// <returns>objeto do tipo usuario com as infomações do registro do banco caso nenhum registro seja encontrado o retorno será nulo</returns>
        public Usuario SelectUsuarioLogin(string login)
        {
            // The outer catch covers creating and disposing the context, and the inner one covers
            // the query and mapping. Both return null, the same value returned when no user
            // matches, so callers cannot tell a failure from a missing login.
            try
            {
                // The using block disposes the context when the block exits, whether by return or
                // by exception.
                using (SqlServerDb context = new SqlServerDb())
                {
                    try
                    {

                        Usuario selectedUsuario = null;
                        Dictionary<string, object> parameters = new Dictionary<string, object>();
                        // A null login is sent as an empty string, so the query still runs and
                        // only matches a row whose login is empty, if there is one.
                        parameters["@login_usuario"] = login ?? string.Empty;
                        // Only rows with is_removido = 0 qualify, so a removed user is reported as
                        // absent here, unlike SelectById, which has no such filter.
                        DataTable dataTable = context.Select(@"SELECT *
															FROM usuario u
															WHERE login_usuario = @login_usuario AND u.is_removido = 0", parameters, CommandType.Text);

                        // selectedUsuario is still null at this point, so no match returns null.
                        if (dataTable == null || dataTable.Rows.Count <= 0)
                            return selectedUsuario;

                        // Only the first row is mapped. The query has no ORDER BY, so if several
                        // active rows share the login, which one comes first is not fixed.
                        DataRow dataRow = dataTable.Rows[0];

                        // id_usuario is converted without a DBNull check, so a null id makes
                        // Convert.ToInt32 throw, and the method then returns null through the
                        // catch.
                        selectedUsuario = new Usuario()
                        {
                            Id = Convert.ToInt32(dataRow["id_usuario"]),
                            Nome = dataRow["nome_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["nome_usuario"]),
                            Login = dataRow["login_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["login_usuario"]),
                            Senha = dataRow["senha_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["senha_usuario"]),
                            Email = dataRow["email_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["email_usuario"]),
                            Removido = dataRow["is_removido"] is DBNull ? false : Convert.ToBoolean(dataRow["is_removido"]),
                        };

                        return selectedUsuario;
                    }
                    catch (Exception ex)
                    {
                        return null;
                    }

                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Retorna um usuario por id
        /// </summary>
        /// <param name="id">id do usuario</param>
        /// <returns>objeto do tipo usuario com as infomações do registro do banco caso nenhum registro seja encontrado o retorno será nulo</returns>
        public Usuario SelectById(int id)
        {
            try
            {
                using (SqlServerDb context = new SqlServerDb())
                {
                    try
                    {

                        Usuario selectedUsuario = new Usuario();
                        DataTable dataTable = null;
                        
                            // The int id is appended as decimal text, so id 42 gives WHERE
                            // id_usuario = 42. There is no is_removido filter, so removed users
                            // come back with Removido set to true. NOLOCK reads without shared
                            // locks, so the row can reflect uncommitted changes.
                            string query = @" SELECT *
											FROM usuario WITH (NOLOCK)
											WHERE id_usuario = " + id;
                        dataTable = context.Select(query);

                        // No row sets the result to null, which replaces the empty instance
                        // created above. Callers must check for null before using the result.
                        if (dataTable == null || dataTable.Rows.Count <= 0)
                        {
                            selectedUsuario = null;
                        }
                        else
                        {
                            DataRow dataRow = dataTable.Rows[0];

                            // A DBNull in id_usuario throws here, and the outer catches turn that
                            // into null.
                            selectedUsuario = new Usuario()
                            {
                                Id = Convert.ToInt32(dataRow["id_usuario"]),
                                Nome = dataRow["nome_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["nome_usuario"]),
                                Login = dataRow["login_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["login_usuario"]),
                                Senha = dataRow["senha_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["senha_usuario"]),
                                Email = dataRow["email_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["email_usuario"]),
                                Removido = dataRow["is_removido"] is DBNull ?  false:Convert.ToBoolean(dataRow["is_removido"]),

                            };
                        }

                        return selectedUsuario;
                    }
                    catch (Exception ex)
                    {
                        return null;
                    }

                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }


        /// <summary>
        /// Verifica se o login/senha existe
        /// </summary>
        /// <param name="login">login</param>
        /// <param name="senha">senha</param>
        /// <returns></returns>
        public Usuario Login(string login, string senha, bool ad = false)
        {
            // The context is not in a using block. The finally below disconnects it on every path,
            // including the early return and exceptions.
            SqlServerDb context = new SqlServerDb();
            var query = "";
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // Each apostrophe followed by a space is removed before the login is sent, so "d' ana"
            // becomes "dana". The later comparison with the stored login uses the unmodified
            // argument.
            parameters["@login_usuario"] = login.Replace("' ", "");
            // With ad false the stored password must equal the hash of senha. With ad true the
            // query matches on login alone and sends no password parameter.
            if (!ad) {
                // The password is hashed with Encryption.EncryptMd5 before it is sent, so
                // senha_usuario must hold the hash in the same form for the query to match.
                parameters["@senha_usuario"] = Encryption.EncryptMd5(senha);
                // Joining through relacao_usuario_departamento gives one row per relation, so a
                // user in several departments returns several rows. lower() is applied only to the
                // column, not to the parameter.
                query = @"SELECT u.*
								,rud.id_grupo_usuario
								,gu.descricao_grupo_usuario
								,gu.nome_grupo_usuario
							FROM usuario u WITH (NOLOCK)
							INNER JOIN relacao_usuario_departamento rud ON rud.id_usuario = u.id_usuario
							INNER JOIN grupo_usuario gu ON rud.id_grupo_usuario = gu.id_grupo_usuario
							WHERE lower(u.login_usuario) = @login_usuario 
								AND u.senha_usuario = @senha_usuario
								AND u.is_removido = 0
							ORDER BY u.nome_usuario";
            }
            else {
                query = @"SELECT u.*
							,rud.id_grupo_usuario
							,gu.descricao_grupo_usuario
							,gu.nome_grupo_usuario
						FROM usuario u WITH(NOLOCK)
						INNER JOIN relacao_usuario_departamento rud ON rud.id_usuario = u.id_usuario
						INNER JOIN grupo_usuario gu ON rud.id_grupo_usuario = gu.id_grupo_usuario
						WHERE lower(u.login_usuario) = @login_usuario AND u.is_removido = 0 ORDER BY u.nome_usuario";
            }


            try
            {
                // Connect is called explicitly here, because this method does not use the using
                // pattern.
                context.Connect();
                DataTable dataTable = context.Select(query, parameters, CommandType.Text);

                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    // Only the first row after ORDER BY nome_usuario is read, so a user with
                    // several department relations gets the group of only one of those rows.
                    DataRow dataRow = dataTable.Rows[0];

                    // GrupoUsuario is null when id_grupo_usuario is DBNull. Otherwise it is built
                    // from the three grupo_usuario columns selected alongside u.*.
                    Usuario user = new Usuario()
                    {
                        Id = Convert.ToInt32(dataRow["id_usuario"]),
                        Nome = dataRow["nome_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["nome_usuario"]),
                        Login = dataRow["login_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["login_usuario"]),
                        Senha = dataRow["senha_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["senha_usuario"]),
                        Email = dataRow["email_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["email_usuario"]),
                        Removido = dataRow["is_removido"] is DBNull ? false : Convert.ToBoolean(dataRow["is_removido"]),
                        GrupoUsuario = dataRow["id_grupo_usuario"] is DBNull ?  null 
                        :new GrupoUsuario()
                        {
                            Id = Convert.ToInt32(dataRow["id_grupo_usuario"]),
                            Descricao = dataRow["descricao_grupo_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["descricao_grupo_usuario"]),
                            Nome = dataRow["nome_grupo_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["nome_grupo_usuario"]),
                        }
                    };

                    // Verifica usuario e senha
                    if (user != null)
                    {
                        // The stored login, lowercased, must equal the argument exactly. A stored
                        // "Ana" passes for "ana" but fails for "Ana". The password hash is
                        // compared again here, and a true ad satisfies that part through the |
                        // operator, which evaluates both sides.
                        if (user.Login.ToLower() == login && (user.Senha == Encryption.EncryptMd5(senha) | ad))
                        {
                            context.Disconnect();
                            return user;  
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception reaches the caller only after the finally block has disconnected.
                throw ex;
            }
            finally
            {
                context.Disconnect();
            }
            // This point is reached when no row matches or the login/password check fails, so null
            // means the login was rejected.
            return null;
        }

        /// <summary>
        /// Retorna a lista de usuarios
        /// </summary>
        public List<Usuario> SelectAll()
        {
            // Failures inside the using block are rethrown by the inner catch and then turned into
            // null by the outer one. Callers therefore get a list, which is empty when the table
            // has no matching rows, or null on any failure.
            try
            {
                using (SqlServerDb context = new SqlServerDb())
                {
                    try
                    {
                        // New list
                        List<Usuario> usuarios = new List<Usuario>();
                        // The group comes from usuario's own id_grupo_usuario column, and the
                        // INNER JOIN drops users whose group id has no grupo_usuario row. No
                        // is_removido filter applies, so removed users are listed too.
                        DataTable dataTable = context.Select(@"SELECT u.*
											,gu.id_grupo_usuario
											,gu.descricao_grupo_usuario
											,gu.nome_grupo_usuario
									FROM usuario u WITH (NOLOCK)
									INNER JOIN grupo_usuario gu ON u.id_grupo_usuario = gu.id_grupo_usuario
									WHERE 1 = 1
									ORDER BY u.nome_usuario");

                        // A null DataTable makes this loop throw, and that ends as a null result
                        // from the outer catch.
                        foreach (DataRow dataRow in dataTable.Rows)
                        {
                            usuarios.Add(new Usuario()
                            {
                                Id = Convert.ToInt32(dataRow["id_usuario"]),
                                Nome = dataRow["nome_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["nome_usuario"]),
                                Login = dataRow["login_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["login_usuario"]),
                                Senha = dataRow["senha_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["senha_usuario"]),
                                Email = dataRow["email_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["email_usuario"]),
                                Removido = dataRow["is_removido"] is DBNull ? false : Convert.ToBoolean(dataRow["is_removido"]),
                                GrupoUsuario = dataRow["id_grupo_usuario"] is DBNull
                                 ?null
                                 : new GrupoUsuario()
                                {
                                    Id = Convert.ToInt32(dataRow["id_grupo_usuario"]),
                                    Descricao = dataRow["descricao_grupo_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["descricao_grupo_usuario"]),
                                    Nome = dataRow["nome_grupo_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["nome_grupo_usuario"]),

                                }
                            });
                        }

                        // The list keeps the ORDER BY nome_usuario order of the query.
                        return usuarios;
                    }
                    catch (Exception ex)
                    {
                        throw;
                    }

                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Retorna a lista de usuarios pelo filtro informado
        /// </summary>
        /// <param name="Nome"></param>
        public List<Usuario> SelectByFiltro(string Nome)
        {
            try
            {
                using (SqlServerDb context = new SqlServerDb())
                {
                    try
                    {

                        List<Usuario> selectedUsuario = new List<Usuario>();
                        DataTable dataTable = null;


                            // The group is joined through usuario.id_grupo_usuario, as in
                            // SelectAll, and removed users are not filtered out.
                            string query = @" SELECT u.*
											,gu.id_grupo_usuario
											,gu.descricao_grupo_usuario
											,gu.nome_grupo_usuario
									FROM usuario u WITH(NOLOCK)
									INNER JOIN grupo_usuario gu ON u.id_grupo_usuario = gu.id_grupo_usuario
									WHERE nome_usuario LIKE @nome_usuario";

                            Dictionary<string, object> parameters = new Dictionary<string, object>();
                            // Nome is wrapped in wildcards for a substring match, so "ana" becomes
                            // %ana% and can match "Mariana". A null Nome yields "%%", which
                            // matches every non-null nome_usuario. Any % or _ inside Nome also
                            // acts as a wildcard.
                            parameters["@nome_usuario"] = "%" + Nome + "%";

                            dataTable = context.Select(query, parameters, CommandType.Text);
                        


                        // Unlike SelectAll, no match yields null rather than an empty list.
                        if (dataTable == null || dataTable.Rows.Count <= 0)
                        {

                            selectedUsuario = null;
                        }
                        else
                        {
                            
                            foreach (DataRow dataRow in dataTable.Rows)
                            {

                                selectedUsuario.Add(new Usuario()
                                {
                                    Id = Convert.ToInt32(dataRow["id_usuario"]),
                                    Nome = dataRow["nome_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["nome_usuario"]),
                                    Login = dataRow["login_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["login_usuario"]),
                                    Senha = dataRow["senha_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["senha_usuario"]),
                                    Email = dataRow["email_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["email_usuario"]),
                                    Removido = dataRow["is_removido"] is DBNull ? false : Convert.ToBoolean(dataRow["is_removido"]),

                                    GrupoUsuario = dataRow["id_grupo_usuario"] is DBNull 
                                        ? null
                                        : new GrupoUsuario()
                                    {
                                        Id = Convert.ToInt32(dataRow["id_grupo_usuario"]),
                                        Nome = dataRow["nome_grupo_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["nome_grupo_usuario"]),
                                        Descricao = dataRow["descricao_grupo_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["descricao_grupo_usuario"]),
                                    } 
                                 
                                });

                            }
                        }
                        return selectedUsuario;
                    }
                    catch (Exception ex)
                    {
                        throw;
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure in the query or mapping ends here as null.
                return null;
            }
        }

        /// <summary>
        /// Retorna a lista de usuarios pelos filtros informados
        /// </summary>
        /// <param name="Nome"></param>
        public List<Usuario> SelectByFiltroDetailed(string Nome, string idGrupoUsuario, string idEmpresa, string idFilial, string idDepartamento)
        {
            try
            {
                using (SqlServerDb context = new SqlServerDb())
                {
                    try
                    {
                        

                        List<Usuario> selectedUsuario = new List<Usuario>();
                        DataTable dataTable = null;

                            // The returned group comes from relacao_usuario_grupo_usuario, while
                            // the group filter below tests relacao_usuario_departamento. DISTINCT
                            // collapses the duplicates the two relation joins produce, but a user
                            // in two groups still appears once per group. WHERE 1 = 1 lets each
                            // optional filter be appended with a leading AND.
                            string query = @" SELECT DISTINCT u.*
											,gu.id_grupo_usuario
											,gu.descricao_grupo_usuario
											,gu.nome_grupo_usuario
									FROM usuario u WITH(NOLOCK)
									INNER JOIN relacao_usuario_departamento rud on rud.id_usuario = u.id_usuario
									INNER JOIN relacao_usuario_grupo_usuario rucg on rucg.id_usuario = u.id_usuario
									INNER JOIN grupo_usuario gu ON rucg.id_grupo_usuario = gu.id_grupo_usuario
										WHERE 1 = 1";

                            // The dictionary stays empty when Nome is not given, and the query is
                            // then sent with no parameters.
                            Dictionary<string, object> parameters = new Dictionary<string, object>();

                            // Only the name filter is sent as a parameter, wrapped in wildcards
                            // for a substring match. A null or empty Nome adds no name condition.
                            if (!string.IsNullOrEmpty(Nome))
                            {
                                query += @" AND u.nome_usuario like @nome_usuario";
                                parameters["@nome_usuario"] = "%" + Nome + "%";
                            }
                            // Each id filter applies only when the string converts to an int
                            // greater than zero. "0" or "-1" skip the filter, and "7" adds IN (7).
                            // Text that Convert.ToInt32 rejects, such as "7,8", throws
                            // FormatException, and the method then returns null.
                            if (!string.IsNullOrEmpty(idGrupoUsuario) && Convert.ToInt32(idGrupoUsuario) > 0)
                            {
                                query += @" AND rud.id_grupo_usuario IN (" + idGrupoUsuario + @")";
                            }
                            if (!string.IsNullOrEmpty(idEmpresa) && Convert.ToInt32(idEmpresa) > 0)
                            {
                                // The company id is resolved to its branches through the filial
                                // table, so this keeps relations whose id_filial belongs to that
                                // empresa.
                                query += @" AND rud.id_filial IN(SELECT id_filial FROM filial WHERE id_empresa IN (" + idEmpresa + "))";
                            }
                            if (!string.IsNullOrEmpty(idFilial) && Convert.ToInt32(idFilial) > 0)
                            {
                                query += @" AND rud.id_filial IN (" + idFilial + @")";
                            }
                            if (!string.IsNullOrEmpty(idDepartamento) && Convert.ToInt32(idDepartamento) > 0)
                            {
                                query += @" AND rud.id_departamento IN (" + idDepartamento + @")";
                            }
 
                            dataTable = context.Select(query, parameters, CommandType.Text);
                        


                        // No matching row gives null, not an empty list.
                        if (dataTable == null || dataTable.Rows.Count <= 0)
                        {

                            selectedUsuario = null;
                        }
                        else
                        {
                            
                            foreach (DataRow dataRow in dataTable.Rows)
                            {

                                // Rows are added in the order the database returns them, because
                                // the query has no ORDER BY.
                                selectedUsuario.Add(new Usuario()
                                {
                                    Id = Convert.ToInt32(dataRow["id_usuario"]),
                                    Nome = dataRow["nome_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["nome_usuario"]),
                                    Login = dataRow["login_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["login_usuario"]),
                                    Senha = dataRow["senha_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["senha_usuario"]),
                                    Removido = dataRow["is_removido"] is DBNull ? false : Convert.ToBoolean(dataRow["is_removido"]),
                                    Email = dataRow["email_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["email_usuario"]),
                                    GrupoUsuario = dataRow["id_grupo_usuario"] is DBNull
                                           ? null
                                           : new GrupoUsuario()
                                           {
                                               Id = Convert.ToInt32(dataRow["id_grupo_usuario"]),
                                               Nome = dataRow["nome_grupo_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["nome_grupo_usuario"]),
                                               Descricao = dataRow["descricao_grupo_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["descricao_grupo_usuario"]),
                                           },

                                });

                            }
                        }
                        return selectedUsuario;
                    }
                    catch (Exception ex)
                    {
                        throw;
                    }

                }
            }
            catch (Exception ex)
            {
                // A FormatException from the id checks above also ends here, so bad filter text
                // and database failures both give null.
                return null;
            }
        }
        /// <summary>
        /// Verifica se o login informado existe
        /// </summary>
        /// <param name="login">login</param>
        /// <returns></returns>
        public bool ValidaLogin(string login)
        {
            bool existe = true;
            SqlServerDb context = new SqlServerDb();
            // The query ignores is_removido, so the login of a removed user still makes the result
            // false.
            string query = @"SELECT login_usuario FROM usuario WITH (NOLOCK) WHERE login_usuario = @login_usuario";
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["@login_usuario"] = login;
            try
            {
                // The context is connected explicitly and released in the finally block.
                context.Connect();
                DataTable dataTable = context.Select(query, parameters, CommandType.Text);

                // The result is true when no row has this login and false when one does. For
                // example, an existing login returns false.
                existe = dataTable != null && dataTable.Rows.Count > 0 ? false : true;

            }
            catch (Exception ex)
            {
                existe = false;
                throw ex;
            }
            finally
            {
                // The finally block disconnects even when the query throws, before the exception
                // reaches the caller.
                context.Disconnect();
            }
            return existe;
        }

        /// <summary>
        /// Retorna um usuario por ID e idGrupo
        /// </summary>
        /// <param name="id">id do usuario</param>
        /// <param name="idGrupo">id do grupo de usuario</param>
        /// <returns>objeto do tipo usuario com as infomações do registro do banco caso nenhum registro seja encontrado o retorno será nulo</returns>
        public Usuario SelectByIdIdGrupo(int id, string idGrupo)
        {
            // This instance is always replaced, either by the mapped row or by null.
            Usuario selectedUsuario = new Usuario();
            SqlServerDb context = new SqlServerDb();
            // The user id is appended as int text, and idGrupo is sent as a parameter. The group
            // is matched through relacao_usuario_departamento, so only a user related to that
            // group in some department is found. DISTINCT collapses the identical rows produced
            // when the user has the group in several departments.
            string query = @"SELECT DISTINCT u.*
										,gu.id_grupo_usuario
										,gu.descricao_grupo_usuario
										,gu.nome_grupo_usuario
									FROM usuario u WITH (NOLOCK)
									INNER JOIN relacao_usuario_departamento rud ON u.id_usuario = rud.id_usuario
									INNER JOIN grupo_usuario gu ON rud.id_grupo_usuario = gu.id_grupo_usuario
									WHERE u.id_usuario = " + id+" AND rud.id_grupo_usuario = @id_grupo_usuario";
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["@id_grupo_usuario"] = idGrupo;
            try
            {
                context.Connect();
                DataTable dataTable = context.Select(query, parameters, CommandType.Text);

                // No relation between the user and the group gives null.
                if (dataTable == null || dataTable.Rows.Count <= 0)
                    selectedUsuario = null;
                else
                {
                    // Only the first row is mapped. After DISTINCT, rows for one user and one
                    // group are identical in the selected columns, so which row is first does not
                    // change the result.
                    DataRow dataRow = dataTable.Rows[0];

                     selectedUsuario = new Usuario()
                    {
                        Id = Convert.ToInt32(dataRow["id_usuario"]),
                        Nome = dataRow["nome_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["nome_usuario"]),
                        Login = dataRow["login_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["login_usuario"]),
                        Senha = dataRow["senha_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["senha_usuario"]),
                        Email = dataRow["email_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["email_usuario"]),
                        Removido = dataRow["is_removido"] is DBNull ? false : Convert.ToBoolean(dataRow["is_removido"]),

                        GrupoUsuario = dataRow["id_grupo_usuario"] is DBNull
                                           ? null
                                           : new GrupoUsuario()
                                           {
                                               Id = Convert.ToInt32(dataRow["id_grupo_usuario"]),
                                               Nome = dataRow["nome_grupo_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["nome_grupo_usuario"]),
                                               Descricao = dataRow["descricao_grupo_usuario"] is DBNull ? string.Empty : Convert.ToString(dataRow["descricao_grupo_usuario"]),
                                           },
                    };
                        
                    
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The context is disconnected on success and on error. Exceptions are passed to
                // the caller after this block runs.
                context.Disconnect();
            }
            return selectedUsuario;
        }
    }
}
