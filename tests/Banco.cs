using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DecisionDeskTicker;
using Microsoft.Win32;

/// <summary>
/// Starts the program as its users do and drives it: a settings folder of its own, no start with
/// Windows nor installation record, and dialogs answered by the test.
/// </summary>
internal static class Banco
{
    public const string Run = @"Software\Microsoft\Windows\CurrentVersion\Run";
    public const string Desinstalacion = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + Txt.Nombre;
    private static readonly string carpeta = Path.Combine(Path.GetTempPath(), "ticker-pruebas-" + Guid.NewGuid().ToString("N"));
    private static readonly List<KeyValuePair<Func<Form, bool>, Action<Form>>> respuestas = new List<KeyValuePair<Func<Form, bool>, Action<Form>>>();

    /// <summary>Called by each test class's constructor.</summary>
    public static void Limpiar()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", carpeta);
        if (File.Exists(Archivo)) File.Delete(Archivo);
        using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Run)) k.DeleteValue(Txt.Nombre, false);
        Registry.CurrentUser.DeleteSubKeyTree(Desinstalacion, false);
    }

    public static string Archivo
    {
        get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Txt.Nombre, "ajustes.txt"); }
    }

    public static void Escribir(params string[] lineas)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Archivo));
        File.WriteAllLines(Archivo, lineas);
    }

    /// <summary>
    /// Runs Programa.Main with args on a thread of its own, as a new process would, and, once its
    /// loop runs and no dialog is open, pasos on the strip; then exits it.
    /// </summary>
    public static void Arrancar(Action<Cinta> pasos, params string[] args)
    {
        ExceptionDispatchInfo fallo = null;
        Thread hilo = new Thread(() =>
        {
            // Uno contesta los diálogos; el otro da los pasos una sola vez.
            System.Windows.Forms.Timer dialogos = new System.Windows.Forms.Timer() { Interval = 50 }, t = new System.Windows.Forms.Timer() { Interval = 50 };
            dialogos.Tick += delegate
            {
                foreach (KeyValuePair<Func<Form, bool>, Action<Form>> r in respuestas.ToList())
                {
                    Form v = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && r.Key(x));
                    if (v == null) continue;
                    respuestas.Remove(r);
                    r.Value(v);
                }
            };
            // Dos ticks seguidos sin diálogo: el bucle de un diálogo recién cerrado ya ha terminado.
            int listo = 0;
            t.Tick += delegate
            {
                Cinta c = Application.OpenForms.OfType<Cinta>().FirstOrDefault(x => x.Visible);
                bool libre = c != null && !Application.OpenForms.Cast<Form>().Any(x => x.Visible && !(x is Cinta));
                listo = libre ? listo + 1 : 0;
                if (listo < 2) return;
                t.Stop();
                try { pasos(c); } catch (Exception e) { fallo = ExceptionDispatchInfo.Capture(e); }
                if (!c.IsDisposed) c.Close();
            };
            dialogos.Start(); t.Start();
            try
            {
                typeof(Cinta).Assembly.GetType("DecisionDeskTicker.Programa").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { args });
            }
            catch (Exception e) { fallo = ExceptionDispatchInfo.Capture(e); }
            dialogos.Dispose(); t.Dispose();
        });
        hilo.SetApartmentState(ApartmentState.STA);
        hilo.Start();
        hilo.Join();
        respuestas.Clear();
        if (fallo != null) fallo.Throw();
    }

    /// <summary>Answers the next form that f picks out, as soon as it shows.</summary>
    public static void Responder(Func<Form, bool> f, Action<Form> respuesta)
    {
        respuestas.Add(new KeyValuePair<Func<Form, bool>, Action<Form>>(f, respuesta));
    }

    /// <summary>Answers the next settings dialog: cambios, then Save or Cancel.</summary>
    public static void Ajustar(Action<VentanaAjustes> cambios, bool guardar)
    {
        Responder(v => v is VentanaAjustes, v =>
        {
            cambios((VentanaAjustes)v);
            (guardar ? v.AcceptButton : v.CancelButton).PerformClick();
        });
    }

    public static void Responder(DialogResult r)
    {
        Responder(v => v.GetType().DeclaringType == typeof(MessageBox), v => v.DialogResult = r);
    }

    public static int AltoPx(Cinta c, int alto)
    {
        using (System.Drawing.Graphics g = c.CreateGraphics()) return (int)Math.Round(alto * g.DpiY / 96.0);
    }

    public static T Campo<T>(object o, string nombre)
    {
        return (T)o.GetType().GetField(nombre, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    public static void Elegir(Cinta c, string es, string en)
    {
        Campo<ContextMenuStrip>(c, "menu").Items.Cast<ToolStripItem>().First(i => i.Text == Txt.T(es, en)).PerformClick();
    }

    /// <summary>
    /// Sends the shell a message for a bar of the test's own along the primary screen's width, and
    /// returns the band the shell gave back.
    /// </summary>
    public static BarraApp.RECT Pedir(int hWnd, int mensaje, int borde, int arriba, int abajo)
    {
        BarraApp.APPBARDATA d = new BarraApp.APPBARDATA() { cbSize = Marshal.SizeOf(typeof(BarraApp.APPBARDATA)), hWnd = (IntPtr)hWnd, uEdge = borde };
        d.rc.right = Screen.PrimaryScreen.Bounds.Width; d.rc.top = arriba; d.rc.bottom = abajo;
        BarraApp.SHAppBarMessage(mensaje, ref d);
        return d.rc;
    }
}
