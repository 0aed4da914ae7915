/*
 * Installs a Premiere Pro panel for the current user by unpacking gzip-compressed embedded
 * resources into the Adobe CEP extensions folder under the roaming application data folder. Main
 * drives everything through message boxes: an existing folder can be reinstalled, uninstalled or
 * left alone. After unpacking, it checks and, with consent, sets the PlayerDebugMode registry
 * values for CSXS 11 and 12. Any exception becomes an error box and exit code 1.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

internal static class Setup
{
  const string Title = "SilenceCut pour Premiere Pro";
  const string Id = "com.silencecut.premiere";

  [STAThread]
  static int Main(string[] args)
  {
    Application.EnableVisualStyles();
    try
    {
      // Exactly two arguments with "/extract" first only unpack into the given folder, made
      // absolute, with no prompts and no registry changes.
      if (args.Length == 2 && args[0] == "/extract") { Extract(Path.GetFullPath(args[1])); return 0; }
      string target = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Adobe", "CEP", "extensions", Id);
      if (Directory.Exists(target))
      {
        var choice = Ask("SilenceCut est déjà installé.\n\nOui : réinstaller / mettre à jour\nNon : désinstaller\nAnnuler : ne rien faire", MessageBoxButtons.YesNoCancel);
        if (choice == DialogResult.Cancel) return 0;
        // The recursive delete removes the whole extension folder, including files the installer
        // did not write.
        if (choice == DialogResult.No) { Directory.Delete(target, true); Info("SilenceCut a été désinstallé."); return 0; }
      }
      else if (Ask("Installer SilenceCut pour l'utilisateur actuel ?", MessageBoxButtons.YesNo) != DialogResult.Yes) return 0;
      Cursor.Current = Cursors.WaitCursor;
      Extract(target);
      // A false result means the user declined, which adds a warning to the final message.
      bool debugModeOn = EnableUnsignedExtensions();
      Cursor.Current = Cursors.Default;
      Info("Installation terminée.\n\nRedémarrez Premiere Pro, puis ouvrez :\nFenêtre > Extensions > SilenceCut" + (debugModeOn ? "" : "\n\nAttention : sans le mode développeur Adobe, le panneau n'apparaîtra pas."));
      return 0;
    }
    catch (Exception x)
    { MessageBox.Show("Échec : " + x.Message + "\n\nFermez Premiere Pro puis relancez l'installateur.", Title, MessageBoxButtons.OK, MessageBoxIcon.Error); return 1; }
  }

  static void Extract(string target)
  {
    foreach (string name in Assembly.GetExecutingAssembly().GetManifestResourceNames())
    {
      // A '/' in a resource name becomes a subfolder, so "js/main.js" lands in target\js\main.js;
      // existing files are overwritten and others are left in place.
      string output = Path.Combine(target, name.Replace('/', Path.DirectorySeparatorChar));
      Directory.CreateDirectory(Path.GetDirectoryName(output));
      using (Stream input = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
      using (GZipStream gz = new GZipStream(input, CompressionMode.Decompress))
      using (FileStream file = File.Create(output)) gz.CopyTo(file);
    }
  }

  static bool EnableUnsignedExtensions()
  {
    int[] versions = { 11, 12 };
    bool missing = false;
    foreach (int v in versions)
      using (RegistryKey k = Registry.CurrentUser.OpenSubKey("Software\\Adobe\\CSXS." + v))
        if (k == null || Convert.ToString(k.GetValue("PlayerDebugMode")) != "1") missing = true;
    if (!missing) return true;
    if (Ask("Ce panneau n'est pas signé. Pour l'afficher, il faut activer le mode développeur Adobe.\n\nCe réglage autorise Premiere à charger TOUTE extension non signée de votre compte.\n\nL'activer ?", MessageBoxButtons.YesNo) != DialogResult.Yes) return false;
    // Both versions are written again, even one that was already set.
    foreach (int v in versions)
      using (RegistryKey k = Registry.CurrentUser.CreateSubKey("Software\\Adobe\\CSXS." + v))
        k.SetValue("PlayerDebugMode", "1", RegistryValueKind.String);
    return true;
  }

  static DialogResult Ask(string text, MessageBoxButtons buttons) { return MessageBox.Show(text, Title, buttons, MessageBoxIcon.Question); }
  static void Info(string text) { MessageBox.Show(text, Title, MessageBoxButtons.OK, MessageBoxIcon.Information); }
}
