using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DecisionDesk.Comun
{
    /// <summary>
    /// The per-user installation of any Decision Desk program, by its name: whether it is
    /// installed, and its removal.
    /// </summary>
    public static class Instalador
    {
        private const string Run = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string Desinstalacion = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";
        /// <summary>Spanish texts on a Spanish UI, English otherwise, as the programs choose them.</summary>
        private static readonly bool EN = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName != "es";

        /// <summary>True when the uninstall entry that the installation leaves for Windows exists.</summary>
        public static bool Instalado(string nombre)
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Desinstalacion + nombre))
                return k != null;
        }

        /// <summary>
        /// After the user confirms, removes the start with Windows, the uninstall entry and, once
        /// this process has ended, the installation folder. False when the user declines.
        /// </summary>
        public static bool Desinstalar(string nombre)
        {
            if (MessageBox.Show(EN ? "Uninstall " + nombre + " from this computer?" : "¿Desinstalar " + nombre + " de este equipo?",
                nombre, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return false;
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Run, true))
                if (k != null) k.DeleteValue(nombre, false);
            string carpeta = null;
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Desinstalacion + nombre))
                if (k != null) carpeta = k.GetValue("InstallLocation") as string;
            Registry.CurrentUser.DeleteSubKeyTree(Desinstalacion + nombre, false);
            // El ejecutable en marcha está en esa carpeta: cmd espera a que el proceso termine y la borra.
            if (!string.IsNullOrEmpty(carpeta))
                try
                {
                    Process.Start(new ProcessStartInfo("cmd.exe", "/c timeout /t 3 /nobreak >nul & rmdir /s /q \"" + carpeta + "\"")
                        { WindowStyle = ProcessWindowStyle.Hidden, CreateNoWindow = true, UseShellExecute = false });
                }
                catch { }
            return true;
        }
    }
}
