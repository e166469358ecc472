/*
 * Runs the application's entry point in-process with command-line arguments, then checks its exit
 * codes and report files for the self-test and screenshot modes, with each test using its own
 * database copy or temporary paths.
 */
using System.IO;
using Xunit;

namespace RestoranSiparis.Tests
{
    public class ProgramTestleri
    {
        /// <summary>
        /// Main must take a string array and return int, or this cast fails.
        /// </summary>
        private static int Calistir(params string[] args) =>
            (int)typeof(AnaForm).Assembly.EntryPoint.Invoke(null, new object[] { args });

        [Fact]
        public void OzTestKopyaUzerindeGecer()
        {
            var kopya = Ortak.Kopya();
            var rapor = Path.GetTempFileName();
            Assert.Equal(0, Calistir("--oztest", rapor, kopya));
            Assert.Contains("Sonuç: 43 başarılı, 0 hatalı.", File.ReadAllText(rapor));

            // A product numbered 999999 lets the FK check's insert through: that one check fails
            // and the run goes on to its cleanup.
            Db.Calistir("INSERT INTO MENU_URUNU (UrunNo, UrunAdi, Kategori, Fiyat, RestoranNo) VALUES (?, ?, ?, ?, ?)",
                        999999, "Ayran", "İçecek", 15m, 2);
            // With that product present, exactly one check fails, and the exit code becomes 10
            // instead of 0.
            Assert.Equal(10, Calistir("--oztest", rapor, kopya));
            Assert.Contains("[HATA ] Olmayan ürünle detay eklenemedi (FK)", File.ReadAllText(rapor));
            Assert.Contains("Sonuç: 42 başarılı, 1 hatalı.", File.ReadAllText(rapor));
        }

        [Fact]
        public void OzTestVeritabaniYoksaVeyaAcilamazsaCikisKoduVerir()
        {
            var rapor = Path.GetTempFileName();
            // With no database path given, the run exits with 2; a 4096-byte file of 'x'
            // characters cannot be opened as a database and yields 3.
            Assert.Equal(2, Calistir("--oztest", rapor));
            var bozuk = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".accdb");
            File.WriteAllText(bozuk, new string('x', 4096));
            Assert.Equal(3, Calistir("--oztest", rapor, bozuk));
            Assert.StartsWith("BAĞLANTI HATASI: Veritabanı açılamadı:", File.ReadAllText(rapor));
            Assert.False(Db.Baglan(bozuk + ".yok", out var hata));
            Assert.StartsWith("Veritabanı dosyası bulunamadı:", hata);
        }

        [Fact]
        public void EkranGoruntusuModuSekmeleriHazirlayipHataDosyasiylaBiter()
        {
            var kopya = Ortak.Kopya();
            var klasor = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Here the database path comes before the flag; the run still exits with 0 while
            // leaving a hata.txt that mentions GetWindowRect.
            Assert.Equal(0, Calistir(kopya, "--ekran-goruntusu", klasor));
            Assert.Contains("GetWindowRect", File.ReadAllText(Path.Combine(klasor, "hata.txt")));
        }
    }
}
