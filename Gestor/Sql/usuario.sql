-- Conta fixa com que o Gestor se conecta ao MariaDB (Gestor.Conexao.USUARIO_DB / SENHA_DB).
CREATE USER IF NOT EXISTS 'gestorsvc'@'localhost' IDENTIFIED BY 'Gestor#Svc2019';
CREATE USER IF NOT EXISTS 'gestorsvc'@'127.0.0.1' IDENTIFIED BY 'Gestor#Svc2019';
GRANT ALL PRIVILEGES ON *.* TO 'gestorsvc'@'localhost';
GRANT ALL PRIVILEGES ON *.* TO 'gestorsvc'@'127.0.0.1';
FLUSH PRIVILEGES;
