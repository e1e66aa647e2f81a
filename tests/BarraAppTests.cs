/*
 * Checks the strip's edge reservation against the shell. The test registers a bar of its own on
 * the top edge, and a probe that never registers asks with ABM_QUERYPOS where a new top bar would
 * go, which shows how much edge is held. Shell notifications reach the strip by calling its
 * WndProc with the registered message.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using DecisionDeskTicker;
using Xunit;
using static Banco;

public class BarraAppTests
{
    /// <summary>
    /// Handles the shell only stores: Otra is registered as a bar, and Sonda only queries.
    /// </summary>
    private const int Otra = 0x7001, Sonda = 0x7002;
    // Los avisos llevan los valores de Windows, como los manda el shell.
    private const int ABN_POSCHANGED = 1, ABN_FULLSCREENAPP = 2;

    public BarraAppTests() { Limpiar(); }

    /// <summary>Where the shell would put a new bar on the top edge: past the bands held there.</summary>
    private static int LibreArriba() { return Pedir(Sonda, BarraApp.ABM_QUERYPOS, BarraApp.ABE_TOP, 0, 10).top; }

    private static void Avisar(Cinta c, int aviso, int lParam)
    {
        // RegisterWindowMessage gives the same id for the same string, so this builds the callback
        // message under that name; wParam carries the notification and lParam its argument.
        Message m = Message.Create(c.Handle, BarraApp.RegisterWindowMessage("DecisionDeskTickerBarra"), (IntPtr)aviso, (IntPtr)lParam);
        typeof(Cinta).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { m });
    }

    [Fact]
    public void Toma_la_banda_concedida_y_la_suelta_al_ocultar_y_al_salir()
    {
        // Otra holds 0..25 before the strip starts, so the strip must stack below it.
        Pedir(Otra, BarraApp.ABM_NEW, 0, 0, 0);
        Pedir(Otra, BarraApp.ABM_SETPOS, BarraApp.ABE_TOP, 0, 25);
        Cinta cinta = null;
        try
        {
            Arrancar(c =>
            {
                cinta = c;
                int h = c.Height;
                Assert.Equal(AltoPx(c, 40), h);
                // At 96 DPI h is 40, so the bounds run from y 25 to 65.
                Assert.Equal(new Rectangle(0, 25, Screen.PrimaryScreen.Bounds.Width, h), c.Bounds);
                Assert.Equal(25 + h, LibreArriba());
                Elegir(c, "Ocultar / mostrar", "Hide / show");
                Assert.False(c.Visible);
                // Hidden, the strip gives its band back.
                Assert.Equal(25, LibreArriba());
                Elegir(c, "Ocultar / mostrar", "Hide / show");
                Assert.True(c.Visible);
                Assert.Equal(25 + h, LibreArriba());
                Elegir(c, "Salir", "Exit");
            });
            Assert.True(cinta.IsDisposed);
            Assert.Equal(25, LibreArriba());
        }
        finally { Pedir(Otra, BarraApp.ABM_REMOVE, 0, 0, 0); }
    }

    [Fact]
    public void Sin_reservar_cubre_el_borde_de_la_pantalla_principal()
    {
        Escribir("posicion=abajo", "reservar=0", "monitor=7");
        Arrancar(c =>
        {
            Rectangle area = Screen.PrimaryScreen.Bounds;
            Assert.Equal(new Rectangle(area.Left, area.Bottom - c.Height, area.Width, c.Height), c.Bounds);
            // Not reserving, the bottom edge stays free for a probe.
            Assert.Equal(area.Bottom, Pedir(Sonda, BarraApp.ABM_QUERYPOS, BarraApp.ABE_BOTTOM, area.Bottom - 10, area.Bottom).bottom);
        });
    }

    [Fact]
    public void Los_avisos_del_shell_la_recolocan_y_le_quitan_lo_de_encima()
    {
        Pedir(Otra, BarraApp.ABM_NEW, 0, 0, 0);
        Pedir(Otra, BarraApp.ABM_SETPOS, BarraApp.ABE_TOP, 0, 25);
        try
        {
            Arrancar(c =>
            {
                // lParam 1 means a fullscreen app opened; 0 means it closed.
                Avisar(c, ABN_FULLSCREENAPP, 1);
                Assert.False(c.TopMost);
                Avisar(c, ABN_FULLSCREENAPP, 0);
                Assert.True(c.TopMost);
                Assert.Equal(25, c.Top);
                // La otra barra se va: el aviso devuelve la cinta al borde.
                Pedir(Otra, BarraApp.ABM_REMOVE, 0, 0, 0);
                // The strip asks the shell again and moves up to 0.
                Avisar(c, ABN_POSCHANGED, 0);
                Assert.Equal(0, c.Top);
            });
        }
        finally { Pedir(Otra, BarraApp.ABM_REMOVE, 0, 0, 0); }
    }
}
