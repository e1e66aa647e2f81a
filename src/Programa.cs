using System;
using System.Windows.Forms;

namespace DecisionDeskTicker
{
    /// <summary>The start: shows the strip, and with /ajustes its settings dialog as soon as the page loads.</summary>
    internal static class Programa
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new Cinta(Array.IndexOf(args, "/ajustes") >= 0));
        }
    }
}
