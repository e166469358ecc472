/*
 * Data access and helpers for a restaurant ordering program over OLE DB. DbOturum holds one open
 * connection, and optionally one transaction, for a unit of work. Islemler opens a session with a
 * transaction for each write, runs its parameterized statements in order and calls Onayla last, so
 * any exception before that leaves Dispose to roll the work back. Rule violations are thrown as
 * KullaniciHatasi, and Hatalar.Turkce turns those and OleDbException errors into Turkish messages.
 * EkranGoruntusu steps an AnaForm through its tabs and saves each window as a PNG, and Durum lists
 * the delivery status strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace RestoranSiparis
{
    /// <summary>
    /// Bir OLE DB bağlantısı (+ isteğe bağlı işlem) + komut kolaylıkları.
    /// Parametre sırası, gömülü parametreli sorgularımızın '?' sırasıyla birebir aynıdır.
    /// </summary>
    internal sealed class DbOturum : IDisposable
    {
        /// <summary>
        /// Opened in the constructor and disposed in Dispose; every command built by Komut runs on
        /// it.
        /// </summary>
        private readonly OleDbConnection _c;
        /// <summary>
        /// Stays null when no transaction is requested; Komut passes it to each command, so with a
        /// transaction every statement of the session belongs to it.
        /// </summary>
        private readonly OleDbTransaction _tx;
        /// <summary>
        /// Set by Onayla; Dispose reads it to decide whether a rollback is needed.
        /// </summary>
        private bool _onaylandi;

        /// <summary>
        /// The connection is opened right away, so the caller owns an open connection and must
        /// dispose the session, as the using declarations in Islemler do.
        /// </summary>
        public DbOturum(bool transaction = false)
        {
            _c = new OleDbConnection(Db.ConnStr);
            _c.Open();
            if (transaction) _tx = _c.BeginTransaction();
        }

        /// <summary>
        /// Binding the command to _tx is needed because a command on a connection with an open
        /// transaction must name that transaction; args go to Db.ParametreEkle in the same order as
        /// the '?' marks in sql.
        /// </summary>
        private OleDbCommand Komut(string sql, object[] args)
        {
            var k = new OleDbCommand(sql, _c, _tx);
            Db.ParametreEkle(k, args);
            return k;
        }

        /// <summary>
        /// Fills a DataTable through an adapter on the already open connection, so reads see
        /// uncommitted changes made earlier in the same transaction.
        /// </summary>
        public DataTable Sorgu(string sql, params object[] args)
        {
            using var k = Komut(sql, args);
            using var da = new OleDbDataAdapter(k);
            var dt = new DataTable();
            da.Fill(dt);
            return dt;
        }

        /// <summary>
        /// Gives the first column of the first row; DBNull is turned into null so callers can test
        /// with == null or ??, e.g. MAX over an empty table yields null and SonrakiNo returns 1.
        /// </summary>
        public object Tekil(string sql, params object[] args)
        {
            using var k = Komut(sql, args);
            var s = k.ExecuteScalar();
            return s is DBNull ? null : s;
        }

        /// <summary>
        /// Returns the affected row count; Kaydet and SiparisSil treat 0 as a missing record.
        /// </summary>
        public int Calistir(string sql, params object[] args)
        {
            using var k = Komut(sql, args);
            return k.ExecuteNonQuery();
        }

        /// <summary>
        /// A null scalar counts as 0, so a missing value never reaches Convert as null.
        /// </summary>
        public int Say(string sql, params object[] args)
            => Convert.ToInt32(Tekil(sql, args) ?? 0);

        /// <summary>Sonraki numara: MAX+1. Çağıran kendi işlem içinde olmalı.</summary>
        public int SonrakiNo(string tablo, string sutun)
        {
            // Table and column names are placed in brackets in the text because identifiers cannot
            // be parameters; e.g. a current maximum of 7 gives 8, no rows gives 1.
            var s = Tekil($"SELECT MAX([{sutun}]) FROM [{tablo}]");
            return s == null ? 1 : Convert.ToInt32(s) + 1;
        }

        public int SonEklenenNo()
            => Convert.ToInt32(Tekil("SELECT @@IDENTITY"));

        /// <summary>
        /// Must be the last call of a unit of work; without a transaction it only sets the flag.
        /// </summary>
        public void Onayla()
        {
            _tx?.Commit();
            _onaylandi = true;
        }

        /// <summary>
        /// Any exception thrown before Onayla undoes the whole unit of work here; a failing
        /// rollback is swallowed so the connection is still disposed and the original exception
        /// keeps propagating.
        /// </summary>
        public void Dispose()
        {
            if (_tx != null && !_onaylandi)
                try { _tx.Rollback(); } catch { }
            _c.Dispose();
        }
    }

    /// <summary>ACE/Jet ham hata mesajlarını kullanıcı dostu Türkçeye çevirir.</summary>
    internal static class Hatalar
    {
        /// <summary>
        /// Case-insensitive lookup from raw table names to Turkish display names used in messages.
        /// </summary>
        private static readonly Dictionary<string, string> TabloAdlari =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["RESTORAN"] = "Restoranlar",
                ["RESTORAN_TELEFON"] = "Restoran telefonları",
                ["MENU_URUNU"] = "Menü ürünleri",
                ["MUSTERI"] = "Müşteriler",
                ["MUSTERI_TELEFON"] = "Müşteri telefonları",
                ["KURYE"] = "Kuryeler",
                ["SIPARIS"] = "Siparişler",
                ["SIPARIS_DETAY"] = "Sipariş detayları",
            };

        /// <summary>
        /// Takes the first single-quoted text in the message, e.g. 'SIPARIS' becomes "Siparişler
        /// (SIPARIS)"; an unknown quoted name is returned unchanged, and a message with no quotes
        /// gives null.
        /// </summary>
        private static string TabloAdi(string mesaj)
        {
            var m = Regex.Match(mesaj ?? "", @"'([^']+)'");
            if (!m.Success) return null;
            return TabloAdlari.TryGetValue(m.Groups[1].Value, out var ad)
                ? ad + " (" + m.Groups[1].Value + ")"
                : m.Groups[1].Value;
        }

        /// <summary>
        /// True when any fragment appears in s, ignoring case.
        /// </summary>
        private static bool Icerir(string s, params string[] parcalar)
            => parcalar.Any(p => s.IndexOf(p, StringComparison.OrdinalIgnoreCase) >= 0);

        /// <summary>
        /// Each OLE DB error is run through the rules in order and the first match wins, so the
        /// specific rules must stay ahead of the broad "parametre" and "Syntax error" ones; every
        /// rule accepts either a state code or English and Turkish message fragments.
        /// </summary>
        public static string Turkce(Exception ex)
        {
            // Business messages are already meant for the user and pass through unchanged.
            if (ex is KullaniciHatasi) return ex.Message;   // zaten Türkçe ve doğrudan yazıldı

            if (ex is OleDbException ole)
            {
                foreach (OleDbError e in ole.Errors)
                {
                    // Null state or message is replaced by an empty string so the comparisons and
                    // Icerir never see null.
                    var sqlState = e.SQLState ?? "";
                    var msg = e.Message ?? "";
                    var tablo = TabloAdi(msg);

                    if (sqlState == "3200" || Icerir(msg, "includes related records",
                                                      "ilişkili kayıtlar", "ilgili kayıtlar"))
                        return "Bu kayıt silinemez veya değiştirilemez: "
                             + (tablo != null ? tablo + " tablosunda" : "başka bir tabloda")
                             + " ona bağlı kayıtlar var (referans bütünlüğü).";

                    if (sqlState == "3201" || Icerir(msg, "related record is required",
                                                      "ilişkili bir kayıt gerekli", "ilgili bir kayıt gerekli"))
                        return "Kayıt eklenemedi: " + (tablo != null ? tablo + " tablosunda" : "ilişkili tabloda")
                             + " karşılığı olan bir kayıt seçilmelidir (yabancı anahtar).";

                    if (sqlState == "3022" || Icerir(msg, "duplicate values", "yinelenen değer"))
                        return "Bu değer zaten kayıtlı; aynı anahtar (veya aynı telefon) iki kez girilemez.";

                    if (sqlState == "3314" || sqlState == "3162" ||
                        Icerir(msg, "must enter a value", "Null value", "bir değer girmelisiniz"))
                        return "Zorunlu bir alan boş bırakıldı" + (tablo != null ? " (" + tablo + ")" : "") + ".";

                    if (sqlState == "3163" || Icerir(msg, "field is too small", "alan çok küçük"))
                        return "Girilen metin alanın izin verdiği uzunluktan uzun.";

                    if (sqlState == "3315" || Icerir(msg, "zero-length string"))
                        return "Bu alan boş metin kabul etmiyor; bir değer girin.";

                    if (sqlState == "3464" || Icerir(msg, "type mismatch", "tür uyuşmazlığı"))
                        return "Veri türü uyuşmuyor (sayı alanına metin girilmiş olabilir).";

                    // This fragment is broad, so it sits after the specific rules that would also
                    // match such messages.
                    if (Icerir(msg, "No value given", "parametre"))
                        return "Sorgu tanınmayan bir alan adı veya parametre içeriyor:\n" + msg;

                    if (Icerir(msg, "exclusively locked", "already opened exclusively",
                                    "could not lock", "kilitli"))
                        return "Veritabanı başka bir program tarafından kilitlenmiş (Access'te açık olabilir). "
                             + "Access'i kapatıp tekrar deneyin.";

                    if (Icerir(msg, "Syntax error", "sözdizimi"))
                        return "SQL sözdizimi hatası:\n" + msg;
                }
                // Reached when no error in the collection matched any rule.
                return "Veritabanı hatası: " + ole.Message;
            }

            // Other exception types show their own message.
            return ex.Message;
        }
    }

    /// <summary>Forma bağlı iş hatası (boş seçim, mükerrer kayıt…): MessageBox.Show ile gösterilir.</summary>
    internal sealed class KullaniciHatasi : Exception
    {
        /// <summary>
        /// The message is shown to the user as is, through Hatalar.Turkce.
        /// </summary>
        public KullaniciHatasi(string mesaj) : base(mesaj) { }
    }

    /// <summary>Ekran görüntüsü üretme modu.</summary>
    internal static class EkranGoruntusu
    {
        /// <summary>
        /// Renders the window into a device context, including parts covered by other windows when
        /// the flag allows.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool PrintWindow(IntPtr hwnd, IntPtr hdc, uint flags);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hwnd, out RECT r);

        [DllImport("dwmapi.dll")]
        private static extern int DwmGetWindowAttribute(IntPtr hwnd, int attr, out RECT r, int size);

        /// <summary>
        /// Asks PrintWindow for the full composed content of the window.
        /// </summary>
        private const uint PW_RENDERFULLCONTENT = 2;
        /// <summary>
        /// Attribute for the visible frame bounds, which exclude the invisible resize border that
        /// GetWindowRect includes.
        /// </summary>
        private const int DWMWA_EXTENDED_FRAME_BOUNDS = 9;

        /// <summary>
        /// Field order matches the Win32 RECT layout that both native calls fill.
        /// </summary>
        private struct RECT { public int Left, Top, Right, Bottom; }

        /// <summary>
        /// Captures seven screens in a fixed order: tabs found by object use IndexOf, the rest use
        /// fixed indices 0 to 3. Any failure is written to hata.txt in the folder instead of being
        /// thrown, and the form is closed either way.
        /// </summary>
        public static void Al(AnaForm f, string klasor)
        {
            Directory.CreateDirectory(klasor);
            f.WindowState = FormWindowState.Normal;
            f.TopMost = true;   // başka pencerelerin altında kalıp siyah çıkmasın
            try
            {
                Cek(f, klasor, "01-ana-ekran-restoranlar.png", 0, null);
                Cek(f, klasor, "02-siparis-olusturma.png", f.Sekmeler.TabPages.IndexOf(f.YeniSiparis),
                    () => f.YeniSiparis.OrnekSepet());
                Cek(f, klasor, "03-sql-sorgulari.png", f.Sekmeler.TabPages.IndexOf(f.Sql), () => f.Sql.Sec(1));
                Cek(f, klasor, "04-siparisler-teslimat.png", f.Sekmeler.TabPages.IndexOf(f.Siparisler), null);
                Cek(f, klasor, "05-menu-urunleri.png", 1, null);
                Cek(f, klasor, "06-musteriler-telefonlar.png", 2, null);
                Cek(f, klasor, "07-kuryeler.png", 3, null);
            }
            catch (Exception ex)
            {
                File.WriteAllText(Path.Combine(klasor, "hata.txt"), ex.ToString());
            }
            f.Close();
        }

        /// <summary>
        /// Selects the tab, refreshes it, lets the UI settle, runs the optional preparation, then
        /// settles again so the prepared state is painted before the capture.
        /// </summary>
        private static void Cek(AnaForm f, string klasor, string ad, int sekme, Action hazirla)
        {
            f.Sekmeler.SelectedIndex = sekme;
            f.SekmeYenile();
            Bekle();
            hazirla?.Invoke();
            Bekle();
            Kaydet(f, Path.Combine(klasor, ad));
        }

        /// <summary>
        /// About 400 ms in total: ten rounds of processing queued messages, such as paints, and
        /// sleeping 40 ms.
        /// </summary>
        private static void Bekle()
        {
            for (int i = 0; i < 10; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(40); }
        }

        /// <summary>
        /// Renders the whole window rectangle, then crops to the DWM visible bounds moved into
        /// bitmap coordinates; e.g. tam.Left 100 and gorunen.Left 107 give a crop starting at x =
        /// 7. If the DWM call fails, the full bitmap is kept.
        /// </summary>
        private static void Kaydet(Form f, string dosya)
        {
            GetWindowRect(f.Handle, out var tam);
            using (var bmp = new Bitmap(tam.Right - tam.Left, tam.Bottom - tam.Top))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    // The device context must be released before the Graphics is disposed and
                    // before the bitmap is read.
                    IntPtr dc = g.GetHdc();
                    PrintWindow(f.Handle, dc, PW_RENDERFULLCONTENT);
                    g.ReleaseHdc(dc);
                }
                // Intersect keeps the crop inside the bitmap even if the visible bounds reach past
                // it.
                var sinir = new Rectangle(0, 0, bmp.Width, bmp.Height);
                if (DwmGetWindowAttribute(f.Handle, DWMWA_EXTENDED_FRAME_BOUNDS, out var gorunen,
                        Marshal.SizeOf(typeof(RECT))) == 0)
                    sinir = Rectangle.Intersect(sinir,
                        new Rectangle(gorunen.Left - tam.Left, gorunen.Top - tam.Top,
                                      gorunen.Right - gorunen.Left, gorunen.Bottom - gorunen.Top));
                // Copying to 24-bit RGB leaves the saved PNG without an alpha channel.
                using (var kirpik = bmp.Clone(sinir,
                        System.Drawing.Imaging.PixelFormat.Format24bppRgb))
                    kirpik.Save(dosya, System.Drawing.Imaging.ImageFormat.Png);
            }
        }
    }

    /// <summary>SIPARIS.TeslimatDurumu'nda geçerli değerler.</summary>
    internal static class Durum
    {
        /// <summary>
        /// Values must match the stored text exactly, including Turkish letters, because
        /// TeslimatGuncelle checks membership in Hepsi with an exact match.
        /// </summary>
        public const string Hazirlaniyor = "Hazırlanıyor";
        public const string Yolda = "Yolda";
        public const string TeslimEdildi = "Teslim Edildi";
        public const string Iptal = "İptal";
        public static readonly string[] Hepsi = { Hazirlaniyor, Yolda, TeslimEdildi, Iptal };
    }

    /// <summary>
    /// Veri işlemleri: sipariş sorguları, ekleme/güncelleme/silme.
    /// </summary>
    internal static class Islemler
    {
        /// <summary>
        /// The order list: the total comes from a correlated SUM over detail rows at current menu
        /// prices and is NULL for an order with no details. The courier is a LEFT JOIN so orders
        /// without one still appear, while customer and restaurant are inner joins. The nested
        /// parentheses follow the Access rule for several joins.
        /// </summary>
        public const string SiparisListeSql =
            "SELECT S.SiparisNo, S.SiparisTarihi, S.SiparisSaati, " +
            "M.Ad & ' ' & M.Soyad AS Musteri, R.RestoranAdi, " +
            "(SELECT SUM(D.Miktar * U.Fiyat) FROM SIPARIS_DETAY AS D " +
            "INNER JOIN MENU_URUNU AS U ON D.UrunNo = U.UrunNo WHERE D.SiparisNo = S.SiparisNo) AS ToplamTutar, " +
            "S.TeslimatDurumu, S.KuryeID, K.Ad & ' ' & K.Soyad AS Kurye, S.TeslimatTarihi, S.TeslimatSaati " +
            "FROM ((SIPARIS AS S INNER JOIN MUSTERI AS M ON S.MusteriID = M.MusteriID) " +
            "INNER JOIN RESTORAN AS R ON S.RestoranNo = R.RestoranNo) " +
            "LEFT JOIN KURYE AS K ON S.KuryeID = K.KuryeID " +
            "ORDER BY S.SiparisNo DESC";

        /// <summary>
        /// The single '?' is the order number.
        /// </summary>
        public const string SiparisDetaySql =
            "SELECT D.UrunNo, U.UrunAdi, U.Kategori, U.Fiyat, D.Miktar, D.Miktar * U.Fiyat AS AraToplam " +
            "FROM SIPARIS_DETAY AS D INNER JOIN MENU_URUNU AS U ON D.UrunNo = U.UrunNo " +
            "WHERE D.SiparisNo = ? ORDER BY U.UrunAdi";

        // ============================================================
        // GENEL — restoran/menü/müşteri/kurye ekle-güncelle-sil
        // ============================================================

        /// <summary>
        /// Ekler (id yok) veya günceller (id var). Yeni kayıtta anahtar otomatik artıyorsa VT üretir,
        /// artmıyorsa MAX+1 (tek işlemde); alan değerlerini parametreli verir.
        /// Dönüş: anahtar değer (yeni kayıtta eklenen numara).
        /// </summary>
        public static int Kaydet(string tablo, string anahtar, int? id,
                                 IList<KeyValuePair<string, object>> alanlar)
        {
            // One transaction, so the MAX+1 read and the INSERT that uses it happen together.
            using var oturum = new DbOturum(transaction: true);
            if (id == null)
            {
                // This result picks the path: let the database generate the key, or compute it
                // here.
                bool otomatik = Db.OtomatikSayiMi(tablo, anahtar);
                var sutunlar = new List<string>();
                var degerler = new List<object>();
                int no = 0;
                if (!otomatik)
                {
                    // The computed key goes first in both lists so each column lines up with its
                    // '?'.
                    no = oturum.SonrakiNo(tablo, anahtar);
                    sutunlar.Add(anahtar); degerler.Add(no);
                }
                // Example: for KURYE with a maximum KuryeID of 4 and fields Ad, Soyad, this builds
                // INSERT INTO [KURYE] ([KuryeID], [Ad], [Soyad]) VALUES (?, ?, ?) with 5 and the
                // two values.
                foreach (var a in alanlar) { sutunlar.Add(a.Key); degerler.Add(a.Value); }
                string sql = $"INSERT INTO [{tablo}] ({string.Join(", ", sutunlar.Select(c => $"[{c}]"))}) " +
                             $"VALUES ({string.Join(", ", sutunlar.Select(_ => "?"))})";
                oturum.Calistir(sql, degerler.ToArray());
                // The generated number is read before the commit, on the same connection.
                int sonuc = otomatik ? oturum.SonEklenenNo() : no;
                oturum.Onayla();
                return sonuc;
            }
            else
            {
                // SET placeholders follow the order of alanlar and the key's '?' comes last, which
                // is why id is appended at the end of args.
                string guncelleme = $"UPDATE [{tablo}] SET " +
                    string.Join(", ", alanlar.Select(a => $"[{a.Key}] = ?")) +
                    $" WHERE [{anahtar}] = ?";
                var args = alanlar.Select(a => a.Value).Concat(new object[] { id.Value }).ToArray();
                // No matching row means the record is gone; throwing before Onayla leaves Dispose
                // to roll back.
                if (oturum.Calistir(guncelleme, args) == 0)
                    throw new KullaniciHatasi("Kayıt bulunamadı; başka biri silmiş olabilir.");
                oturum.Onayla();
                return id.Value;
            }
        }

        /// <summary>Silme öncesi ihlal kontrolü — bilinen ilişkiler net Türkçe mesajla (referans bütünlüğüne ek emniyet).</summary>
        public static string SilmeEngeli(string tablo, int id)
        {
            // Counts blocking rows with separate queries outside any transaction and returns a
            // message, or null when nothing blocks; tables not listed always give null. E.g. a
            // restaurant with 3 menu items and no orders still gets a message, with counts 3 and
            // 0.
            switch (tablo)
            {
                case "RESTORAN":
                    int menu = Db.Say("SELECT COUNT(*) FROM MENU_URUNU WHERE RestoranNo = ?", id);
                    int siparis = Db.Say("SELECT COUNT(*) FROM SIPARIS WHERE RestoranNo = ?", id);
                    return (menu > 0 || siparis > 0)
                        ? $"Bu restoran silinemez: menüsünde {menu} ürün ve {siparis} siparişi var.\n" +
                          "Önce bu kayıtları silmelisiniz."
                        : null;
                case "MENU_URUNU":
                    int det = Db.Say("SELECT COUNT(*) FROM SIPARIS_DETAY WHERE UrunNo = ?", id);
                    return det > 0
                        ? $"Bu ürün {det} siparişte geçiyor, silinemez.\n" +
                          "(Sipariş geçmişi bozulmasın diye referans bütünlüğü korunuyor.)"
                        : null;
                case "MUSTERI":
                    int ms = Db.Say("SELECT COUNT(*) FROM SIPARIS WHERE MusteriID = ?", id);
                    return ms > 0
                        ? $"Siparişi olan müşteri silinemez: bu müşterinin {ms} siparişi var."
                        : null;
                case "KURYE":
                    int kr = Db.Say("SELECT COUNT(*) FROM SIPARIS WHERE KuryeID = ?", id);
                    return kr > 0
                        ? $"Bu kurye {kr} siparişe atanmış, silinemez.\nÖnce siparişlerden kurye atamasını kaldırın."
                        : null;
                default:
                    return null;
            }
        }

        /// <summary>Önce telefon kayıtları (varsa) silinir, sonra ana kayıt; tek işlemde.</summary>
        public static void Sil(string tablo, string anahtar, int id, string telefonTablosu = null,
                               bool onKontrol = true)
        {
            // With onKontrol false only the database's own constraints stop the delete.
            if (onKontrol)
            {
                string engel = SilmeEngeli(tablo, id);
                if (engel != null) throw new KullaniciHatasi(engel);
            }
            using var oturum = new DbOturum(transaction: true);
            // The phone table must use the same key column name as the main table; both deletes
            // share the transaction, so a failing main delete brings the phone rows back.
            if (telefonTablosu != null)
                oturum.Calistir($"DELETE FROM [{telefonTablosu}] WHERE [{anahtar}] = ?", id);
            oturum.Calistir($"DELETE FROM [{tablo}] WHERE [{anahtar}] = ?", id);
            oturum.Onayla();
        }

        /// <summary>Müşteri/Restoran telefon yönetimi.</summary>
        public static List<string> Telefonlar(string telefonTablosu, string anahtar, int id)
            => Db.Sorgu($"SELECT Telefon FROM [{telefonTablosu}] WHERE [{anahtar}] = ? ORDER BY Telefon", id)
                 .Rows.Cast<DataRow>().Select(r => Convert.ToString(r[0])).ToList();

        /// <summary>
        /// Checks run in order: trim, empty, at most 15 characters, allowed characters, duplicate;
        /// e.g. " 0555 101 2030 " trims to 13 characters and passes. The duplicate check and the
        /// INSERT are separate calls, not one transaction.
        /// </summary>
        public static void TelefonEkle(string telefonTablosu, string anahtar, int id, string telefon)
        {
            telefon = (telefon ?? "").Trim();
            if (telefon.Length == 0) throw new KullaniciHatasi("Telefon numarası girin.");
            if (telefon.Length > 15)
                throw new KullaniciHatasi("Telefon en fazla 15 karakter olabilir (ör. 0555 101 2030).");
            if (!telefon.All(ch => char.IsDigit(ch) || ch == ' ' || ch == '+' || ch == '(' || ch == ')' || ch == '-'))
                throw new KullaniciHatasi("Telefon yalnız rakam, boşluk ve + ( ) - içerebilir.");
            if (Db.Say($"SELECT COUNT(*) FROM [{telefonTablosu}] WHERE [{anahtar}] = ? AND Telefon = ?",
                       id, telefon) > 0)
                throw new KullaniciHatasi("Bu telefon zaten kayıtlı.");
            Db.Calistir($"INSERT INTO [{telefonTablosu}] ([{anahtar}], Telefon) VALUES (?, ?)", id, telefon);
        }

        /// <summary>
        /// Deletes only an exact match of key and text; nothing is reported when no row matches.
        /// </summary>
        public static void TelefonSil(string telefonTablosu, string anahtar, int id, string telefon)
            => Db.Calistir($"DELETE FROM [{telefonTablosu}] WHERE [{anahtar}] = ? AND Telefon = ?", id, telefon);

        // ============================================================
        // SİPARİŞLER — yeni sipariş, teslimat, silme
        // ============================================================

        /// <summary>
        /// Yeni sipariş + detayları tek transaction'da. Kurallar: sepette ürün olmalı, miktar≥1,
        /// müşteri ve restoran var olmalı, her ürün seçilen restorana ait olmalı.
        /// Teslimat alanları (kurye/tarih/saat) açılışta boş, durum "Hazırlanıyor".
        /// Dönüş: oluşan sipariş numarası.
        /// </summary>
        public static int SiparisOlustur(int musteriId, int restoranNo,
                                         IList<(int UrunNo, int Miktar)> kalemler, DateTime? zaman = null)
        {
            // Input rules are checked before any connection is opened.
            if (kalemler == null || kalemler.Count == 0)
                throw new KullaniciHatasi("Sepet boş: en az bir ürün ekleyin.");
            if (kalemler.Any(k => k.Miktar <= 0))
                throw new KullaniciHatasi("Miktar en az 1 olmalı.");

            // Aynı üründen birden fazla satır gelirse miktarlar toplanır.
            var kalemMiktar = kalemler.GroupBy(k => k.UrunNo)
                                      .Select(g => (UrunNo: g.Key, Miktar: g.Sum(x => x.Miktar))).ToList();

            // A given zaman fixes the timestamp; otherwise the current local time is used.
            DateTime simdi = zaman ?? DateTime.Now;
            using var oturum = new DbOturum(transaction: true);

            // Existence checks run inside the transaction, so they see the same state as the
            // inserts that follow.
            if (oturum.Say("SELECT COUNT(*) FROM MUSTERI WHERE MusteriID = ?", musteriId) == 0)
                throw new KullaniciHatasi("Müşteri bulunamadı.");
            if (oturum.Say("SELECT COUNT(*) FROM RESTORAN WHERE RestoranNo = ?", restoranNo) == 0)
                throw new KullaniciHatasi("Restoran bulunamadı.");
            // Uses merged lines, so each product is checked once; e.g. product 12 of restaurant 3
            // in an order for restaurant 5 is rejected and nothing is written.
            foreach (var k in kalemMiktar)
            {
                var r = oturum.Tekil("SELECT RestoranNo FROM MENU_URUNU WHERE UrunNo = ?", k.UrunNo);
                if (r == null)
                    throw new KullaniciHatasi($"{k.UrunNo} numaralı ürün bulunamadı.");
                if (Convert.ToInt32(r) != restoranNo)
                    throw new KullaniciHatasi($"{k.UrunNo} numaralı ürün seçilen restorana ait değil. " +
                                              "Bir siparişteki tüm ürünler aynı restorandan olmalı.");
            }

            // With an autonumber key no is filled after the INSERT; otherwise it is MAX+1 read
            // inside this transaction.
            bool otomatik = Db.OtomatikSayiMi("SIPARIS", "SiparisNo");
            int no = otomatik ? 0 : oturum.SonrakiNo("SIPARIS", "SiparisNo");
            DateTime tarih = simdi.Date;
            // The time is kept on the base date 1899-12-30 that time-only Access values use; e.g.
            // 14:05:09 becomes 1899-12-30 14:05:09.
            var saat = new DateTime(1899, 12, 30, simdi.Hour, simdi.Minute, simdi.Second);

            // Both INSERT forms send the courier and delivery date and time as typed parameters
            // from Db.NewParameter with null, and the status as Hazırlanıyor; they differ only in
            // whether SiparisNo is supplied.
            if (otomatik)
            {
                oturum.Calistir(
                    "INSERT INTO SIPARIS (SiparisTarihi, SiparisSaati, MusteriID, RestoranNo, " +
                    "KuryeID, TeslimatTarihi, TeslimatSaati, TeslimatDurumu) " +
                    "VALUES (?, ?, ?, ?, ?, ?, ?, ?)",
                    tarih, saat, musteriId, restoranNo,
                    Db.NewParameter(OleDbType.Integer, null), Db.NewParameter(OleDbType.Date, null),
                    Db.NewParameter(OleDbType.Date, null), Durum.Hazirlaniyor);
                // The new number must be read before the detail rows that reference it are
                // inserted.
                no = oturum.SonEklenenNo();
            }
            else
            {
                oturum.Calistir(
                    "INSERT INTO SIPARIS (SiparisNo, SiparisTarihi, SiparisSaati, MusteriID, RestoranNo, " +
                    "KuryeID, TeslimatTarihi, TeslimatSaati, TeslimatDurumu) " +
                    "VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)",
                    no, tarih, saat, musteriId, restoranNo,
                    Db.NewParameter(OleDbType.Integer, null), Db.NewParameter(OleDbType.Date, null),
                    Db.NewParameter(OleDbType.Date, null), Durum.Hazirlaniyor);
            }

            // One detail row per product, with the merged quantity.
            foreach (var k in kalemMiktar)
                oturum.Calistir("INSERT INTO SIPARIS_DETAY (SiparisNo, UrunNo, Miktar) VALUES (?, ?, ?)",
                                no, k.UrunNo, k.Miktar);
            // Committed only after the order and all its details are written.
            oturum.Onayla();
            return no;
        }

        /// <summary>Siparişin toplam tutarı (ürün fiyatları güncel fiyattan alınır).</summary>
        public static decimal ToplamTutar(int siparisNo)
        {
            // Uses current menu prices; an order with no detail rows sums to null, so 0 is
            // returned.
            var s = Db.Tekil(
                "SELECT SUM(D.Miktar * U.Fiyat) FROM SIPARIS_DETAY AS D " +
                "INNER JOIN MENU_URUNU AS U ON D.UrunNo = U.UrunNo WHERE D.SiparisNo = ?", siparisNo);
            return s == null ? 0m : Convert.ToDecimal(s);
        }

        /// <summary>Teslimat bilgilerini kaydeder.
        /// Kurallar: Yolda/Teslim Edildi, atanmış kurye ister; "Teslim Edildi"ye geçişte
        /// teslimat tarihi/saati şimdi doldurulur (zaten Teslim Edildi ise korunur).</summary>
        public static void TeslimatGuncelle(int siparisNo, int? kuryeId, string durum, DateTime? zaman = null)
        {
            // The status must match one of the Durum values exactly.
            if (Array.IndexOf(Durum.Hepsi, durum) < 0)
                throw new KullaniciHatasi("Geçersiz teslimat durumu.");
            // Hazırlanıyor and İptal are allowed without a courier.
            if ((durum == Durum.Yolda || durum == Durum.TeslimEdildi) && kuryeId == null)
                throw new KullaniciHatasi($"\"{durum}\" durumu için önce bir kurye atanmalı.");

            using var oturum = new DbOturum(transaction: true);
            // The current row is read inside the same transaction as the update.
            var mevcut = oturum.Sorgu(
                "SELECT TeslimatDurumu, TeslimatTarihi, TeslimatSaati FROM SIPARIS WHERE SiparisNo = ?", siparisNo);
            if (mevcut.Rows.Count == 0) throw new KullaniciHatasi("Sipariş bulunamadı.");

            string eski = Convert.ToString(mevcut.Rows[0]["TeslimatDurumu"]);
            object tarih = DBNull.Value, saat = DBNull.Value;
            // Only Teslim Edildi keeps a date and time; every other status writes null. Moving
            // into Teslim Edildi stamps the current time, and saving Teslim Edildi again with a
            // stored date keeps the original stamp.
            if (durum == Durum.TeslimEdildi)
            {
                if (eski == Durum.TeslimEdildi && !(mevcut.Rows[0]["TeslimatTarihi"] is DBNull))
                {
                    tarih = mevcut.Rows[0]["TeslimatTarihi"];
                    saat = mevcut.Rows[0]["TeslimatSaati"];
                }
                else
                {
                    DateTime simdi = zaman ?? DateTime.Now;
                    tarih = simdi.Date;
                    saat = new DateTime(1899, 12, 30, simdi.Hour, simdi.Minute, simdi.Second);
                }
            }

            // DBNull is turned back into null for the typed parameters, and the argument order
            // follows the '?' marks, with the order number last.
            oturum.Calistir(
                "UPDATE SIPARIS SET KuryeID = ?, TeslimatDurumu = ?, TeslimatTarihi = ?, TeslimatSaati = ? " +
                "WHERE SiparisNo = ?",
                Db.NewParameter(OleDbType.Integer, kuryeId), durum,
                Db.NewParameter(OleDbType.Date, tarih is DBNull ? null : tarih),
                Db.NewParameter(OleDbType.Date, saat is DBNull ? null : saat),
                siparisNo);
            oturum.Onayla();
        }

        public static void SiparisSil(int siparisNo)
        {
            // Detail rows are deleted before the order row that they reference.
            using var oturum = new DbOturum(transaction: true);
            oturum.Calistir("DELETE FROM SIPARIS_DETAY WHERE SiparisNo = ?", siparisNo);
            // If no order was deleted, the throw comes before Onayla, so the detail delete is
            // rolled back as well.
            if (oturum.Calistir("DELETE FROM SIPARIS WHERE SiparisNo = ?", siparisNo) == 0)
                throw new KullaniciHatasi("Sipariş bulunamadı.");
            oturum.Onayla();
        }
    }
}
