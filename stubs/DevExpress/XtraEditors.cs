// STAND-IN: controles DevExpress (XtraEditors) usados pelo daemon, sobre os controles do WinForms.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils.Svg;

namespace DevExpress.Utils.Svg
{
    /// <summary>
    /// Imagem SVG (apenas guardada; não é desenhada).
    /// </summary>
    public class SvgImage
    {
        public SvgImage(byte[] dados)
        {
            Dados = dados;
        }

        public byte[] Dados { get; }

        public static implicit operator SvgImage(byte[] dados) => new SvgImage(dados);
    }

    public class ImageOptions
    {
        public SvgImage SvgImage { get; set; }
        public Size SvgImageSize { get; set; }
    }
}

namespace DevExpress.XtraEditors
{
    public class XtraForm : Form
    {
    }

    public static class XtraMessageBox
    {
        /// <summary>
        /// Shows a plain WinForms MessageBox, without DevExpress skinning.
        /// </summary>
        public static DialogResult Show(string texto) => MessageBox.Show(texto);

        public static DialogResult Show(string texto, string titulo, MessageBoxButtons botoes, MessageBoxIcon icone) =>
            MessageBox.Show(texto, titulo, botoes, icone);
    }

    public class GroupControl : GroupBox, ISupportInitialize
    {
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class SimpleButton : Button
    {
        /// <summary>
        /// The SVG set here is never drawn on this stub's button, while the DevExpress SimpleButton
        /// shows it.
        /// </summary>
        public DevExpress.Utils.Svg.ImageOptions ImageOptions { get; } = new DevExpress.Utils.Svg.ImageOptions();
    }

    /// <summary>
    /// Linha horizontal de separação.
    /// </summary>
    public class SeparatorControl : Label, ISupportInitialize
    {
        public SeparatorControl()
        {
            BorderStyle = BorderStyle.Fixed3D;
            AutoSize = false;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            Height = 2;
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class CheckEdit : CheckBox
    {
        public CheckEdit()
        {
            Properties = new PropriedadesCheckEdit(this);
        }

        public PropriedadesCheckEdit Properties { get; }
    }

    public class PropriedadesCheckEdit : ISupportInitialize
    {
        private readonly CheckEdit _editor;

        public PropriedadesCheckEdit(CheckEdit editor)
        {
            _editor = editor;
        }

        public string Caption
        {
            get => _editor.Text;
            set => _editor.Text = value;
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
