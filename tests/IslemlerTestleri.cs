/*
 * Exercises Islemler, the Turkish translation of database errors and SorguKaynagi's script parsing
 * directly, without the form. Every data test starts with Ortak.Kopya, so figures such as six
 * orders, 7 as the next order number and the prices used rest on that database's rows. Rejections
 * are read through Hata, which catches any exception and turns it into Hatalar.Turkce's message,
 * so the assertions compare the text a user would see rather than exception types.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace RestoranSiparis.Tests
{
    public class IslemlerTestleri
    {
        /// <summary>
        /// Field and value pairs in the order Islemler.Kaydet receives them; a null value stands
        /// for an empty field such as Adres.
        /// </summary>
        private static List<KeyValuePair<string, object>> Alanlar(params (string, object)[] a) =>
            a.Select(x => new KeyValuePair<string, object>(x.Item1, x.Item2)).ToList();

        /// <summary>
        /// ThrowsAny also accepts derived exceptions, and it fails the test if nothing is thrown.
        /// </summary>
        private static string Hata(Action a) => Hatalar.Turkce(Assert.ThrowsAny<Exception>(a));

        [Fact]
        public void MusteriEklenirGuncellenirVeTelefonAlir()
        {
            Ortak.Kopya();
            // A null key inserts and returns the new number; the next call passes that number and
            // updates the same row.
            int no = Islemler.Kaydet("MUSTERI", "MusteriID", null, Alanlar(("Ad", "Deniz"), ("Soyad", "Arslan"), ("Adres", null)));
            Islemler.Kaydet("MUSTERI", "MusteriID", no, Alanlar(("Ad", "Deniz"), ("Soyad", "Güneş"), ("Adres", "İzmit")));
            Islemler.TelefonEkle("MUSTERI_TELEFON", "MusteriID", no, "  0555 777 8899 ");

            Assert.Equal("Güneş", Db.Tekil("SELECT Soyad FROM MUSTERI WHERE MusteriID = ?", no));
            Assert.Equal(new[] { "0555 777 8899" }, Islemler.Telefonlar("MUSTERI_TELEFON", "MusteriID", no));
            // Updating a key that does not exist (999) gives the not-found message instead of
            // silently changing nothing.
            Assert.Equal("Kayıt bulunamadı; başka biri silmiş olabilir.",
                Hata(() => Islemler.Kaydet("MUSTERI", "MusteriID", 999, Alanlar(("Ad", "X"), ("Soyad", "Y"), ("Adres", null)))));
        }

        [Fact]
        public void TelefonEklemeRetleri()
        {
            Ortak.Kopya();
            Assert.Equal("Telefon numarası girin.", Hata(() => Islemler.TelefonEkle("MUSTERI_TELEFON", "MusteriID", 1, "   ")));
            // "0555 101 2030 40" is 16 characters, one over the limit of 15.
            Assert.StartsWith("Telefon en fazla 15", Hata(() => Islemler.TelefonEkle("MUSTERI_TELEFON", "MusteriID", 1, "0555 101 2030 40")));
            Assert.StartsWith("Telefon yalnız rakam", Hata(() => Islemler.TelefonEkle("MUSTERI_TELEFON", "MusteriID", 1, "0555-ABC")));
            // Customer 1 already has this number, so adding it again is refused.
            Assert.Equal("Bu telefon zaten kayıtlı.", Hata(() => Islemler.TelefonEkle("MUSTERI_TELEFON", "MusteriID", 1, "0555 101 2030")));
            // The same number under another owner is allowed.
            Islemler.TelefonEkle("MUSTERI_TELEFON", "MusteriID", 2, "0555 101 2030");
        }

        [Fact]
        public void SiparisOlusturulurTeslimEdilirVeSilinir()
        {
            Ortak.Kopya();
            // Product 1 appears twice and is merged into one line of 2, so the total is 2 × 180 +
            // 2 × 75 = 510.
            int no = Islemler.SiparisOlustur(2, 1, new List<(int, int)> { (1, 1), (3, 2), (1, 1) });
            Assert.Equal(7, no);
            Assert.Equal(2 * 180m + 2 * 75m, Islemler.ToplamTutar(no));
            // Say reads the first value as a number, here the merged line's quantity.
            Assert.Equal(2, Db.Say("SELECT Miktar FROM SIPARIS_DETAY WHERE SiparisNo = ? AND UrunNo = 1", no));

            Assert.Equal("\"Yolda\" durumu için önce bir kurye atanmalı.", Hata(() => Islemler.TeslimatGuncelle(no, null, Durum.Yolda)));
            Islemler.TeslimatGuncelle(no, 2, Durum.Yolda);
            Islemler.TeslimatGuncelle(no, 2, Durum.TeslimEdildi, new DateTime(2024, 3, 6, 20, 15, 30));
            // A second "Teslim Edildi" keeps the first delivery time.
            Islemler.TeslimatGuncelle(no, 2, Durum.TeslimEdildi, new DateTime(2024, 3, 7, 9, 0, 0));
            var s = Db.Sorgu("SELECT KuryeID, TeslimatDurumu, TeslimatTarihi, TeslimatSaati FROM SIPARIS WHERE SiparisNo = ?", no).Rows[0];
            Assert.Equal(2, Convert.ToInt32(s["KuryeID"]));
            // Date and time are stored apart: the time sits on 30 December 1899, the zero day of
            // OLE Automation dates.
            Assert.Equal(new DateTime(2024, 3, 6), s["TeslimatTarihi"]);
            Assert.Equal(new DateTime(1899, 12, 30, 20, 15, 30), s["TeslimatSaati"]);
            // Back to "Hazırlanıyor": the delivery time is cleared.
            Islemler.TeslimatGuncelle(no, null, Durum.Hazirlaniyor);
            Assert.Equal(0, Db.Say("SELECT COUNT(*) FROM SIPARIS WHERE SiparisNo = ? AND TeslimatTarihi IS NOT NULL", no));

            Islemler.SiparisSil(no);
            Assert.Equal(0, Db.Say("SELECT COUNT(*) FROM SIPARIS_DETAY WHERE SiparisNo = ?", no));
            Assert.Equal("Sipariş bulunamadı.", Hata(() => Islemler.SiparisSil(no)));
        }

        [Fact]
        public void HesaplananTutarHerSatirdaKurusunuKorur()
        {
            Ortak.Kopya();
            // The new order's whole total is listed first, order 6 (210,50 + 2 × 60,00) after it.
            int no = Islemler.SiparisOlustur(2, 1, new List<(int, int)> { (1, 1) });
            var toplam = Db.Sorgu(Islemler.SiparisListeSql).Rows.Cast<DataRow>()
                .ToDictionary(r => Convert.ToInt32(r["SiparisNo"]), r => r["ToplamTutar"]);
            Assert.Equal(180m, toplam[no]);
            Assert.Equal(330.50m, toplam[6]);
        }

        [Fact]
        public void SiparisOlusturmaRetleriHicbirSeyYazmaz()
        {
            Ortak.Kopya();
            Assert.Equal("Sepet boş: en az bir ürün ekleyin.", Hata(() => Islemler.SiparisOlustur(1, 1, new List<(int, int)>())));
            // A zero quantity is refused even when a valid line comes before it.
            Assert.Equal("Miktar en az 1 olmalı.", Hata(() => Islemler.SiparisOlustur(1, 1, new List<(int, int)> { (1, 2), (1, 0) })));
            Assert.Equal("Müşteri bulunamadı.", Hata(() => Islemler.SiparisOlustur(99, 1, new List<(int, int)> { (1, 1) })));
            Assert.Equal("Restoran bulunamadı.", Hata(() => Islemler.SiparisOlustur(1, 99, new List<(int, int)> { (1, 1) })));
            // Product 5 belongs to restaurant 2 (the interface test orders it there), so
            // restaurant 1 refuses it.
            Assert.StartsWith("5 numaralı ürün seçilen restorana ait değil.",
                Hata(() => Islemler.SiparisOlustur(1, 1, new List<(int, int)> { (1, 1), (5, 1) })));
            // Status values are matched exactly: the lower-case "yolda" is not accepted.
            Assert.Equal("Geçersiz teslimat durumu.", Hata(() => Islemler.TeslimatGuncelle(1, 1, "yolda")));
            // Still six orders: none of the refused calls wrote anything.
            Assert.Equal(6, Db.Say("SELECT COUNT(*) FROM SIPARIS"));
        }

        [Fact]
        public void BagliKayitlarSilmeyiEngeller()
        {
            Ortak.Kopya();
            // SilmeEngeli returns the reason as text, or null when nothing blocks the delete
            // (courier 3).
            Assert.StartsWith("Bu restoran silinemez: menüsünde 4 ürün ve 2 siparişi var.", Islemler.SilmeEngeli("RESTORAN", 1));
            Assert.StartsWith("Bu ürün 1 siparişte geçiyor", Islemler.SilmeEngeli("MENU_URUNU", 1));
            Assert.Equal("Siparişi olan müşteri silinemez: bu müşterinin 2 siparişi var.", Islemler.SilmeEngeli("MUSTERI", 1));
            Assert.StartsWith("Bu kurye 2 siparişe atanmış", Islemler.SilmeEngeli("KURYE", 1));
            Assert.Null(Islemler.SilmeEngeli("KURYE", 3));

            Assert.StartsWith("Siparişi olan müşteri", Hata(() => Islemler.Sil("MUSTERI", "MusteriID", 1, "MUSTERI_TELEFON")));
            // Past the check, the database itself refuses, and the phones deleted first come back.
            Assert.Equal("Bu kayıt silinemez veya değiştirilemez: başka bir tabloda ona bağlı kayıtlar var (referans bütünlüğü).",
                Hata(() => Islemler.Sil("MUSTERI", "MusteriID", 1, "MUSTERI_TELEFON", onKontrol: false)));
            Assert.Equal(2, Islemler.Telefonlar("MUSTERI_TELEFON", "MusteriID", 1).Count);

            Islemler.Sil("KURYE", "KuryeID", 3);
            Assert.Equal(0, Db.Say("SELECT COUNT(*) FROM KURYE WHERE KuryeID = 3"));
        }

        [Fact]
        public void VeritabaniRetleriTurkceAnlatilir()
        {
            Ortak.Kopya();
            // One case each for a missing related record, a duplicate key, an empty required field
            // (named with the table's display name) and a syntax error.
            Assert.Equal("Kayıt eklenemedi: ilişkili tabloda karşılığı olan bir kayıt seçilmelidir (yabancı anahtar).",
                Hata(() => Db.Calistir("INSERT INTO MUSTERI_TELEFON (MusteriID, Telefon) VALUES (?, ?)", 99, "0555")));
            Assert.Equal("Bu değer zaten kayıtlı; aynı anahtar (veya aynı telefon) iki kez girilemez.",
                Hata(() => Db.Calistir("INSERT INTO KURYE (KuryeID, Ad, Soyad) VALUES (?, ?, ?)", 1, "A", "B")));
            Assert.Equal("Zorunlu bir alan boş bırakıldı (Müşteriler (MUSTERI)).",
                Hata(() => Db.Calistir("INSERT INTO MUSTERI (Ad, Soyad) VALUES (?, ?)", "Ad", null)));
            Assert.StartsWith("SQL sözdizimi hatası:", Hata(() => Db.Sorgu("SELEC * FROM KURYE")));
        }

        [Fact]
        public void SorguBetigiAyristirilir()
        {
            // The block comment and the comment-only chunk produce no query, and neither does the
            // UPDATE. The ';' inside quotes does not split the SELECT, and the "[S1]" comment
            // gives the title up to its own ';'.
            var sorgular = SorguKaynagi.Ayristir(
                "/* başlık */\n-- [S1] Restoranların adları ve adresleri; ada göre\nSELECT RestoranAdi FROM RESTORAN WHERE RestoranAdi <> 'a;b';\n\n" +
                "-- yalnız yorum\n\nUPDATE KURYE SET Ad = 'x';\nSELECT COUNT(*) FROM KURYE -- sayı\n").ToList();

            Assert.Equal(new[] { "S1 · Restoranların adları ve adresleri", "Sorgu 2" }, sorgular.Select(s => s.Baslik));
            Assert.Equal("SELECT RestoranAdi FROM RESTORAN WHERE RestoranAdi <> 'a;b'", SorguKaynagi.Temizle(sorgular[0].Metin));
            // Temizle drops the trailing "-- sayı" comment, and the query is titled "Sorgu 2" as
            // the second one kept.
            Assert.Equal("SELECT COUNT(*) FROM KURYE", SorguKaynagi.Temizle(sorgular[1].Metin));
        }
    }
}
