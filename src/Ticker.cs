/*
 * A borderless, topmost tool window hosts a WebView2 that shows the ticker page. The window is
 * sized to a DPI-scaled height and pinned to the chosen edge of the chosen screen. It can also
 * register as a shell appbar so Windows reserves that strip. Ajustes reads settings from a
 * key=value file in roaming AppData, builds the page's query string in Url and writes the file
 * back after the settings dialog saves. VentanaAjustes edits that same Ajustes instance in place;
 * Cinta then saves it, re-places the strip and reloads the page. Shell notifications reach WndProc
 * as a registered window message, and the appbar is removed on hide and on close.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DecisionDesk.Comun;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Win32;

namespace DecisionDeskTicker
{
    /// <summary>Decision Desk Ticker: cinta informativa de mercados pegada a un borde de la pantalla. Carga la página del ticker en una
    /// ventana sin bordes y «reserva» esa franja a Windows, igual que la barra de tareas: las ventanas maximizadas no la tapan.</summary>
    internal static class Txt
    {
        public const string Nombre = "Decision Desk Ticker";
        /// <summary>
        /// Any UI language other than Spanish selects English, so T returns its second argument
        /// everywhere except on Spanish systems.
        /// </summary>
        public static readonly bool EN = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName != "es";
        public static string T(string es, string en) { return EN ? en : es; }
    }

    internal class Ajustes
    {
        private const string Run = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// Grupos and Nombres are parallel by index: the keys are what the file stores and Url
        /// sends, while Nombres only label the checkboxes in the dialog.
        /// </summary>
        public static readonly string[] Grupos = { "indices", "eeuu", "espana", "europa", "materias", "divisas", "cripto" };
        public static readonly string[] Nombres = Txt.EN
            ? new[] { "Indices", "US stocks", "IBEX stocks", "European stocks", "Commodities", "Major currencies", "Cryptocurrencies" }
            : new[] { "Índices", "Acciones EE. UU.", "Acciones IBEX", "Acciones Europa", "Materias primas", "Divisas principales", "Criptomonedas" };

        /// <summary>
        /// Height in 96-dpi pixels; AltoPx scales it to the screen, and Leer and the dialog both
        /// keep it within 16..200.
        /// </summary>
        public int Alto = 40;          /* lógico, sin escalar */
        public bool Arriba = true;
        /// <summary>
        /// Not checked when read; Pantalla and the dialog each treat an out-of-range index on their
        /// own.
        /// </summary>
        public int Monitor;            /* índice en Screen.AllScreens */
        public bool Reservar = true;
        public bool Marca = true;
        public bool Divisas = true;
        public List<string> Elegidos = new List<string>(Grupos);
        public string Direccion = "https://markets.example/ticker/";

        private static string Carpeta
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Txt.Nombre); }
        }
        private static string Archivo { get { return Path.Combine(Carpeta, "ajustes.txt"); } }

        public static Ajustes Leer()
        {
            // Starts from the defaults, so a missing file, an unreadable file or any exception
            // while parsing still yields usable settings, possibly partly filled.
            Ajustes a = new Ajustes();
            try
            {
                if (!File.Exists(Archivo)) return a;
                foreach (string linea in File.ReadAllLines(Archivo))
                {
                    // Lines without '=' are skipped, which includes the '#' header that Guardar
                    // writes.
                    int i = linea.IndexOf('=');
                    if (i < 0) continue;
                    string clave = linea.Substring(0, i).Trim(), valor = linea.Substring(i + 1).Trim();
                    int n;
                    if (clave == "alto" && int.TryParse(valor, out n)) a.Alto = Math.Max(16, Math.Min(200, n));
                    else if (clave == "posicion") a.Arriba = (valor != "abajo");
                    else if (clave == "monitor" && int.TryParse(valor, out n)) a.Monitor = n;
                    else if (clave == "reservar") a.Reservar = (valor != "0");
                    else if (clave == "marca") a.Marca = (valor != "0");
                    else if (clave == "divisas") a.Divisas = (valor != "0");
                    else if (clave == "grupos")
                        a.Elegidos = valor.Split(',').Select(x => x.Trim()).Where(x => Grupos.Contains(x)).ToList();
                    else if (clave == "direccion" && valor.StartsWith("https://")) a.Direccion = valor;
                }
            }
            catch { }
            return a;
        }

        /// <summary>
        /// Writes every field in the exact form Leer parses, so a save followed by a read returns
        /// the same values (Alto already clamped).
        /// </summary>
        public void Guardar()
        {
            Directory.CreateDirectory(Carpeta);
            File.WriteAllLines(Archivo, new[] {
                "# " + Txt.Nombre + " - ajustes (se cambian desde el icono junto al reloj > Ajustes)",
                "alto=" + Alto, "posicion=" + (Arriba ? "arriba" : "abajo"), "monitor=" + Monitor,
                "reservar=" + (Reservar ? 1 : 0), "marca=" + (Marca ? 1 : 0), "divisas=" + (Divisas ? 1 : 0),
                "grupos=" + string.Join(",", Elegidos), "direccion=" + Direccion
            });
        }

        /// <summary>La url con todo lo elegido: el modo sólo y los mercados.</summary>
        public string Url()
        {
            // With Marca true, Divisas false and Elegidos {indices, cripto}, this yields Direccion
            // + "?solo=1&marca=1&divisas=0&grupos=indices,cripto".
            return Direccion + "?solo=1&marca=" + (Marca ? 1 : 0) + "&divisas=" + (Divisas ? 1 : 0) + "&grupos=" + string.Join(",", Elegidos);
        }

        /// <summary>Arranque con Windows (clave Run del registro).</summary>
        public static bool AlIniciar
        {
            get
            {
                // True only when the per-user Run key exists and holds a value under the app name.
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Run))
                    return k != null && k.GetValue(Txt.Nombre) != null;
            }
            set
            {
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Run))
                {
                    // The quotes keep an executable path containing spaces as one command. Removal
                    // passes false, so a missing value does not throw.
                    if (value) k.SetValue(Txt.Nombre, "\"" + Application.ExecutablePath + "\"");
                    else k.DeleteValue(Txt.Nombre, false);
                }
            }
        }
    }

    internal class Cinta : Form
    {
        private Ajustes aj;
        private WebView2 web;
        private NotifyIcon icono;
        private ContextMenuStrip menu;
        /// <summary>
        /// Id of the registered callback message, meaningful only while registrada is true.
        /// </summary>
        private int mensajeBarra;
        /// <summary>
        /// Tracks whether ABM_NEW has been sent, so Colocar registers once and Quitar removes only
        /// a live registration.
        /// </summary>
        private bool registrada;
        private bool ajustesAlAbrir;

        public Cinta(bool abrirAjustes)
        {
            // Kept until OnLoad, because the dialog opens only after the WebView is ready.
            ajustesAlAbrir = abrirAjustes;
            aj = Ajustes.Leer();

            Text = Txt.Nombre;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            BackColor = Color.FromArgb(3, 11, 26);

            string ico = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "DecisionDesk.ico");
            // Falls back from the .ico beside the executable to the executable's own icon; if both
            // fail Icon stays null and the tray uses SystemIcons.Application.
            if (File.Exists(ico)) Icon = new Icon(ico);
            else try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

            // The same background as the form keeps the strip one colour before the page paints.
            web = new WebView2() { Dock = DockStyle.Fill, DefaultBackgroundColor = BackColor };
            Controls.Add(web);

            menu = new ContextMenuStrip();
            menu.Items.Add(Txt.T("Ajustes…", "Settings…"), null, delegate { AbrirAjustes(); });
            // CoreWebView2 is null until OnLoad finishes initialising it, so Reload does nothing
            // before then.
            menu.Items.Add(Txt.T("Recargar", "Reload"), null, delegate { if (web.CoreWebView2 != null) web.CoreWebView2.Navigate(aj.Url()); });
            menu.Items.Add(Txt.T("Ocultar / mostrar", "Hide / show"), null, delegate { if (Visible) Ocultar(); else Mostrar(); });
            // The uninstall entry appears only when Instalador reports an installation, and the
            // strip closes only when Desinstalar returns true.
            if (Instalador.Instalado(Txt.Nombre))
                menu.Items.Add(Txt.T("Desinstalar…", "Uninstall…"), null, delegate { if (Instalador.Desinstalar(Txt.Nombre)) Close(); });
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(Txt.T("Salir", "Exit"), null, delegate { Close(); });

            icono = new NotifyIcon()
            {
                Icon = Icon != null ? Icon : SystemIcons.Application,
                Text = Txt.Nombre, ContextMenuStrip = menu, Visible = true
            };
            icono.DoubleClick += delegate { AbrirAjustes(); };
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // Together with ShowInTaskbar false, the strip stays out of the taskbar, and
                // clicking it does not take focus from the active window.
                cp.ExStyle |= 0x80 /* WS_EX_TOOLWINDOW: fuera del selector Alt+Tab */ | 0x08000000 /* NOACTIVATE */;
                return cp;
            }
        }

        protected override async void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Placed before the await so the strip occupies its edge while WebView2 is still
            // starting.
            Colocar();
            try
            {
                // The browser profile lives under local AppData, so the executable's folder never
                // has to be writable.
                string carpeta = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Txt.Nombre, "WebView2");
                CoreWebView2Environment entorno = await CoreWebView2Environment.CreateAsync(null, carpeta);
                await web.EnsureCoreWebView2Async(entorno);
                web.CoreWebView2.Settings.AreDefaultContextMenusEnabled = true;
                web.CoreWebView2.ContextMenuRequested += MenuContextual;
                web.CoreWebView2.Settings.AreDevToolsEnabled = false;
                web.CoreWebView2.Settings.IsZoomControlEnabled = false;
                web.CoreWebView2.Settings.IsStatusBarEnabled = false;
                web.CoreWebView2.NewWindowRequested += NuevaVentana;
                web.CoreWebView2.Navigate(aj.Url());
                // Deferred with BeginInvoke so the modal dialog opens after OnLoad returns rather
                // than inside it.
                if (ajustesAlAbrir) BeginInvoke(new Action(AbrirAjustes));
            }
            catch (WebView2RuntimeNotFoundException)
            {
                if (MessageBox.Show(Txt.T("Falta el componente «WebView2» de Microsoft (viene con Windows 10 y 11 actualizados).\n\n¿Abrir la página de descarga de Microsoft?", "Microsoft «WebView2» is missing (it comes with up-to-date Windows 10 and 11).\n\nOpen Microsoft's download page?"),
                    Txt.Nombre, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
                    Abrir("https://developer.microsoft.com/microsoft-edge/webview2/");
                // Without WebView2 the strip has nothing to show, so it closes whether or not the
                // download page was opened.
                Close();
            }
        }

        private static void Abrir(string url)
        {
            Uri destino;
            // Only absolute http or https addresses are passed to the shell; anything else is
            // silently ignored, and a failed launch is swallowed.
            if (!Uri.TryCreate(url, UriKind.Absolute, out destino) || (destino.Scheme != Uri.UriSchemeHttp && destino.Scheme != Uri.UriSchemeHttps)) return;
            try { Process.Start(new ProcessStartInfo(destino.AbsoluteUri) { UseShellExecute = true }); } catch { }
        }

        /// <summary>El botón derecho sobre la página abre el menú propio del icono.</summary>
        private void MenuContextual(object o, CoreWebView2ContextMenuRequestedEventArgs a)
        {
            // Handled suppresses the WebView's own menu; showing the tray menu is deferred until
            // the event handler has returned.
            a.Handled = true;
            BeginInvoke(new Action(() => menu.Show(Cursor.Position)));
        }

        /// <summary>Los enlaces que abrirían otra ventana van al navegador del sistema.</summary>
        private static void NuevaVentana(object o, CoreWebView2NewWindowRequestedEventArgs a)
        {
            // Marking it handled stops WebView2 from opening its own window; the link goes to the
            // system browser through Abrir's scheme check.
            a.Handled = true;
            Abrir(a.Uri);
        }

        private Screen Pantalla()
        {
            Screen[] todas = Screen.AllScreens;
            // An index that no longer exists, such as a disconnected monitor or a negative value,
            // falls back to the primary screen.
            return (aj.Monitor >= 0 && aj.Monitor < todas.Length) ? todas[aj.Monitor] : Screen.PrimaryScreen;
        }

        /// <summary>El alto lógico (píxeles de 96 ppp) llevado a la escala real de la pantalla.</summary>
        private int AltoPx()
        {
            // At 144 dpi a logical height of 40 gives round(40 × 144 / 96) = 60 pixels.
            using (Graphics g = CreateGraphics()) return (int)Math.Round(aj.Alto * g.DpiY / 96.0);
        }

        /// <summary>Coloca la franja en el borde pedido de la pantalla; «reservándola» ante Windows si así se pidió.</summary>
        private void Colocar()
        {
            Rectangle area = Pantalla().Bounds;
            int h = AltoPx();
            // Turning reservation off releases any strip Windows was still keeping free.
            if (registrada && !aj.Reservar) Quitar();
            if (!aj.Reservar)
            {
                // Unreserved, the strip simply covers the edge. For example, on a 1080-high screen
                // with h = 60 at the bottom, it spans y 1020..1080.
                Bounds = new Rectangle(area.Left, aj.Arriba ? area.Top : area.Bottom - h, area.Width, h);
                return;
            }
            BarraApp.APPBARDATA d = Datos();
            if (!registrada)
            {
                // Registration uses a named window message so shell notifications can be
                // recognised in WndProc.
                mensajeBarra = BarraApp.RegisterWindowMessage("DecisionDeskTickerBarra");
                d.uCallbackMessage = mensajeBarra;
                BarraApp.SHAppBarMessage(BarraApp.ABM_NEW, ref d);
                registrada = true;
            }
            d.uEdge = aj.Arriba ? BarraApp.ABE_TOP : BarraApp.ABE_BOTTOM;
            d.rc.left = area.Left; d.rc.right = area.Right;
            d.rc.top = area.Top; d.rc.bottom = area.Bottom;
            // Proposes a full-width band of height h along the chosen edge.
            if (aj.Arriba) d.rc.bottom = area.Top + h; else d.rc.top = area.Bottom - h;
            // The shell may move the proposed rectangle to avoid other appbars, such as a taskbar
            // on the same edge.
            BarraApp.SHAppBarMessage(BarraApp.ABM_QUERYPOS, ref d);
            // Rebuilds the far side from the adjusted near side to keep exactly h. For example, at
            // the bottom, if QUERYPOS moves the bottom to 1040, the top becomes 980.
            if (aj.Arriba) d.rc.bottom = d.rc.top + h; else d.rc.top = d.rc.bottom - h;
            BarraApp.SHAppBarMessage(BarraApp.ABM_SETPOS, ref d);
            // The form takes the rectangle that ABM_SETPOS finally granted.
            Bounds = new Rectangle(d.rc.left, d.rc.top, d.rc.right - d.rc.left, d.rc.bottom - d.rc.top);
        }

        private BarraApp.APPBARDATA Datos()
        {
            // cbSize is required by SHAppBarMessage, and reading Handle creates the window if it
            // does not exist yet.
            return new BarraApp.APPBARDATA() { cbSize = Marshal.SizeOf(typeof(BarraApp.APPBARDATA)), hWnd = Handle };
        }

        private void Quitar()
        {
            if (!registrada) return;
            BarraApp.APPBARDATA d = Datos();
            BarraApp.SHAppBarMessage(BarraApp.ABM_REMOVE, ref d);
            registrada = false;
        }

        protected override void WndProc(ref Message m)
        {
            if (registrada && m.Msg == mensajeBarra)
            {
                int aviso = m.WParam.ToInt32();
                // Another appbar changed position, so the strip repeats its query and settles
                // again.
                if (aviso == BarraApp.ABN_POSCHANGED) Colocar();
                else if (aviso == BarraApp.ABN_FULLSCREENAPP)   /* deja de estar encima mientras haya una aplicación a pantalla completa */
                    TopMost = (m.LParam == IntPtr.Zero);
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// The reserved space is released before hiding so Windows does not keep an empty gap.
        /// </summary>
        private void Ocultar() { Quitar(); Hide(); }
        /// <summary>
        /// Shown first, then re-registered and placed, since Ocultar removed the appbar.
        /// </summary>
        private void Mostrar() { Show(); Colocar(); }

        private void AbrirAjustes()
        {
            using (VentanaAjustes v = new VentanaAjustes(aj))
            {
                // Cancel leaves aj untouched, because the dialog copies values into aj only when
                // Save is clicked.
                if (v.ShowDialog() != DialogResult.OK) return;
                aj.Guardar();
                // Saving also brings back a strip that was hidden from the menu.
                if (!Visible) Show();
                Colocar();
                if (web.CoreWebView2 != null) web.CoreWebView2.Navigate(aj.Url());
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Releases the reserved strip and removes the tray icon so neither outlives the
            // process.
            Quitar();
            icono.Visible = false;
            base.OnFormClosing(e);
        }
    }

    internal class VentanaAjustes : Form
    {
        private Ajustes aj;
        private List<CheckBox> grupos = new List<CheckBox>();
        private CheckBox divisas, marca, reservar, iniciar;
        private NumericUpDown alto;
        private RadioButton arriba, abajo;
        private ComboBox monitor;

        /// <summary>
        /// Edits the caller's Ajustes directly; the caller decides whether to save.
        /// </summary>
        public VentanaAjustes(Ajustes a)
        {
            aj = a;
            Text = Txt.Nombre + " · " + Txt.T("Ajustes", "Settings");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            // Topmost so the dialog is not hidden behind the topmost strip; Shown then activates
            // it to take the focus.
            TopMost = true;
            ShowInTaskbar = true;
            Shown += delegate { Activate(); BringToFront(); };
            Font = new Font("Segoe UI", 9.5f);
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(14);

            FlowLayoutPanel col = new FlowLayoutPanel() { FlowDirection = FlowDirection.TopDown, AutoSize = true, WrapContents = false, Dock = DockStyle.Fill };
            Controls.Add(col);

            col.Controls.Add(Titulo(Txt.T("Mercados que se ven", "Markets shown")));
            TableLayoutPanel rejilla = new TableLayoutPanel() { ColumnCount = 2, AutoSize = true };
            for (int i = 0; i < Ajustes.Grupos.Length; i++)
            {
                // Tag holds the group key that Aplicar collects; the two-column grid fills row by
                // row.
                CheckBox c = new CheckBox() { Text = Ajustes.Nombres[i], Checked = aj.Elegidos.Contains(Ajustes.Grupos[i]),
                    AutoSize = true, Tag = Ajustes.Grupos[i], Margin = new Padding(3, 2, 24, 2) };
                grupos.Add(c);
                rejilla.Controls.Add(c);
            }
            col.Controls.Add(rejilla);
            divisas = Casilla(Txt.T("Alternar con los tipos de cambio (16 pares con banderas)", "Alternate with exchange rates (16 pairs with flags)"), aj.Divisas);
            col.Controls.Add(divisas);
            marca = Casilla(Txt.T("Mostrar «Decision Desk» y la hora de Madrid", "Show «Decision Desk» and Madrid time"), aj.Marca);
            col.Controls.Add(marca);

            col.Controls.Add(Titulo(Txt.T("Tamaño y posición", "Size and position")));
            FlowLayoutPanel fila = new FlowLayoutPanel() { AutoSize = true, WrapContents = false };
            fila.Controls.Add(new Label() { Text = Txt.T("Alto (px):", "Height (px):"), AutoSize = true, Margin = new Padding(3, 6, 3, 3) });
            // The range matches Leer's clamp, so the stored height is always a valid Value.
            alto = new NumericUpDown() { Minimum = 16, Maximum = 200, Increment = 2, Value = aj.Alto, Width = 60 };
            fila.Controls.Add(alto);
            arriba = new RadioButton() { Text = Txt.T("Arriba", "Top"), Checked = aj.Arriba, AutoSize = true, Margin = new Padding(20, 5, 3, 3) };
            abajo = new RadioButton() { Text = Txt.T("Abajo", "Bottom"), Checked = !aj.Arriba, AutoSize = true, Margin = new Padding(6, 5, 3, 3) };
            fila.Controls.Add(arriba);
            fila.Controls.Add(abajo);
            col.Controls.Add(fila);

            fila = new FlowLayoutPanel() { AutoSize = true, WrapContents = false };
            fila.Controls.Add(new Label() { Text = Txt.T("Pantalla:", "Screen:"), AutoSize = true, Margin = new Padding(3, 6, 3, 3) });
            monitor = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };
            Screen[] pantallas = Screen.AllScreens;
            for (int i = 0; i < pantallas.Length; i++)
                monitor.Items.Add(Txt.T("Pantalla ", "Screen ") + (i + 1) + (pantallas[i].Primary ? Txt.T(" (principal)", " (primary)") : "") + " · " + pantallas[i].Bounds.Width + "×" + pantallas[i].Bounds.Height);
            // A stored index that is out of range shows the first screen, and Aplicar then stores
            // that index.
            monitor.SelectedIndex = (aj.Monitor >= 0 && aj.Monitor < pantallas.Length) ? aj.Monitor : 0;
            fila.Controls.Add(monitor);
            col.Controls.Add(fila);

            reservar = Casilla(Txt.T("Reservar la franja (las ventanas maximizadas no la tapan)", "Reserve the strip (maximised windows won't cover it)"), aj.Reservar);
            col.Controls.Add(reservar);
            iniciar = Casilla(Txt.T("Abrir el ticker al iniciar Windows", "Open the ticker when Windows starts"), Ajustes.AlIniciar);
            col.Controls.Add(iniciar);

            // Right-to-left flow puts Cancel at the far right with Save to its left.
            fila = new FlowLayoutPanel() { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Margin = new Padding(0, 14, 0, 0), Width = 420 };
            Button aceptar = new Button() { Text = Txt.T("Guardar", "Save"), DialogResult = DialogResult.OK, AutoSize = true };
            Button cancelar = new Button() { Text = Txt.T("Cancelar", "Cancel"), DialogResult = DialogResult.Cancel, AutoSize = true };
            fila.Controls.Add(cancelar);
            fila.Controls.Add(aceptar);
            col.Controls.Add(fila);
            AcceptButton = aceptar; CancelButton = cancelar;
            // The Click handler copies values into aj before the OK DialogResult closes the
            // dialog.
            aceptar.Click += delegate { Aplicar(); };
        }

        private static Label Titulo(string t)
        {
            return new Label() { Text = t, AutoSize = true, Font = new Font("Segoe UI", 10.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(5, 42, 100), Margin = new Padding(0, 10, 0, 4) };
        }

        private static CheckBox Casilla(string t, bool si)
        {
            return new CheckBox() { Text = t, Checked = si, AutoSize = true, Margin = new Padding(3, 4, 3, 2) };
        }

        private void Aplicar()
        {
            // Group order follows Grupos, not the order of clicking, and unchecking everything
            // leaves an empty list.
            aj.Elegidos = grupos.Where(c => c.Checked).Select(c => (string)c.Tag).ToList();
            aj.Divisas = divisas.Checked;
            aj.Marca = marca.Checked;
            aj.Alto = (int)alto.Value;
            aj.Arriba = arriba.Checked;
            aj.Monitor = monitor.SelectedIndex;
            aj.Reservar = reservar.Checked;
            // A registry failure is swallowed, so the other choices still take effect.
            try { Ajustes.AlIniciar = iniciar.Checked; } catch { }
        }
    }
}
