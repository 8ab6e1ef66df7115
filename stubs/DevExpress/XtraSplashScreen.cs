// STAND-IN: tela de abertura DevExpress (SplashScreenManager), como um formulário simples do WinForms.
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils.Svg;

namespace DevExpress.XtraSplashScreen
{
    public enum FluentLoadingIndicatorType
    {
        Dots,
        Ring
    }

    public class FluentSplashScreenOptions
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string RightFooter { get; set; }
        public string LeftFooter { get; set; }
        public int Opacity { get; set; }
        public Color OpacityColor { get; set; }
        public FluentLoadingIndicatorType LoadingIndicatorType { get; set; }
        public ImageOptions LogoImageOptions { get; } = new ImageOptions();
    }

    public static class SplashScreenManager
    {
        private static Form _splash;

        public static void ShowFluentSplashScreen(FluentSplashScreenOptions opcoes)
        {
            // Only the colour and texts are used; Opacity, LoadingIndicatorType and the logo are
            // ignored, and the form runs on the calling thread, unlike the DevExpress splash
            // screen, which has its own thread.
            _splash = new Form
            {
                FormBorderStyle = FormBorderStyle.None,
                StartPosition = FormStartPosition.CenterScreen,
                Size = new Size(520, 300),
                BackColor = opcoes.OpacityColor,
                ForeColor = Color.White,
                ShowInTaskbar = false
            };

            _splash.Controls.Add(new Label { Text = opcoes.LeftFooter + "\n" + opcoes.RightFooter, Dock = DockStyle.Bottom, Height = 70 });
            _splash.Controls.Add(new Label { Text = opcoes.Subtitle, Dock = DockStyle.Top, Height = 30 });
            _splash.Controls.Add(new Label { Text = opcoes.Title, Dock = DockStyle.Top, Height = 50, Font = new Font(FontFamily.GenericSansSerif, 20) });

            _splash.Show();
            _splash.Refresh();
        }

        public static void CloseForm()
        {
            _splash?.Close();
            _splash = null;
        }
    }
}
