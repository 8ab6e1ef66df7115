/*
 * Exercises the running service's HTTP API end to end through the shared fixture: login, catalogue
 * listings with filters, confirming orders for tables, closing and reopening a table, creating and
 * confirming tabs, and registering paid tabs. Each test checks the JSON response. Where that is
 * not enough, it also reads the database directly or the text files the service writes to the
 * Spool folder for printing. The tests use distinct table numbers (5, 6, 7, 8) because they share
 * one database and run in whatever order xUnit picks.
 */
using Dapper;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace GestorSvcCore.Tests
{
    [Collection("Servico")]
    public class ApiTests
    {
        private readonly ServicoFixture _servico;

        public ApiTests(ServicoFixture servico)
        {
            _servico = servico;
        }

        /// <summary>
        /// Ok and Erro assert the status first, so a wrong status fails as a status mismatch rather
        /// than as a JSON parse error.
        /// </summary>
        private JToken Ok(HttpResponseMessage resposta)
        {
            Assert.Equal(HttpStatusCode.OK, resposta.StatusCode);
            return ServicoFixture.Ler(resposta);
        }

        private string Erro(HttpResponseMessage resposta)
        {
            Assert.Equal(HttpStatusCode.BadRequest, resposta.StatusCode);
            // Refusals are expected as a JSON object holding an "error" string.
            return (string)ServicoFixture.Ler(resposta)["error"];
        }

        /// <summary>
        /// Spool files are matched by the document name between underscores in the file name.
        /// Before the folder exists, an empty array is returned instead of throwing.
        /// </summary>
        private string[] Spool(string documento) =>
            Directory.Exists(Ambiente.Spool) ? Directory.GetFiles(Ambiente.Spool, $"*_{documento}_*").Select(File.ReadAllText).ToArray() : new string[0];

        [Fact]
        public void Token_ComSenhaCerta_DaAcesso_ESemTokenOuComSenhaErrada_Recusa()
        {
            Assert.NotNull(_servico.Token("joao", Ambiente.SENHA));

            // A new HttpClient is used so that the fixture's bearer header is not sent.
            var senhaErrada = new HttpClient().PostAsync(_servico.Http.BaseAddress + "Token", ServicoFixture.Json(new { Usuario = "joao", Senha = "errada" })).Result;
            Assert.Equal(HttpStatusCode.Unauthorized, senhaErrada.StatusCode);
            Assert.Equal("Usuário e/ou senha inválidos.", (string)ServicoFixture.Ler(senhaErrada)["error"]);

            // Without a bearer token, even a catalogue route answers 401.
            Assert.Equal(HttpStatusCode.Unauthorized, new HttpClient().GetAsync(_servico.Http.BaseAddress + "grupos").Result.StatusCode);
        }

        [Fact]
        public void Cadastros_ListamApenasOsRegistrosQueAtendemAosFiltros()
        {
            // Only Bebidas is listed, because the other seeded group has exibir_komanda set to 0.
            Assert.Equal(new[] { "Bebidas" }, Ok(_servico.Get("grupos")).Select(g => (string)g["descricao"]));
            Assert.Empty(Ok(_servico.Get("grupos?filtro=xyz")));

            // All three seeded products are listed, including the one with no group and the one in
            // the hidden group.
            Assert.Equal(3, Ok(_servico.Get("produtos")).Count());
            var bebidas = Ok(_servico.Get("produtos?GrupoId=1"));
            Assert.Equal("Suco de laranja", (string)bebidas.Single()["descricao"]);
            Assert.Equal("Bebidas", (string)bebidas.Single()["grupoDesc"]);
            Assert.Equal("Pizza", (string)Ok(_servico.Get("produtos?Filtro=izz")).Single()["descricao"]);
            // Filters combine: the juice's group and the pizza's text match nothing together.
            Assert.Empty(Ok(_servico.Get("produtos?GrupoId=1&Filtro=izz")));

            Assert.Equal(new[] { "Dinheiro" }, Ok(_servico.Get("titulos")).Select(t => (string)t["descricao"]));
            Assert.Equal(new[] { "À vista" }, Ok(_servico.Get("planopagamentos")).Select(t => (string)t["descricao"]));
            // The 10.5 comes from the configuracao row seeded in Ambiente.
            Assert.Equal(10.5m, (decimal)Ok(_servico.Get("parametros"))["taxaServico"]);
        }

        [Fact]
        public void ConfirmarPedido_CriaAMesa_SomaOsItens_ImprimeAProducao_EConsultaMostraAMesa()
        {
            var pedido = Ok(_servico.Post("pedidos/confirmar", new
            {
                NumeroMesa = 5,
                Items = new[] { new { ProdutoId = 1, Quantidade = 2, Observacao = "sem cebola" }, new { ProdutoId = 2, Quantidade = 1, Observacao = "" } }
            }));

            // The table number comes back padded to three digits, so 5 becomes "005".
            Assert.Equal("005", (string)pedido["numeroMesa"]);
            // The gross value is the sum of price times quantity: 2 × 40.50 + 1 × 7.25 = 88.25.
            Assert.Equal(88.25m, (decimal)pedido["valorBruto"]);
            Assert.All(pedido["items"], i => Assert.True((int)i["id"] > 0));
            // Pizza (product 1) is linked to print profile 1, so its production ticket lands under
            // Producao_1 with the table, the quantity and the note.
            Assert.Contains(Spool("Producao_1"), v => v.Contains("Mesa 005") && v.Contains("2 x Pizza") && v.Contains("sem cebola"));

            var novamente = Ok(_servico.Post("pedidos/confirmar", new { NumeroMesa = 5, Items = new[] { new { ProdutoId = 2, Quantidade = 2 } } }));
            // Confirming again for the same open table adds to the same order: the id is the same,
            // and 88.25 + 2 × 7.25 = 102.75.
            Assert.Equal((int)pedido["id"], (int)novamente["id"]);
            Assert.Equal(102.75m, (decimal)novamente["valorBruto"]);

            Assert.Contains(Ok(_servico.Get("pedidos")), p => (string)p["numeroMesa"] == "005");
            var mesa = Ok(_servico.Get("pedidos/5"));
            // Three item rows: two from the first confirmation and one from the second.
            Assert.Equal(3, mesa["items"].Count());
            Assert.Equal("Aberto", (string)mesa["situacao"]);

            // Rows are ordered pizza, juice, juice. Only the pizza has a print profile, so only
            // the first row is marked printed.
            using (var conn = Ambiente.Conectar())
                Assert.Equal(new[] { true, false, false }, conn.Query<bool>("SELECT impresso FROM orcamento_item WHERE orcamento_id = @id ORDER BY id", new { id = (int)pedido["id"] }));
        }

        [Fact]
        public void ConfirmarPedido_SemItensOuComProdutoInexistente_Recusa_ENadaGrava()
        {
            // Both refusals use table 6. The later lookup of table 6 still fails, which shows that
            // neither request left an order behind, not even the second one whose product 1 was
            // valid.
            Assert.Equal("Nenhum item informado para confirmação do pedido.", Erro(_servico.Post("pedidos/confirmar", new { NumeroMesa = 6, Items = new object[0] })));
            Assert.Equal("O produto '99' não está cadastrado.", Erro(_servico.Post("pedidos/confirmar", new
            {
                NumeroMesa = 6,
                Items = new[] { new { ProdutoId = 1, Quantidade = 1 }, new { ProdutoId = 99, Quantidade = 1 } }
            })));

            Assert.Equal("Mesa/comanda '006' não encontrada.", Erro(_servico.Get("pedidos/6")));
            // Zero is refused as a missing number, with its own message instead of the not-found
            // one.
            Assert.Equal("Informe o número da mesa/comanda.", Erro(_servico.Get("pedidos/0")));
        }

        [Fact]
        public void FecharEReabrirMesa_BloqueiaComOUsuario_ImprimeOFechamento_EDesbloqueia()
        {
            Ok(_servico.Post("pedidos/confirmar", new { NumeroMesa = 7, Items = new[] { new { ProdutoId = 2, Quantidade = 1 } } }));

            // The close/reopen cycle runs twice, once with an empty body and once with TipoPedido
            // "Mesa", and both must behave the same.
            foreach (var corpo in new object[] { new { }, new { TipoPedido = "Mesa" } })
            {
                var fechada = Ok(_servico.Post("pedidos/7/fechar", corpo));
                Assert.Equal("Fechamento", (string)Ok(_servico.Get("pedidos/7"))["situacaoBloqueio"]);
                // Closing writes a FechamentoMesa spool file that must name the order id and also
                // contain the text True.
                Assert.Contains(Spool("FechamentoMesa"), v => v.Contains("Pedido: " + (int)fechada["id"]) && v.Contains("True"));

                using (var conn = Ambiente.Conectar())
                    Assert.Equal(1, conn.ExecuteScalar<int?>("SELECT usuario_fechamento_id FROM orcamento WHERE id = @id", new { id = (int)fechada["id"] }));

                Ok(_servico.Post("pedidos/7/reabrir", new { TipoPedido = "Mesa" }));
                Assert.Equal("Nenhum", (string)Ok(_servico.Get("pedidos/7"))["situacaoBloqueio"]);
            }

            // Closing a table that has no order gives the same not-found message as the lookup.
            Assert.Equal("Mesa/comanda '008' não encontrada.", Erro(_servico.Post("pedidos/8/fechar", new { })));
        }

        [Fact]
        public void NovaComanda_EConfirmacao_GravamClienteEObservacao_EAComandaAparece()
        {
            // Two new tabs are created; the number of a new tab equals its id as text.
            var faturada = Ok(_servico.Get("pedidos/NovaComanda"));
            var nova = Ok(_servico.Get("pedidos/NovaComanda"));
            var numero = (string)nova["numero"];
            Assert.Equal(((int)nova["id"]).ToString(), numero);

            // Uma comanda faturada com o mesmo número não é a confirmada.
            using (var conn = Ambiente.Conectar())
                conn.Execute("UPDATE orcamento SET situacao = 'Faturado', numero_mesa = @numero WHERE id = @id", new { numero, id = (int)faturada["id"] });

            // The confirmation must reach the open tab with this number, even though the billed
            // one now shares it.
            Ok(_servico.Post("pedidos/ConfirmarNovaComanda", new { Numero = numero, Cliente = "Maria", Observacao = "Varanda" }));

            var listada = Ok(_servico.Get("comandas")).Single(c => (string)c["numeroMesa"] == numero);
            Assert.Equal("Maria", (string)listada["clienteNome"]);
            Assert.Equal("Varanda", (string)listada["observacoes"]);
            Assert.Equal(numero, (string)Ok(_servico.Get("comandas/" + numero))["numeroMesa"]);

            // An unknown number is refused with the number in parentheses.
            Assert.Equal("Comanda (99999) não encontrada!", Erro(_servico.Post("pedidos/ConfirmarNovaComanda", new { Numero = "99999" })));
        }

        [Fact]
        public void RegistrarComanda_GravaItensEPagamentos_FaturaQuandoPedido_ESemPagamentoNadaGrava()
        {
            var itens = new[] { new { ProdutoId = 1, Quantidade = 1 }, new { ProdutoId = 3, Quantidade = 2 } };

            // With no table number a tab is created. The payment 80.5 equals the gross value 40.50
            // + 2 × 20.
            var comanda = Ok(_servico.Post("pedidos/registrar", new { Items = itens, Pagamentos = new[] { new { TituloId = 1, ValorPago = 80.5 } } }));
            Assert.Equal(80.5m, (decimal)comanda["valorBruto"]);
            Assert.Equal(((int)comanda["id"]).ToString(), (string)comanda["numeroMesa"]);
            // Two production tickets are expected. The salad (product 3, profile 2) goes under
            // Producao_2, and the pizza goes under Producao_1, matched by this tab's number
            // because other tests also leave Producao_1 files.
            Assert.Equal(2, Spool("Producao_2").Length + Spool("Producao_1").Count(v => v.Contains("Comanda " + (string)comanda["numeroMesa"])));

            using (var conn = Ambiente.Conectar())
                conn.Execute("UPDATE orcamento SET numero_mesa = @numero WHERE id = @id", new { numero = "777", id = (int)comanda["id"] });
            var consulta = Ok(_servico.Get("comandas/777"));
            Assert.Equal(2, consulta["items"].Count());
            Assert.Equal("Dinheiro", (string)consulta["pagamentos"].Single()["tituloDesc"]);

            // With Faturar set, the tab is saved with situacao Faturado.
            var faturada = Ok(_servico.Post("pedidos/registrar", new { Items = itens, Faturar = true, Pagamentos = new[] { new { TituloId = 1, ValorPago = 80.5 } } }));
            using (var conn = Ambiente.Conectar())
            {
                Assert.Equal("Faturado", conn.ExecuteScalar<string>("SELECT situacao FROM orcamento WHERE id = @id", new { id = (int)faturada["id"] }));

                // Counting orders before and after the request shows that a request without
                // payments writes nothing.
                var antes = conn.ExecuteScalar<int>("SELECT COUNT(*) FROM orcamento");
                Assert.Equal("Nenhum pagamento registrado.", Erro(_servico.Post("pedidos/registrar", new { Items = itens })));
                Assert.Equal(antes, conn.ExecuteScalar<int>("SELECT COUNT(*) FROM orcamento"));
            }
        }
    }
}
