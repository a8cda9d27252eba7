-- The tests' own data, loaded after the schema. Every password is '123' (MD5 202cb962ac59075b964b07152d234b70).
UPDATE grupo_usuario SET permite_baixa_contaminados = 1 WHERE id_grupo_usuario = 5
GO
INSERT INTO filial (id_filial, nome, id_empresa) VALUES (1, 'Filial Centro', 1), (2, 'Filial Norte', 1)
GO
INSERT INTO usuario (nome_usuario, login_usuario, senha_usuario, email_usuario, is_removido, id_grupo_usuario) VALUES
('Carlos Coletor', 'coletor', '202cb962ac59075b964b07152d234b70', 'coletor@mironex', 0, 5),
('Vera Vendedora', 'vendedor', '202cb962ac59075b964b07152d234b70', 'vendedor@mironex', 0, 6),
('Ana Auditora', 'auditor', '202cb962ac59075b964b07152d234b70', 'auditor@mironex', 0, 8),
('Sem Grupo', 'semgrupo', '202cb962ac59075b964b07152d234b70', NULL, 0, 5),
('Ex Usuario', 'removido', '202cb962ac59075b964b07152d234b70', NULL, 1, 5)
GO
INSERT INTO relacao_usuario_departamento (id_usuario, id_grupo_usuario, id_filial, id_departamento) VALUES
(1, 5, 1, 1), (1, 5, 2, 1), (2, 6, 1, 1), (3, 8, 1, 1), (3, 8, 2, 1)
GO
INSERT INTO relacao_usuario_grupo_usuario (id_usuario, id_grupo_usuario) VALUES (1, 5), (2, 6), (3, 8)
GO
INSERT INTO area_questionario_avaliacao (nome) VALUES ('Produção'), ('Administrativo')
GO
INSERT INTO setor_questionario_avaliacao (nome) VALUES ('Estoque')
GO
INSERT INTO grupo_questionario_avaliacao (nome) VALUES ('Segurança')
GO
INSERT INTO questionario_avaliacao (pergunta, id_grupo_usuario, ordem, id_area_questionario_avaliacao, id_setor_questionario_avaliacao, id_grupo_questionario_avaliacao, id_usuario_criacao, data_exclusao) VALUES
('Os EPIs estão em uso?', 8, 1, 1, 1, 1, 3, NULL),
('O estoque está organizado?', 8, 2, 1, 1, 1, 3, NULL),
('Pergunta removida', 8, 3, 1, 1, 1, 3, GETDATE()),
('Os documentos estão arquivados?', 8, 4, 2, NULL, NULL, 3, NULL),
('A peça está identificada?', 5, 1, NULL, NULL, NULL, 1, NULL)
GO
INSERT INTO diario_coleta (residuo, tipo_resposta, ordem, id_usuario_criacao, data_exclusao) VALUES
('Placas coletadas (kg)', 1, 1, 1, NULL),
('Houve descarte de baterias?', 2, 2, 1, NULL),
('Resíduo removido', 1, 3, 1, GETDATE())
GO
