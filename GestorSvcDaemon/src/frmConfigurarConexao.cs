using DevExpress.XtraEditors;
using System;
using System.Windows.Forms;

namespace GestorSvcDaemon
{
    /// <summary>
    /// Configuração inicial: porta do servidor de banco de dados.
    /// </summary>
    public partial class frmConfigurarConexao : XtraForm
    {
        public frmConfigurarConexao()
        {
            InitializeComponent();
        }

        public int Porta => (int)this.nudPorta.Value;

        private void btnOK_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }
    }
}
