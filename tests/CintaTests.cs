/*
 * Runs the whole program and checks the strip's placement, menu actions and settings dialog
 * against the screen, the registry and the settings file. Answers to dialogs are queued before the
 * step that opens them and are given by a timer once the form shows. Menu items are clicked by
 * their text in the current language. The page control's Text holds the last address navigated,
 * and each navigation writes "Navigate <address>" to standard error.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DecisionDeskTicker;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Win32;
using Xunit;
using static Banco;

public class CintaTests
{
    public CintaTests() { Limpiar(); }

    [Fact]
    public void Arranque_muestra_la_pagina_en_el_borde_y_con_ajustes_el_dialogo()
    {
        bool dialogo = false;
        // Queued before start, so it cancels the dialog that /ajustes opens; the steps run only
        // after that dialog closes, so dialogo is already true.
        Ajustar(v => dialogo = true, false);
        Arrancar(c =>
        {
            Rectangle area = Screen.PrimaryScreen.Bounds;
            // Default settings: the primary screen's top edge, full width, and 40 scaled by DPI.
            Assert.Equal(new Rectangle(area.Left, area.Top, area.Width, AltoPx(c, 40)), c.Bounds);
            Assert.True(c.TopMost);
            Assert.Equal(FormBorderStyle.None, c.FormBorderStyle);
            Assert.Equal(new Ajustes().Url(), Campo<WebView2>(c, "web").Text);
            Assert.True(dialogo);
        }, "/ajustes");
    }

    [Fact]
    public void Guardar_en_el_dialogo_escribe_coloca_recarga_y_arranca_con_Windows()
    {
        Arrancar(c =>
        {
            // Queued first: the menu click opens the dialog modally and returns only after the
            // timer has saved it.
            Ajustar(v =>
            {
                Campo<NumericUpDown>(v, "alto").Value = 60;
                Campo<RadioButton>(v, "abajo").Checked = true;
                Campo<CheckBox>(v, "reservar").Checked = false;
                Campo<CheckBox>(v, "iniciar").Checked = true;
                // The first box is "indices", the first default group.
                Campo<System.Collections.Generic.List<CheckBox>>(v, "grupos")[0].Checked = false;
            }, true);
            Elegir(c, "Ajustes…", "Settings…");
            Ajustes a = Ajustes.Leer();
            Assert.Equal(60, a.Alto);
            Assert.False(a.Arriba);
            Assert.False(a.Reservar);
            Assert.DoesNotContain("indices", a.Elegidos);
            Rectangle area = Screen.PrimaryScreen.Bounds;
            Assert.Equal(new Rectangle(area.Left, area.Bottom - AltoPx(c, 60), area.Width, AltoPx(c, 60)), c.Bounds);
            // Sin reservar, la franja de arriba que tenía queda libre.
            Assert.Equal(0, Pedir(0x7002, BarraApp.ABM_QUERYPOS, BarraApp.ABE_TOP, 0, 10).top);
            Assert.Equal(a.Url(), Campo<WebView2>(c, "web").Text);
            // Checking iniciar writes the quoted executable path under Run.
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Run))
                Assert.Equal("\"" + Application.ExecutablePath + "\"", k.GetValue(Txt.Nombre));

            // Guardar también devuelve la cinta oculta; sin la casilla se quita el arranque.
            Elegir(c, "Ocultar / mostrar", "Hide / show");
            // Unchecking removes the start with Windows, so AlIniciar turns false.
            Ajustar(v => Campo<CheckBox>(v, "iniciar").Checked = false, true);
            Elegir(c, "Ajustes…", "Settings…");
            Assert.True(c.Visible);
            Assert.False(Ajustes.AlIniciar);
        });
    }

    [Fact]
    public void Cancelar_en_el_dialogo_no_cambia_nada()
    {
        Arrancar(c =>
        {
            Rectangle antes = c.Bounds;
            Ajustar(v =>
            {
                Campo<NumericUpDown>(v, "alto").Value = 60;
                Campo<RadioButton>(v, "abajo").Checked = true;
                Campo<CheckBox>(v, "iniciar").Checked = true;
            }, false);
            Elegir(c, "Ajustes…", "Settings…");
            // aj holds the strip's live settings; Cancel leaves the defaults and writes no file.
            Assert.Equal(40, Campo<Ajustes>(c, "aj").Alto);
            Assert.True(Campo<Ajustes>(c, "aj").Arriba);
            Assert.Equal(antes, c.Bounds);
            Assert.False(File.Exists(Archivo));
            Assert.False(Ajustes.AlIniciar);
        });
    }

    [Fact]
    public void Clic_derecho_en_la_pagina_abre_el_menu()
    {
        Arrancar(c =>
        {
            // OnMouseUp is protected, so a right-button release is sent by reflection; the control
            // raises ContextMenuRequested from it.
            typeof(Control).GetMethod("OnMouseUp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(Campo<WebView2>(c, "web"), new object[] { new MouseEventArgs(MouseButtons.Right, 1, 10, 10, 0) });
            // El menú se abre con BeginInvoke.
            for (int i = 0; i < 10; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
            ContextMenuStrip menu = Campo<ContextMenuStrip>(c, "menu");
            Assert.True(menu.Visible);
            menu.Close();
        });
    }

    [Fact]
    public void Recargar_navega_otra_vez_y_Salir_quita_el_icono()
    {
        // Error output is swapped only after start, so just the reload's navigation is captured;
        // finally restores it even when an assert fails.
        TextWriter error = Console.Error;
        StringWriter escrito = new StringWriter();
        Cinta cinta = null;
        try
        {
            Arrancar(c =>
            {
                cinta = c;
                Console.SetError(escrito);
                Elegir(c, "Recargar", "Reload");
                Assert.Equal("Navigate " + new Ajustes().Url(), escrito.ToString().Trim());
                Elegir(c, "Salir", "Exit");
            });
        }
        finally { Console.SetError(error); }
        // After exit the tray icon is hidden and the form is disposed.
        Assert.True(cinta.IsDisposed);
        Assert.False(Campo<NotifyIcon>(cinta, "icono").Visible);
    }

    [Fact]
    public void Sin_WebView2_ofrece_la_descarga_y_cierra()
    {
        // A folder that does not exist makes environment creation throw
        // WebView2RuntimeNotFoundException; answering No declines the download offer.
        Environment.SetEnvironmentVariable("WEBVIEW2_BROWSER_EXECUTABLE_FOLDER", Path.Combine(Path.GetTempPath(), "no-hay-webview2"));
        Responder(DialogResult.No);
        // Los pasos sólo se dan sobre una cinta que sigue abierta.
        try { Arrancar(c => Assert.True(false, "La cinta sigue abierta")); }
        finally { Environment.SetEnvironmentVariable("WEBVIEW2_BROWSER_EXECUTABLE_FOLDER", null); }
    }
}
