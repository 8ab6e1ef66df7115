using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace GestorSvcDaemon.Tests
{
    /// <summary>
    /// Age sobre as janelas do daemon, em outro thread, como o usuário: espera janelas, preenche, clica.
    /// </summary>
    public static class Robo
    {
        private static List<Form> Janelas()
        {
            while (true)
            {
                try
                {
                    return Application.OpenForms.Cast<Form>().ToList();
                }
                catch (InvalidOperationException)
                {
                    Thread.Sleep(20);
                }
            }
        }

        public static Form Esperar(Func<Form, bool> condicao)
        {
            for (var limite = DateTime.Now.AddSeconds(90); DateTime.Now < limite; Thread.Sleep(100))
            {
                var janela = Janelas().LastOrDefault(f => f.IsHandleCreated && f.Visible && (bool)f.Invoke(new Func<bool>(() => condicao(f))));
                if (janela != null)
                    return janela;
            }
            throw new TimeoutException("Janela não encontrada.");
        }

        public static T Esperar<T>() where T : Form => (T)Esperar(f => f is T);

        public static T Controle<T>(Form janela, string nome) where T : Control =>
            (T)janela.Invoke(new Func<Control>(() => janela.Controls.Find(nome, true).Single()));

        public static void NaInterface(Form janela, Action acao) => janela.Invoke(acao);

        /// <summary>
        /// Clica no botão sem esperar (o clique pode abrir uma janela modal).
        /// </summary>
        public static void Clicar(Form janela, string texto) =>
            janela.BeginInvoke(new Action(() => Botoes(janela).First(b => b.Text == texto).PerformClick()));

        private static IEnumerable<Button> Botoes(Control controle) =>
            controle.Controls.OfType<Button>().Concat(controle.Controls.Cast<Control>().SelectMany(Botoes));

        /// <summary>
        /// Espera uma caixa de mensagem, escreve o seu texto na saída e responde com o botão informado.
        /// </summary>
        public static string Responder(string botao)
        {
            var caixa = Esperar(f => f.GetType().Name == "MessageBoxForm");
            var texto = (string)caixa.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(caixa);

            Console.WriteLine("MENSAGEM: " + texto);
            Clicar(caixa, botao);

            while (Janelas().Contains(caixa))
                Thread.Sleep(50);
            return texto;
        }

        /// <summary>
        /// Chama um método protegido do controle (entrada do usuário: duplo clique, tecla).
        /// </summary>
        public static void Simular(Control controle, string metodo, EventArgs args) =>
            controle.BeginInvoke(new Action(() => controle.GetType().GetMethod(metodo, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { args.GetType() }, null).Invoke(controle, new object[] { args })));
    }
}
