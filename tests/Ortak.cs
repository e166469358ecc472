using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The program keeps one open database (Db) for the whole process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RestoranSiparis.Tests
{
    internal static class Ortak
    {
        /// <summary>Connects the program to a fresh copy of the sample database; the shipped file is never touched.</summary>
        public static string Kopya()
        {
            var tr = new CultureInfo("tr-TR");
            Thread.CurrentThread.CurrentCulture = tr;
            Thread.CurrentThread.CurrentUICulture = tr;
            Ui.DurumYaz = _ => { };
            var yol = Path.Combine(Path.GetTempPath(), "RestoranSiparis-" + Guid.NewGuid().ToString("N") + ".accdb");
            File.Copy(Db.VarsayilanYoluBul(), yol);
            Assert.True(Db.Baglan(yol, out var hata), hata);
            return yol;
        }

        public static IEnumerable<Control> Hepsi(Control kok) =>
            kok.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Hepsi(c)));

        public static T Bul<T>(Control kok, Func<T, bool> kosul = null) where T : Control =>
            Hepsi(kok).OfType<T>().First(c => kosul == null || kosul(c));

        public static Button Dugme(Control kok, string metin) => Bul<Button>(kok, b => b.Text == metin);

        /// <summary>Answers the next file dialog with the given file, as a user would.</summary>
        public static void DosyaSec(string dosya)
        {
            var t = new System.Windows.Forms.Timer { Interval = 200 };
            t.Tick += (s, e) =>
            {
                var d = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Text == "Veritabanı dosyasını seçin");
                if (d == null) return;
                t.Stop();
                Hepsi(d).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = dosya;
                Dugme(d, "Open").PerformClick();
            };
            t.Start();
        }
    }
}
