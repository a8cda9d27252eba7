-- Mironex database: the tables, fixed rows, procedures and function that the BellaNo DALs use.
-- T-SQL for SQL Server (batches separated by GO); the SqlServer stand-in in stubs/SqlServer loads it too.

CREATE TABLE dbo.grupo_usuario (
    id_grupo_usuario int NOT NULL PRIMARY KEY,
    nome_grupo_usuario varchar(100) NOT NULL,
    descricao_grupo_usuario varchar(200) NULL,
    is_removido bit NOT NULL DEFAULT 0,
    permite_baixa_contaminados bit NOT NULL DEFAULT 0
)
GO
CREATE TABLE dbo.usuario (
    id_usuario int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    nome_usuario varchar(100) NOT NULL,
    login_usuario varchar(100) NOT NULL,
    senha_usuario varchar(32) NULL, -- MD5 of the password, lowercase hex
    email_usuario varchar(100) NULL,
    is_removido bit NOT NULL DEFAULT 0,
    id_grupo_usuario int NULL
)
GO
CREATE TABLE dbo.filial (
    id_filial int NOT NULL PRIMARY KEY,
    nome varchar(100) NOT NULL,
    id_empresa int NULL
)
GO
CREATE TABLE dbo.relacao_usuario_departamento (
    id_usuario int NOT NULL,
    id_grupo_usuario int NOT NULL,
    id_filial int NULL,
    id_departamento int NULL
)
GO
CREATE TABLE dbo.relacao_usuario_grupo_usuario (
    id_usuario int NOT NULL,
    id_grupo_usuario int NOT NULL
)
GO
CREATE TABLE dbo.area_questionario_avaliacao (
    id_area_questionario_avaliacao int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    nome varchar(100) NOT NULL
)
GO
CREATE TABLE dbo.setor_questionario_avaliacao (
    id_setor_questionario_avaliacao int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    nome varchar(100) NOT NULL
)
GO
CREATE TABLE dbo.grupo_questionario_avaliacao (
    id_grupo_questionario_avaliacao int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    nome varchar(100) NOT NULL
)
GO
CREATE TABLE dbo.questionario_avaliacao (
    id_questionario_avaliacao int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    pergunta varchar(500) NOT NULL,
    id_grupo_usuario int NOT NULL,
    ordem int NOT NULL,
    id_area_questionario_avaliacao int NULL,
    id_setor_questionario_avaliacao int NULL,
    id_grupo_questionario_avaliacao int NULL,
    id_usuario_criacao int NOT NULL,
    data_criacao datetime NOT NULL DEFAULT (GETDATE()),
    id_usuario_exclusao int NULL,
    data_exclusao datetime NULL -- removed when not NULL
)
GO
CREATE TABLE dbo.questionario_avaliacao_respostas (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    id_questionario_avaliacao int NOT NULL,
    id_usuario int NOT NULL,
    id_filial int NOT NULL,
    resposta int NOT NULL,
    foto varbinary(max) NULL,
    data_resposta datetime NOT NULL DEFAULT (GETDATE())
)
GO
CREATE TABLE dbo.questionario_avaliacao_respostas_temp (
    id_usuario int NOT NULL,
    id_filial int NOT NULL,
    id_grupo_usuario int NOT NULL,
    id_area int NULL,
    id_setor int NULL,
    id_grupo int NULL,
    data_resposta datetime NOT NULL DEFAULT (GETDATE())
)
GO
CREATE TABLE dbo.diario_coleta (
    id_diario_coleta int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    residuo varchar(200) NOT NULL,
    tipo_resposta int NOT NULL, -- 1 Descritivo, 2 Seleção
    ordem int NOT NULL,
    id_usuario_criacao int NOT NULL,
    data_criacao datetime NOT NULL DEFAULT (GETDATE()),
    id_usuario_exclusao int NULL,
    data_exclusao datetime NULL
)
GO
CREATE TABLE dbo.diario_coleta_respostas (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    id_diario_coleta int NOT NULL,
    id_usuario int NOT NULL,
    resposta varchar(max) NULL,
    id_filial int NOT NULL,
    data_resposta datetime NOT NULL DEFAULT (GETDATE())
)
GO
CREATE TABLE dbo.movimentacao_estoque (
    id_movimentacao_estoque int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    id_filial int NOT NULL,
    id_peca int NOT NULL,
    numero_os varchar(50) NULL,
    id_usuario int NOT NULL,
    is_contaminado bit NOT NULL DEFAULT 0,
    id_tipo_operacao int NOT NULL,
    id_tipo_movimento int NOT NULL,
    data_movimentacao datetime NOT NULL DEFAULT (GETDATE())
)
GO

-- The groups that the app's enum names.
INSERT INTO dbo.grupo_usuario (id_grupo_usuario, nome_grupo_usuario) VALUES (5, 'Coletor'), (6, 'Vendedor'), (8, 'Auditor')
GO

CREATE PROCEDURE dbo.Usp_GrupoUsuarioDAL_SelectByLoginUsuario_MobilePermission
    @login_usuario varchar(100)
AS
SELECT DISTINCT gu.id_grupo_usuario, gu.nome_grupo_usuario, gu.descricao_grupo_usuario, gu.is_removido, gu.permite_baixa_contaminados
FROM dbo.grupo_usuario gu
INNER JOIN dbo.relacao_usuario_departamento rud ON rud.id_grupo_usuario = gu.id_grupo_usuario
INNER JOIN dbo.usuario u ON u.id_usuario = rud.id_usuario
WHERE u.login_usuario = @login_usuario AND gu.is_removido = 0
ORDER BY gu.nome_grupo_usuario
GO
CREATE PROCEDURE dbo.Usp_FilialDAL_SelectByLoginQuestionarioAvaliacao_MobilePermission
    @login_usuario varchar(100)
AS
SELECT DISTINCT f.id_filial, f.nome
FROM dbo.filial f
INNER JOIN dbo.relacao_usuario_departamento rud ON rud.id_filial = f.id_filial
INNER JOIN dbo.usuario u ON u.id_usuario = rud.id_usuario
WHERE u.login_usuario = @login_usuario
ORDER BY f.nome
GO
CREATE PROCEDURE dbo.Usp_FilialDAL_SelectByLoginDiarioColeta_MobilePermission
    @login_usuario varchar(100)
AS
SELECT DISTINCT f.id_filial, f.nome
FROM dbo.filial f
INNER JOIN dbo.relacao_usuario_departamento rud ON rud.id_filial = f.id_filial
INNER JOIN dbo.usuario u ON u.id_usuario = rud.id_usuario
WHERE u.login_usuario = @login_usuario
ORDER BY f.nome
GO
-- The group's questions not removed; ordem_fake numbers them 1..n by ordem within their area, setor and grupo.
CREATE PROCEDURE dbo.Usp_QuestionarioAvaliacaoDAL_SelectPendencias
    @id_grupo_usuario int,
    @login_usuario varchar(100)
AS
SELECT q.id_questionario_avaliacao, q.pergunta, q.id_grupo_usuario, gu.nome_grupo_usuario, q.ordem,
    (SELECT COUNT(*) FROM dbo.questionario_avaliacao q2
     WHERE q2.id_grupo_usuario = q.id_grupo_usuario AND q2.data_exclusao IS NULL
       AND COALESCE(q2.id_area_questionario_avaliacao, 0) = COALESCE(q.id_area_questionario_avaliacao, 0)
       AND COALESCE(q2.id_setor_questionario_avaliacao, 0) = COALESCE(q.id_setor_questionario_avaliacao, 0)
       AND COALESCE(q2.id_grupo_questionario_avaliacao, 0) = COALESCE(q.id_grupo_questionario_avaliacao, 0)
       AND (q2.ordem < q.ordem OR (q2.ordem = q.ordem AND q2.id_questionario_avaliacao <= q.id_questionario_avaliacao))) AS ordem_fake,
    q.id_usuario_criacao, uc.nome_usuario AS nome_usuario_criacao,
    q.id_usuario_exclusao, ue.nome_usuario AS nome_usuario_exclusao,
    q.data_criacao, q.data_exclusao,
    q.id_area_questionario_avaliacao, a.nome AS nome_area,
    q.id_setor_questionario_avaliacao, s.nome AS nome_setor,
    q.id_grupo_questionario_avaliacao, g.nome AS nome_grupo
FROM dbo.questionario_avaliacao q
LEFT JOIN dbo.grupo_usuario gu ON gu.id_grupo_usuario = q.id_grupo_usuario
LEFT JOIN dbo.usuario uc ON uc.id_usuario = q.id_usuario_criacao
LEFT JOIN dbo.usuario ue ON ue.id_usuario = q.id_usuario_exclusao
LEFT JOIN dbo.area_questionario_avaliacao a ON a.id_area_questionario_avaliacao = q.id_area_questionario_avaliacao
LEFT JOIN dbo.setor_questionario_avaliacao s ON s.id_setor_questionario_avaliacao = q.id_setor_questionario_avaliacao
LEFT JOIN dbo.grupo_questionario_avaliacao g ON g.id_grupo_questionario_avaliacao = q.id_grupo_questionario_avaliacao
WHERE q.id_grupo_usuario = @id_grupo_usuario AND q.data_exclusao IS NULL
ORDER BY q.id_area_questionario_avaliacao, q.id_setor_questionario_avaliacao, q.id_grupo_questionario_avaliacao, q.ordem, q.id_questionario_avaliacao
GO
-- 1 when the user is in the group and the group has questions not removed, else 0.
CREATE FUNCTION dbo.Usp_QuestionarioAvaliacaoDAL_VisualizaMenu(@id_usuario int, @id_grupo_usuario int)
RETURNS int
AS
BEGIN
    RETURN (SELECT CASE WHEN EXISTS (SELECT 1 FROM dbo.relacao_usuario_departamento
                                     WHERE id_usuario = @id_usuario AND id_grupo_usuario = @id_grupo_usuario)
                         AND EXISTS (SELECT 1 FROM dbo.questionario_avaliacao
                                     WHERE id_grupo_usuario = @id_grupo_usuario AND data_exclusao IS NULL)
                        THEN 1 ELSE 0 END)
END
GO
CREATE PROCEDURE dbo.Usp_QuestionarioAvaliacaoResposta_Insert
    @id_questionario_avaliacao int,
    @id_usuario int,
    @id_filial int,
    @resposta int,
    @foto varbinary(max) = NULL
AS
INSERT INTO dbo.questionario_avaliacao_respostas (id_questionario_avaliacao, id_usuario, id_filial, resposta, foto)
VALUES (@id_questionario_avaliacao, @id_usuario, @id_filial, @resposta, @foto)
GO
CREATE PROCEDURE dbo.Usp_QuestionarioAvaliacaoRespostaTemp_Insert
    @id_usuario int,
    @id_filial int,
    @id_grupo_usuario int,
    @id_area int = NULL,
    @id_setor int = NULL,
    @id_grupo int = NULL
AS
INSERT INTO dbo.questionario_avaliacao_respostas_temp (id_usuario, id_filial, id_grupo_usuario, id_area, id_setor, id_grupo)
VALUES (@id_usuario, @id_filial, @id_grupo_usuario, @id_area, @id_setor, @id_grupo)
GO
-- Puts the photo on the user's latest answer to the question at the filial.
CREATE PROCEDURE dbo.Usp_QuestionarioAvaliacaoRespostaDAL_SalvarImagem
    @id_questionario_avaliacao int,
    @id_usuario int,
    @id_filial int,
    @foto varbinary(max)
AS
UPDATE dbo.questionario_avaliacao_respostas SET foto = @foto
WHERE id = (SELECT MAX(id) FROM dbo.questionario_avaliacao_respostas
            WHERE id_questionario_avaliacao = @id_questionario_avaliacao AND id_usuario = @id_usuario AND id_filial = @id_filial)
GO
