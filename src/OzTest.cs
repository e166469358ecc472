/*
 * Runs a fixed scenario of reads, writes, rejection checks, deletions and stored queries against
 * the connected database, and records each check as a pass or failure line in one shared log.
 * Calistir resets the log and counters, runs Senaryo, logs any escaping exception as one more
 * failure, then writes the report and turns the failure count into the exit code. Kontrol is the
 * only place that counts and logs. Beklenen turns an action that should throw into its translated
 * error text. Senaryo depends on its order: the order created in step 2 is reused by the delivery,
 * deletion and FK checks, and only step 8 removes it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RestoranSiparis
{
    /// <summary>
    /// Öz test: --oztest ile açılır, bir KOPYA üstünde çalışır, oluşturduğu
    /// test verisini kendi temizler.
    /// Çıkış kodu: 0 tam, 10 hata.
    /// </summary>
    internal static class OzTest
    {
        /// <summary>
        /// Shared by every helper and created only in Calistir, so calling Yaz or Kontrol before
        /// Calistir fails with a NullReferenceException.
        /// </summary>
        private static StringBuilder _log;
        /// <summary>
        /// Pass and failure counters, reset to zero at the start of each Calistir run.
        /// </summary>
        private static int _basari, _hata;

        private static void Yaz(string s) { _log.AppendLine(s); }

        /// <summary>
        /// Adds the arrow and detail only when ayrinti is non-empty, so Kontrol("X", false) logs
        /// just "[HATA ] X".
        /// </summary>
        private static void Kontrol(string ad, bool sonuc, string ayrinti = "")
        {
            // Every check lands in exactly one of the two counters, so their sum is the number of
            // checks that ran.
            if (sonuc) _basari++; else _hata++;
            Yaz((sonuc ? "[TAMAM] " : "[HATA ] ") + ad + (!string.IsNullOrEmpty(ayrinti) ? "  →  " + ayrinti : ""));
        }

        /// <summary>Hata vermesi beklenen işlemi çalıştırır; hata vermediyse null, verdiyse Türkçe hata metnini döndürür.</summary>
        private static string Beklenen(Action yapilacak)
        {
            // The meaning is inverted for callers: null says the action went through, and the
            // caller scores that as a failure.
            try { yapilacak(); return null; }            // null = çarpmadı (KÖTÜ)
            catch (Exception ex) { return Hatalar.Turkce(ex); }
        }

        /// <summary>
        /// The argument is the report file path. The return value is the process exit code that
        /// Program passes on.
        /// </summary>
        public static int Calistir(string rapor)
        {
            _log = new StringBuilder();
            _basari = _hata = 0;
            // The header records when the test ran and which database file and provider it used.
            Yaz(string.Format("Öz test · {0:dd.MM.yyyy HH:mm:ss} · {1} · {2}", DateTime.Now, Db.DbPath, Db.Provider));
            Yaz("");

            // An exception here stops the rest of the scenario, including the cleanup in step 8.
            // It still counts as one failure, so the run returns 10.
            try { Senaryo(); }
            catch (Exception ex) { Kontrol("Beklenmeyen istisna", false, ex.ToString()); }

            Yaz("");
            Yaz(string.Format("Sonuç: {0} başarılı, {1} hatalı.", _basari, _hata));
            // Passing true writes a UTF-8 byte order mark so the Turkish characters in the report
            // read correctly.
            System.IO.File.WriteAllText(rapor, _log.ToString(), new UTF8Encoding(true));
            // A single failed check is enough to return 10.
            return _hata == 0 ? 0 : 10;
        }

        // ------------------------------------------------------------------
        // Senaryo
        // ------------------------------------------------------------------
        private static void Senaryo()
        {
            // ---- 1. Okumalar
            foreach (var t in new[] { "RESTORAN", "RESTORAN_TELEFON", "MENU_URUNU", "MUSTERI",
                                      "MUSTERI_TELEFON", "KURYE", "SIPARIS", "SIPARIS_DETAY" })
                Kontrol(t + " okunuyor", true, Db.Say("SELECT COUNT(*) FROM [" + t + "]") + " satır");

            // The check passes only when OtomatikSayiMi reports false for SiparisNo.
            Kontrol("SiparisNo OtomatikSayı değil (MAX+1 kullanılacak)",
                    !Db.OtomatikSayiMi("SIPARIS", "SiparisNo"));

            // Passes only if the list returns at least one order. The detail shows the first row's
            // ToplamTutar, or nothing when the list is empty.
            var listeli = Db.Sorgu(Islemler.SiparisListeSql);
            Kontrol("Sipariş listesi + türetilmiş toplam", listeli.Rows.Count > 0,
                    string.Format("{0} sipariş, ilk toplam {1}", listeli.Rows.Count,
                                  listeli.Rows.Count > 0 ? listeli.Rows[0]["ToplamTutar"] : null));

            // ---- 2. Yazma: sipariş oluşturma (test verisi: 2 kalem)
            int musteri = Convert.ToInt32(Db.Tekil("SELECT MIN(MusteriID) FROM MUSTERI"));
            // Picks the restaurant with the most menu items, which gives Take(2) below the best
            // chance of finding two products.
            int restoran = Convert.ToInt32(Db.Tekil(
                "SELECT TOP 1 RestoranNo FROM MENU_URUNU GROUP BY RestoranNo ORDER BY COUNT(*) DESC"));
            var urunler = Db.Sorgu("SELECT UrunNo, Fiyat FROM MENU_URUNU WHERE RestoranNo = ? ORDER BY UrunNo", restoran);
            // Quantities come from the index: the first product gets 2 and the second gets 3.
            var kalemler = urunler.Rows.Cast<DataRow>().Take(2)
                .Select((r, i) => (UrunNo: Convert.ToInt32(r["UrunNo"]), Miktar: i + 2)).ToList();
            // Uses the same Take(2) over the same ordered rows, so it matches kalemler. With
            // prices 10 and 20 the expected total is 10×2 + 20×3 = 80.
            decimal beklenenToplam = urunler.Rows.Cast<DataRow>().Take(2)
                .Select((r, i) => Convert.ToDecimal(r["Fiyat"]) * (i + 2)).Sum();

            // These baselines are compared again in step 8 to confirm the test left no rows
            // behind.
            int siparisOnce = Db.Say("SELECT COUNT(*) FROM SIPARIS");
            int detayOnce = Db.Say("SELECT COUNT(*) FROM SIPARIS_DETAY");
            // The new order number feeds every later step that touches SIPARIS.
            int no = Islemler.SiparisOlustur(musteri, restoran, kalemler);
            Kontrol("Sipariş oluşturuldu",
                    Db.Say("SELECT COUNT(*) FROM SIPARIS") == siparisOnce + 1 &&
                    Db.Say("SELECT COUNT(*) FROM SIPARIS_DETAY") == detayOnce + kalemler.Count,
                    string.Format("SiparisNo={0}, {1} detay satırı", no, kalemler.Count));

            // Rows[0] throws if the order cannot be read back, which aborts the scenario.
            var yeni = Db.Sorgu("SELECT * FROM SIPARIS WHERE SiparisNo = ?", no).Rows[0];
            Kontrol("Yeni sipariş: durum Hazırlanıyor, kurye NULL",
                    Convert.ToString(yeni["TeslimatDurumu"]) == Durum.Hazirlaniyor && yeni["KuryeID"] is DBNull);
            // Compares decimals exactly, so any rounding in ToplamTutar shows up as a failure.
            Kontrol("Türetilmiş toplam = Σ Miktar × Fiyat", Islemler.ToplamTutar(no) == beklenenToplam,
                    string.Format("{0:N2} ₺ (beklenen {1:N2} ₺)", Islemler.ToplamTutar(no), beklenenToplam));

            // Başka restoranın ürünü reddedilmeli (her sipariş tek restoran)
            object yabanci = Db.Tekil("SELECT TOP 1 UrunNo FROM MENU_URUNU WHERE RestoranNo <> ?", restoran);
            // Taken just before the rejected attempt, so the check also proves that no order row
            // is left over when a mixed basket fails.
            int siparisSimdi = Db.Say("SELECT COUNT(*) FROM SIPARIS");
            // Mixes one valid product with one from another restaurant, so only the one-restaurant
            // rule can cause the rejection.
            string reddedilen = Beklenen(() => Islemler.SiparisOlustur(musteri, restoran,
                new List<(int, int)> { (kalemler[0].UrunNo, 1), (Convert.ToInt32(yabanci), 1) }));
            Kontrol("Başka restoranın ürünü reddedildi",
                    reddedilen != null && Db.Say("SELECT COUNT(*) FROM SIPARIS") == siparisSimdi, reddedilen);

            // Boş sepet reddedilmeli
            string bos = Beklenen(() => Islemler.SiparisOlustur(musteri, restoran, new List<(int, int)>()));
            // Only requires that some exception is thrown. The detail shows its translated text.
            Kontrol("Boş sepet reddedildi", bos != null, bos);

            // ---- 3. Yazma: teslimat (Yolda → Teslim Edildi, otomatik zaman)
            int kurye = Convert.ToInt32(Db.Tekil("SELECT MIN(KuryeID) FROM KURYE"));

            // Kuryesiz "Yolda" olmamalı
            string kuryesiz = Beklenen(() => Islemler.TeslimatGuncelle(no, null, Durum.Yolda));
            // A Yolda status with a null courier must throw.
            Kontrol("Kuryesiz 'Yolda' reddedildi", kuryesiz != null, kuryesiz);

            // Not wrapped in Beklenen, so if this throws the scenario stops and Calistir logs it
            // as an unexpected exception.
            Islemler.TeslimatGuncelle(no, kurye, Durum.Yolda);
            var yolda = Db.Sorgu("SELECT KuryeID, TeslimatDurumu, TeslimatTarihi FROM SIPARIS WHERE SiparisNo = ?", no).Rows[0];
            // While Yolda, the delivery date must still be empty. It is filled only on delivery.
            Kontrol("Kurye atandı, durum Yolda, teslim tarihi boş",
                    Convert.ToInt32(yolda["KuryeID"]) == kurye &&
                    Convert.ToString(yolda["TeslimatDurumu"]) == Durum.Yolda && yolda["TeslimatTarihi"] is DBNull);

            // The test passes no date or time, so the check below proves that TeslimatGuncelle
            // stamps them itself.
            Islemler.TeslimatGuncelle(no, kurye, Durum.TeslimEdildi);
            var teslim = Db.Sorgu("SELECT TeslimatDurumu, TeslimatTarihi, TeslimatSaati FROM SIPARIS WHERE SiparisNo = ?", no).Rows[0];
            Kontrol("Teslim Edildi: tarih-saat otomatik yazıldı",
                    Convert.ToString(teslim["TeslimatDurumu"]) == Durum.TeslimEdildi &&
                    !(teslim["TeslimatTarihi"] is DBNull) && !(teslim["TeslimatSaati"] is DBNull),
                    string.Format("{0:dd.MM.yyyy} {1:HH:mm:ss}", teslim["TeslimatTarihi"], teslim["TeslimatSaati"]));

            // ---- 4. Silme zincirleri: kullanılan üst kayıt DEĞİL silinmeli
            string siparisliMusteri = Beklenen(() => Islemler.Sil("MUSTERI", "MusteriID", musteri, "MUSTERI_TELEFON"));
            // The test order belongs to this customer, the smallest MusteriID, so the
            // application-level delete must refuse.
            Kontrol("Siparişi olan müşteri silinemedi (uygulama kontrolü)", siparisliMusteri != null, siparisliMusteri);

            // Koruma uygulama kontrolünü atlayan doğrudan silmeyle de sınanır
            string siparisliMusteriDogrudan = Beklenen(() => Db.Calistir("DELETE FROM MUSTERI WHERE MusteriID = ?", musteri));
            // A raw DELETE skips Islemler. The check passes only if the statement throws and the
            // customer row still exists.
            Kontrol("Siparişi olan müşteri silinemedi (Access FK hatası çevirisi)",
                    siparisliMusteriDogrudan != null && Db.Say("SELECT COUNT(*) FROM MUSTERI WHERE MusteriID = ?", musteri) == 1, siparisliMusteriDogrudan);

            // This restaurant has menu items and now an order, so the raw delete must be refused.
            string siparisliRestoran = Beklenen(() => Db.Calistir("DELETE FROM RESTORAN WHERE RestoranNo = ?", restoran));
            Kontrol("Menüsü olan restoran silinemedi (Access FK hatası)", siparisliRestoran != null, siparisliRestoran);

            // This courier was set on the test order in step 3.
            string kuryeliKurye = Beklenen(() => Islemler.Sil("KURYE", "KuryeID", kurye));
            Kontrol("Siparişe atanmış kurye silinemedi", kuryeliKurye != null, kuryeliKurye);

            // This product appears in the test order's detail rows.
            string urunlu = Beklenen(() => Islemler.Sil("MENU_URUNU", "UrunNo", kalemler[0].UrunNo));
            Kontrol("Siparişte geçen ürün silinemedi", urunlu != null, urunlu);

            // FK hatası ÇEVRİLEREK gelmeli
            string fkli = Beklenen(() => Db.Calistir(
                "INSERT INTO SIPARIS_DETAY (SiparisNo, UrunNo, Miktar) VALUES (?, ?, ?)", no, 999999, 1));
            // Any exception passes this check. 999999 is used as a product number that does not
            // exist.
            Kontrol("Olmayan ürünle detay eklenemedi (FK)", fkli != null, fkli);

            // ---- 5. Telefon ekle/sil çifti, iki tablo için de
            Islemler.TelefonEkle("MUSTERI_TELEFON", "MusteriID", musteri, "0555 999 0000");
            // This phone is added to the customer that owns the test order and is removed again
            // below.
            Kontrol("Müşteri telefonu eklendi", Islemler.Telefonlar("MUSTERI_TELEFON", "MusteriID", musteri).Contains("0555 999 0000"));
            // A second identical add through Islemler must throw.
            string cift = Beklenen(() => Islemler.TelefonEkle("MUSTERI_TELEFON", "MusteriID", musteri, "0555 999 0000"));
            Kontrol("Aynı telefon iki kez eklenemedi", cift != null, cift);
            // The same duplicate through a raw INSERT checks the database key rather than the
            // application check.
            string ciftDogrudan = Beklenen(() => Db.Calistir(
                "INSERT INTO MUSTERI_TELEFON (MusteriID, Telefon) VALUES (?, ?)", musteri, "0555 999 0000"));
            Kontrol("Aynı telefon (Access PK hatası çevirisi)", ciftDogrudan != null, ciftDogrudan);
            // Removes the phone so the customer's phones return to how they were before the test.
            Islemler.TelefonSil("MUSTERI_TELEFON", "MusteriID", musteri, "0555 999 0000");
            Kontrol("Müşteri telefonu silindi", !Islemler.Telefonlar("MUSTERI_TELEFON", "MusteriID", musteri).Contains("0555 999 0000"));

            // Only absence after the delete is checked. The add itself is not verified on its own.
            Islemler.TelefonEkle("RESTORAN_TELEFON", "RestoranNo", restoran, "0555 999 0000");
            Islemler.TelefonSil("RESTORAN_TELEFON", "RestoranNo", restoran, "0555 999 0000");
            Kontrol("Restoran telefonu eklendi ve silindi",
                    !Islemler.Telefonlar("RESTORAN_TELEFON", "RestoranNo", restoran).Contains("0555 999 0000"));

            // ---- 6. Ekle/sil çiftleri DÖRT tablo da — silince satır sayısı geri gelmeli
            int m = Islemler.Kaydet("MUSTERI", "MusteriID", null, new List<KeyValuePair<string, object>>
            {
                new KeyValuePair<string, object>("Ad", "Deneme"), new KeyValuePair<string, object>("Soyad", "Kullanıcı"),
                new KeyValuePair<string, object>("Adres", null)
            });
            // This phone gives the later Sil a child row to remove together with the customer.
            Islemler.TelefonEkle("MUSTERI_TELEFON", "MusteriID", m, "0500 000 0001");
            // Passing m instead of null updates the same row. The check reads Soyad back to
            // confirm it.
            Islemler.Kaydet("MUSTERI", "MusteriID", m, new List<KeyValuePair<string, object>>
            {
                new KeyValuePair<string, object>("Ad", "Deneme"), new KeyValuePair<string, object>("Soyad", "Güncel"),
                new KeyValuePair<string, object>("Adres", "İzmit / Kocaeli")
            });
            Kontrol("Müşteri eklendi ve güncellendi",
                    Convert.ToString(Db.Tekil("SELECT Soyad FROM MUSTERI WHERE MusteriID = ?", m)) == "Güncel",
                    "MusteriID=" + m);
            // SilmeEngeli returns null when nothing blocks the delete.
            Kontrol("Siparişi olmayan müşteri için silme engeli yok", Islemler.SilmeEngeli("MUSTERI", m) == null);
            // The extra table argument makes Sil remove the customer's phone rows too, which the
            // next check confirms.
            Islemler.Sil("MUSTERI", "MusteriID", m, "MUSTERI_TELEFON");
            Kontrol("Müşteri telefonlarıyla birlikte silindi",
                    Db.Say("SELECT COUNT(*) FROM MUSTERI WHERE MusteriID = ?", m) == 0 &&
                    Db.Say("SELECT COUNT(*) FROM MUSTERI_TELEFON WHERE MusteriID = ?", m) == 0);

            // MENU_URUNU: CURRENCY parametresi de burada sınanıyor
            int u = Islemler.Kaydet("MENU_URUNU", "UrunNo", null, new List<KeyValuePair<string, object>>
            {
                new KeyValuePair<string, object>("UrunAdi", "Deneme Künefe"), new KeyValuePair<string, object>("Kategori", "Tatlı"),
                new KeyValuePair<string, object>("Fiyat", 123.45m), new KeyValuePair<string, object>("RestoranNo", restoran)
            });
            // Compares the stored price exactly with 123.45m, so any loss of precision in the
            // currency parameter shows up here.
            Kontrol("Para alanı (CURRENCY) doğru yazıldı",
                    Convert.ToDecimal(Db.Tekil("SELECT Fiyat FROM MENU_URUNU WHERE UrunNo = ?", u)) == 123.45m);
            // This product never appears in an order, so the delete must succeed where the earlier
            // one was refused.
            Islemler.Sil("MENU_URUNU", "UrunNo", u);
            Kontrol("Hiç sipariş edilmemiş ürün silindi", Db.Say("SELECT COUNT(*) FROM MENU_URUNU WHERE UrunNo = ?", u) == 0);

            int k = Islemler.Kaydet("KURYE", "KuryeID", null, new List<KeyValuePair<string, object>>
            {
                new KeyValuePair<string, object>("Ad", "Test"), new KeyValuePair<string, object>("Soyad", "Kurye"),
                new KeyValuePair<string, object>("Telefon", "0555 000 1111"), new KeyValuePair<string, object>("AracTuru", "Bisiklet")
            });
            // The new courier has no orders, so deleting it must succeed.
            Islemler.Sil("KURYE", "KuryeID", k);
            Kontrol("Kurye eklendi ve silindi", Db.Say("SELECT COUNT(*) FROM KURYE WHERE KuryeID = ?", k) == 0);

            int yeniRestoran = Islemler.Kaydet("RESTORAN", "RestoranNo", null, new List<KeyValuePair<string, object>>
            {
                new KeyValuePair<string, object>("RestoranAdi", "Deneme Lokantası"), new KeyValuePair<string, object>("Adres", null)
            });
            // The phone gives the restaurant a child row, and Sil is told to remove it with the
            // restaurant.
            Islemler.TelefonEkle("RESTORAN_TELEFON", "RestoranNo", yeniRestoran, "0262 000 0000");
            Islemler.Sil("RESTORAN", "RestoranNo", yeniRestoran, "RESTORAN_TELEFON");
            // Only the restaurant row is counted. The phone removal is not checked separately.
            Kontrol("Boş restoran telefonuyla birlikte silindi", Db.Say("SELECT COUNT(*) FROM RESTORAN WHERE RestoranNo = ?", yeniRestoran) == 0);

            // ---- 7. Hazır sorgular çalıştırılır
            var sorgular = SorguKaynagi.Yukle();
            // When DosyaYolu is null, the log says the queries came from the built-in set.
            Yaz("       Sorgu kaynağı: " + (SorguKaynagi.DosyaYolu ?? "gömülü"));
            foreach (var hs in sorgular)
            {
                // satir stays -1 only when the query failed, and in that case the error text is
                // shown instead.
                string hata = null; int satir = -1;
                // Each stored query text goes through Temizle before it runs.
                try { satir = Db.Sorgu(SorguKaynagi.Temizle(hs.Metin)).Rows.Count; }
                catch (Exception ex) { hata = Hatalar.Turkce(ex); }
                Kontrol("Sorgu: " + hs.Baslik, hata == null, hata ?? string.Format("{0} satır", satir));
            }

            // ---- 8. Temizlik: oluşturulan test verisi silinir, satır sayıları geri gelir
            Islemler.SiparisSil(no);
            // Removes the order created in step 2 along with its detail rows.
            Kontrol("Sipariş detaylarıyla silindi",
                    Db.Say("SELECT COUNT(*) FROM SIPARIS WHERE SiparisNo = ?", no) == 0 &&
                    Db.Say("SELECT COUNT(*) FROM SIPARIS_DETAY WHERE SiparisNo = ?", no) == 0);
            // Compares with the counts taken before the order was created, so any row left by a
            // rejected attempt would make this fail.
            Kontrol("Satır sayıları başlangıçtaki hâline döndü",
                    Db.Say("SELECT COUNT(*) FROM SIPARIS") == siparisOnce &&
                    Db.Say("SELECT COUNT(*) FROM SIPARIS_DETAY") == detayOnce);
        }
    }
}
