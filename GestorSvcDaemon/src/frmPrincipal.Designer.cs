namespace GestorSvcDaemon
{
    partial class frmPrincipal
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.gcConexoes = new DevExpress.XtraEditors.GroupControl();
            this.gridConexao = new DevExpress.XtraGrid.GridControl();
            this.gvConexao = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.colDescricao = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colBanco = new DevExpress.XtraGrid.Columns.GridColumn();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnRemoverConexao = new DevExpress.XtraEditors.SimpleButton();
            this.btnAdicionarConexao = new DevExpress.XtraEditors.SimpleButton();
            this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
            this.separatorControl1 = new DevExpress.XtraEditors.SeparatorControl();
            this.btnAcao = new DevExpress.XtraEditors.SimpleButton();
            this.lblSituacao = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.groupControl2 = new DevExpress.XtraEditors.GroupControl();
            this.chkHabilitarAPI = new DevExpress.XtraEditors.CheckEdit();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gcConexoes)).BeginInit();
            this.gcConexoes.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridConexao)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvConexao)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
            this.groupControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.separatorControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl2)).BeginInit();
            this.groupControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chkHabilitarAPI.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.gcConexoes);
            this.flowLayoutPanel1.Controls.Add(this.groupControl1);
            this.flowLayoutPanel1.Controls.Add(this.groupControl2);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Padding = new System.Windows.Forms.Padding(5, 5, 5, 5);
            this.flowLayoutPanel1.Size = new System.Drawing.Size(850, 419);
            this.flowLayoutPanel1.TabIndex = 5;
            // 
            // gcConexoes
            // 
            this.gcConexoes.Controls.Add(this.gridConexao);
            this.gcConexoes.Controls.Add(this.panel1);
            this.gcConexoes.Location = new System.Drawing.Point(8, 8);
            this.gcConexoes.Name = "gcConexoes";
            this.gcConexoes.Size = new System.Drawing.Size(709, 189);
            this.gcConexoes.TabIndex = 5;
            this.gcConexoes.Text = "Conexões";
            // 
            // gridConexao
            // 
            this.gridConexao.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridConexao.Location = new System.Drawing.Point(2, 23);
            this.gridConexao.MainView = this.gvConexao;
            this.gridConexao.Name = "gridConexao";
            this.gridConexao.Size = new System.Drawing.Size(705, 131);
            this.gridConexao.TabIndex = 1;
            this.gridConexao.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gvConexao});
            // 
            // gvConexao
            // 
            this.gvConexao.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.colDescricao,
            this.colBanco});
            this.gvConexao.GridControl = this.gridConexao;
            this.gvConexao.Name = "gvConexao";
            this.gvConexao.OptionsBehavior.Editable = false;
            this.gvConexao.OptionsBehavior.ReadOnly = true;
            this.gvConexao.OptionsView.ShowGroupPanel = false;
            this.gvConexao.KeyDown += new System.Windows.Forms.KeyEventHandler(this.gvConexao_KeyDown);
            this.gvConexao.DoubleClick += new System.EventHandler(this.gvConexao_DoubleClick);
            // 
            // colDescricao
            // 
            this.colDescricao.Caption = "Descrição";
            this.colDescricao.FieldName = "Descricao";
            this.colDescricao.Name = "colDescricao";
            this.colDescricao.Visible = true;
            this.colDescricao.VisibleIndex = 0;
            // 
            // colBanco
            // 
            this.colBanco.Caption = "Banco";
            this.colBanco.FieldName = "NomeDB";
            this.colBanco.Name = "colBanco";
            this.colBanco.Visible = true;
            this.colBanco.VisibleIndex = 1;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnRemoverConexao);
            this.panel1.Controls.Add(this.btnAdicionarConexao);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(2, 154);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(705, 33);
            this.panel1.TabIndex = 0;
            // 
            // btnRemoverConexao
            // 
            this.btnRemoverConexao.ImageOptions.SvgImage = global::GestorSvcDaemon.Properties.Resources.actions_removecircled;
            this.btnRemoverConexao.ImageOptions.SvgImageSize = new System.Drawing.Size(20, 20);
            this.btnRemoverConexao.Location = new System.Drawing.Point(134, 5);
            this.btnRemoverConexao.Name = "btnRemoverConexao";
            this.btnRemoverConexao.Size = new System.Drawing.Size(124, 23);
            this.btnRemoverConexao.TabIndex = 1;
            this.btnRemoverConexao.Text = "Remover conexão";
            this.btnRemoverConexao.Click += new System.EventHandler(this.btnRemoverConexao_Click);
            // 
            // btnAdicionarConexao
            // 
            this.btnAdicionarConexao.ImageOptions.SvgImage = global::GestorSvcDaemon.Properties.Resources.actions_addcircled;
            this.btnAdicionarConexao.ImageOptions.SvgImageSize = new System.Drawing.Size(20, 20);
            this.btnAdicionarConexao.Location = new System.Drawing.Point(4, 5);
            this.btnAdicionarConexao.Name = "btnAdicionarConexao";
            this.btnAdicionarConexao.Size = new System.Drawing.Size(124, 23);
            this.btnAdicionarConexao.TabIndex = 0;
            this.btnAdicionarConexao.Text = "Adicionar conexão";
            this.btnAdicionarConexao.Click += new System.EventHandler(this.btnAdicionarConexao_Click);
            // 
            // groupControl1
            // 
            this.groupControl1.Controls.Add(this.separatorControl1);
            this.groupControl1.Controls.Add(this.btnAcao);
            this.groupControl1.Controls.Add(this.lblSituacao);
            this.groupControl1.Controls.Add(this.label1);
            this.groupControl1.Location = new System.Drawing.Point(8, 203);
            this.groupControl1.Name = "groupControl1";
            this.groupControl1.Size = new System.Drawing.Size(342, 189);
            this.groupControl1.TabIndex = 6;
            this.groupControl1.Text = "Serviço";
            // 
            // separatorControl1
            // 
            this.separatorControl1.Location = new System.Drawing.Point(6, 86);
            this.separatorControl1.Name = "separatorControl1";
            this.separatorControl1.Size = new System.Drawing.Size(331, 23);
            this.separatorControl1.TabIndex = 5;
            // 
            // btnAcao
            // 
            this.btnAcao.Location = new System.Drawing.Point(110, 56);
            this.btnAcao.Name = "btnAcao";
            this.btnAcao.Size = new System.Drawing.Size(150, 23);
            this.btnAcao.TabIndex = 2;
            this.btnAcao.Text = "Iniciar serviço";
            this.btnAcao.Click += new System.EventHandler(this.btnAcao_Click);
            // 
            // lblSituacao
            // 
            this.lblSituacao.AutoSize = true;
            this.lblSituacao.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSituacao.Location = new System.Drawing.Point(107, 30);
            this.lblSituacao.Name = "lblSituacao";
            this.lblSituacao.Size = new System.Drawing.Size(217, 16);
            this.lblSituacao.TabIndex = 1;
            this.lblSituacao.Text = "O serviço não está em execução";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 31);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(52, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Situação:";
            // 
            // groupControl2
            // 
            this.groupControl2.Controls.Add(this.chkHabilitarAPI);
            this.groupControl2.Location = new System.Drawing.Point(356, 203);
            this.groupControl2.Name = "groupControl2";
            this.groupControl2.Size = new System.Drawing.Size(282, 189);
            this.groupControl2.TabIndex = 7;
            this.groupControl2.Text = "API";
            // 
            // chkHabilitarAPI
            // 
            this.chkHabilitarAPI.Location = new System.Drawing.Point(12, 29);
            this.chkHabilitarAPI.Name = "chkHabilitarAPI";
            this.chkHabilitarAPI.Properties.Caption = "Habilitar acesso via API";
            this.chkHabilitarAPI.Size = new System.Drawing.Size(238, 20);
            this.chkHabilitarAPI.TabIndex = 3;
            this.chkHabilitarAPI.CheckedChanged += new System.EventHandler(this.chkHabilitarAPI_CheckedChanged);
            // 
            // frmPrincipal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(850, 419);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Name = "frmPrincipal";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Configuração do serviço - Gestor";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.frmPrincipal_Load);
            this.flowLayoutPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gcConexoes)).EndInit();
            this.gcConexoes.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridConexao)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvConexao)).EndInit();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
            this.groupControl1.ResumeLayout(false);
            this.groupControl1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.separatorControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl2)).EndInit();
            this.groupControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chkHabilitarAPI.Properties)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private DevExpress.XtraEditors.GroupControl gcConexoes;
        private System.Windows.Forms.Panel panel1;
        private DevExpress.XtraEditors.SimpleButton btnAdicionarConexao;
        private DevExpress.XtraEditors.SimpleButton btnRemoverConexao;
        private DevExpress.XtraGrid.GridControl gridConexao;
        private DevExpress.XtraGrid.Views.Grid.GridView gvConexao;
        private DevExpress.XtraGrid.Columns.GridColumn colDescricao;
        private DevExpress.XtraGrid.Columns.GridColumn colBanco;
        private DevExpress.XtraEditors.GroupControl groupControl1;
        private System.Windows.Forms.Label lblSituacao;
        private System.Windows.Forms.Label label1;
        private DevExpress.XtraEditors.SimpleButton btnAcao;
        private DevExpress.XtraEditors.GroupControl groupControl2;
        private DevExpress.XtraEditors.CheckEdit chkHabilitarAPI;
        private DevExpress.XtraEditors.SeparatorControl separatorControl1;
    }
}
