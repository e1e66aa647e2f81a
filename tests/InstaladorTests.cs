/*
 * Checks that Uninstall appears in the menu only when an uninstall entry exists, does nothing on
 * No, and on Yes removes the entry and the start with Windows and closes the strip.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DecisionDesk.Comun;
using DecisionDeskTicker;
using Microsoft.Win32;
using Xunit;
using static Banco;

public class InstaladorTests
{
    public InstaladorTests() { Limpiar(); }

    private static bool Ofrece(Cinta c)
    {
        return Campo<ContextMenuStrip>(c, "menu").Items.Cast<ToolStripItem>().Any(i => i.Text == Txt.T("Desinstalar…", "Uninstall…"));
    }

    [Fact]
    public void Sin_registro_de_instalacion_no_ofrece_desinstalar()
    {
        Arrancar(c => Assert.False(Ofrece(c)));
    }

    [Fact]
    public void Desinstalar_con_No_no_cambia_nada_y_con_Si_quita_el_registro_y_cierra()
    {
        // InstallLocation points to a temp path, so the delayed folder removal on Yes aims only
        // there.
        using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Desinstalacion))
            k.SetValue("InstallLocation", Path.Combine(Path.GetTempPath(), "ticker-instalado"));
        // Set so that its removal can be checked.
        Ajustes.AlIniciar = true;
        Cinta cinta = null;
        Arrancar(c =>
        {
            cinta = c;
            Assert.True(Ofrece(c));
            Responder(DialogResult.No);
            Elegir(c, "Desinstalar…", "Uninstall…");
            // On No, the strip, the entry and the start with Windows all remain.
            Assert.False(c.IsDisposed);
            Assert.True(Instalador.Instalado(Txt.Nombre));
            Assert.True(Ajustes.AlIniciar);

            Responder(DialogResult.Yes);
            Elegir(c, "Desinstalar…", "Uninstall…");
        });
        Assert.True(cinta.IsDisposed);
        Assert.False(Instalador.Instalado(Txt.Nombre));
        Assert.False(Ajustes.AlIniciar);
    }
}
