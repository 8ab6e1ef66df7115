-- Esquema do banco de dados do Gestor (tabelas usadas pelo serviço e pela API).
-- Os enums são gravados pelo nome ('Mesa', 'Aberto', ...).

CREATE TABLE IF NOT EXISTS empresa (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  razao_social VARCHAR(150) NOT NULL
);

CREATE TABLE IF NOT EXISTS configuracao (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  empresa_id INT NULL,
  chave VARCHAR(100) NOT NULL,
  valor VARCHAR(255) NULL
);

CREATE TABLE IF NOT EXISTS pessoa (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  razao_social VARCHAR(150) NOT NULL,
  usuario VARCHAR(50) NULL,
  senha_venda VARCHAR(255) NULL
);

CREATE TABLE IF NOT EXISTS unidade (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  sigla VARCHAR(10) NOT NULL
);

CREATE TABLE IF NOT EXISTS produto_grupo (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  descricao VARCHAR(100) NOT NULL,
  inativo TINYINT(1) NOT NULL DEFAULT 0,
  exibir_komanda TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS produto (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  codigo_barra VARCHAR(50) NULL,
  descricao VARCHAR(150) NOT NULL,
  estoque DECIMAL(15,4) NOT NULL DEFAULT 0,
  valor_venda DECIMAL(15,2) NOT NULL DEFAULT 0,
  grupo_id INT NULL,
  unidade_id INT NULL,
  promocao TINYINT(1) NOT NULL DEFAULT 0,
  atacado_quantidade DECIMAL(15,4) NOT NULL DEFAULT 0,
  inativo TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS produto_perfil_impressao (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  produto_id INT NOT NULL,
  perfil_impressao_id INT NOT NULL
);

CREATE TABLE IF NOT EXISTS titulo (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  descricao VARCHAR(100) NOT NULL,
  tipo_titulo VARCHAR(30) NULL,
  inativo TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS plano_pagamento (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  descricao VARCHAR(100) NOT NULL,
  quantidade_parcelas INT NOT NULL DEFAULT 1,
  intervalo_dias INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS orcamento (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  empresa_id INT NOT NULL,
  tipo_pedido VARCHAR(20) NOT NULL,
  numero_mesa VARCHAR(20) NULL,
  situacao VARCHAR(20) NOT NULL,
  situacao_bloqueio VARCHAR(20) NOT NULL DEFAULT 'Nenhum',
  vendedor_id INT NULL,
  usuario_fechamento_id INT NULL,
  cliente_nome VARCHAR(150) NULL,
  observacoes VARCHAR(255) NULL,
  valor_bruto DECIMAL(15,2) NOT NULL DEFAULT 0,
  valor_desconto DECIMAL(15,2) NOT NULL DEFAULT 0,
  valor_acrescimo DECIMAL(15,2) NOT NULL DEFAULT 0,
  valor_liquido DECIMAL(15,2) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS orcamento_item (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  orcamento_id INT NOT NULL,
  produto_id INT NOT NULL,
  unidade_id INT NULL,
  descricao VARCHAR(150) NULL,
  tipo_preco CHAR(1) NULL,
  quantidade DECIMAL(15,4) NOT NULL DEFAULT 0,
  valor_unitario DECIMAL(15,2) NOT NULL DEFAULT 0,
  valor_bruto DECIMAL(15,2) NOT NULL DEFAULT 0,
  valor_desconto DECIMAL(15,2) NOT NULL DEFAULT 0,
  valor_liquido DECIMAL(15,2) NOT NULL DEFAULT 0,
  data DATE NULL,
  hora VARCHAR(10) NULL,
  funcionario_id INT NULL,
  funcionario_nome VARCHAR(150) NULL,
  observacao VARCHAR(255) NULL,
  impresso TINYINT(1) NOT NULL DEFAULT 0,
  cancelado TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS orcamento_pagamento (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  orcamento_id INT NOT NULL,
  titulo_id INT NOT NULL,
  titulo_descricao VARCHAR(100) NULL,
  titulo_tipo VARCHAR(30) NULL,
  funcionario_id INT NULL,
  valor_informado DECIMAL(15,2) NOT NULL DEFAULT 0,
  valor_pago DECIMAL(15,2) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS configuracao_backup (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  destino VARCHAR(20) NOT NULL,
  caminho VARCHAR(255) NULL,
  chave_acesso VARCHAR(100) NULL,
  dia_semana VARCHAR(20) NULL,
  horario VARCHAR(5) NOT NULL
);

CREATE TABLE IF NOT EXISTS backup (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  agendamento_id INT NOT NULL,
  destino VARCHAR(20) NOT NULL,
  caminho VARCHAR(255) NULL,
  data_backup DATE NOT NULL,
  hora_backup VARCHAR(10) NULL,
  usuario VARCHAR(50) NULL
);

CREATE TABLE IF NOT EXISTS relatorio (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  modulo VARCHAR(100) NOT NULL,
  layout TEXT NULL
);
