/*
 * Edits the description and database name of a ConexaoDTO: Load fills the boxes from Conexao when
 * it is set, and Salvar trims both texts into Conexao, or into a fresh object when it is null,
 * saves it through CRUDController and closes with OK.
 */
using DevExpress.XtraEditors;
using Gestor.Controllers.Core;
using GestorSvcDaemon.Modelos;
using System;
using System.Windows.Forms;

namespace GestorSvcDaemon
{
    /// <summary>
    /// Cadastro de uma conexão (nova quando 'Conexao' é null, senão edição da informada).
    /// </summary>
    public partial class frmDadosConexao : XtraForm
    {
        public frmDadosConexao()
        {
            InitializeComponent();
        }

        public ConexaoDTO Conexao { get; set; }

        private void frmDadosConexao_Load(object sender, EventArgs e)
        {
            if (this.Conexao != null)
            {
                this.txtDescricao.Text = this.Conexao.Descricao;
                this.txtNomeDB.Text = this.Conexao.NomeDB;
            }
        }

        private void btnSalvar_Click(object sender, EventArgs e)
        {
            var conexao = this.Conexao ?? new ConexaoDTO();
            conexao.Descricao = this.txtDescricao.Text.Trim();
            conexao.NomeDB = this.txtNomeDB.Text.Trim();

            // If saving throws, DialogResult stays unset and the dialog remains open, though
            // Conexao already holds the edited values.
            new CRUDController().Salvar(conexao);

            this.DialogResult = DialogResult.OK;
        }
    }
}
