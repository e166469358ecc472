/*
 * Sets the Turkish culture, visual styles, a UI exception handler and the screen scale, then runs
 * either the self-test or the normal window. With --oztest it needs an explicit .accdb path and
 * returns the OzTest code, or 2 when no path is given and 3 when the connection fails. Otherwise
 * it loops until a database connects, asking the user for a file whenever none is found or opening
 * fails, and returns 1 if the user cancels.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace RestoranSiparis
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            // The tr-TR culture governs how dates and numbers are formatted and parsed on this
            // thread.
            var culture = new CultureInfo("tr-TR");
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Only exceptions on the UI thread reach this handler.
            Application.ThreadException += (s, e) => Ui.Hata(e.Exception);

            // Ekran ölçeği: formlar bu orana göre çizilir.
            using (var g = Graphics.FromHwnd(IntPtr.Zero)) Ui.ScaleFactor = g.DpiX / 96f;

            // Öz test: bir KOPYA üstünde çalışır, oluşturduğu test verisini kendi temizler.
            // Hatada pencere değil, süreç çıkış kodu döner.
            string ekranKlasoru = GetArgValue("--ekran-goruntusu");
            // GetArgValue is a local function declared at the end of Main. It can be called here
            // because local functions may be used before their declaration.
            string oz = GetArgValue("--oztest");
            // The database is the first argument ending in .accdb, in any case and at any
            // position.
            string acilacak = args.FirstOrDefault(a => a.EndsWith(".accdb", StringComparison.OrdinalIgnoreCase));
            if (oz != null)
            {
                if (acilacak == null)
                {
                    Console.Error.WriteLine("--oztest için veritabanı KOPYASININ yolu açıkça verilmeli.");
                    return 2;
                }
                if (!Db.Baglan(Path.GetFullPath(acilacak), out string baglantiHata))
                {
                    // On a failed connection the error text goes into the report file instead of a
                    // window.
                    File.WriteAllText(oz, "BAĞLANTI HATASI: " + baglantiHata);
                    return 3;
                }
                return OzTest.Calistir(oz);
            }

            // An explicit path wins. Otherwise the default search runs, and it may return null.
            string yol = acilacak != null ? Path.GetFullPath(acilacak) : Db.VarsayilanYoluBul();
            while (true)
            {
                if (yol == null) // Bulunamazsa: seçtir
                {
                    using (var dlg = new OpenFileDialog
                    {
                        Filter = "Access veritabanı (*.accdb)|*.accdb",
                        Title = "RestoranSiparis.accdb dosyasını seçin"
                    })
                    {
                        // Cancelling the file dialog ends the program with exit code 1.
                        if (dlg.ShowDialog() != DialogResult.OK) return 1;
                        yol = dlg.FileName;
                    }
                }

                if (Db.Baglan(yol, out string hata)) break;
                if (MessageBox.Show(hata + "\n\nBaşka bir dosya seçmek ister misiniz?",
                        "Veritabanı açılamadı", MessageBoxButtons.YesNo, MessageBoxIcon.Error) != DialogResult.Yes)
                    return 1;
                // Clearing the path makes the next pass of the loop show the file dialog.
                yol = null;
            }

            var form = new AnaForm();
            // Hooked to Shown so the screenshot is taken once the form is visible.
            if (ekranKlasoru != null) form.Shown += (s, e) => EkranGoruntusu.Al(form, ekranKlasoru);
            Application.Run(form);
            return 0;

            // Returns the argument after the flag, matched in any case. It returns null when the
            // flag is missing or comes last, so ["--oztest", "r.txt"] yields "r.txt".
            string GetArgValue(string ad)
            {
                int i = Array.FindIndex(args, a => string.Equals(a, ad, StringComparison.OrdinalIgnoreCase));
                if (i < 0 || i + 1 >= args.Length) return null;
                return args[i + 1];
            }
        }
    }
}
