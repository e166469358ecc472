/*
 * Finds and opens an Access database through OLE DB and offers short query helpers with positional
 * parameters. Baglan has to succeed first, because it sets the Provider and DbPath that ConnStr is
 * built from. Sorgu, Tekil and Calistir each open a fresh DbOturum for a single call and dispose
 * it afterwards. OtomatikSayiMi caches its schema answers per table and column, and Baglan clears
 * that cache whenever it opens a database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;

namespace RestoranSiparis {
    // Access (Microsoft Access Database Engine) erişimi.
    internal static class Db {
        public const string DosyaAdi = "RestoranSiparis.accdb";

        public static string DbPath { get; private set; }
        public static string Provider { get; private set; }

        // Sırayla denenen ACE OLEDB sağlayıcıları.
        private static readonly string[] Saglayicilar = { "Microsoft.ACE.OLEDB.16.0", "Microsoft.ACE.OLEDB.12.0" };

        // Otomatik sayaç bilgisi önbelleği; her tablo/alan için bir kez sorulur.
        private static readonly Dictionary<string, bool> _otoSayac = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Rebuilt on every read from the provider and path that the last successful Baglan chose.
        /// </summary>
        public static string ConnStr => "Provider=" + Provider + ";Data Source=" + DbPath +
            ";Persist Security Info=False;";

        // exe ile aynı klasör, ardından yukarı doğru bilinen adları ara.
        public static string VarsayilanYoluBul() {
            // Checks the exe folder and up to five parent folders, each for DosyaAdi directly and
            // inside a teslim subfolder. If nothing is found, it returns the first .accdb in the
            // exe folder, or null when there is none.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            for (int i = 0; i < 6 && dir != null; i++, dir = dir.Parent) {
                foreach (var aday in new[] { Path.Combine(dir.FullName, DosyaAdi), Path.Combine(dir.FullName, "teslim", DosyaAdi) })
                    if (File.Exists(aday)) return aday;
            }
            return Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.accdb").FirstOrDefault();
        }

        // Dosyaya erişimi dener; başarısızsa nedenini hata metni olarak döner.
        public static bool Baglan(string path, out string hata) {
            hata = null;
            if (!File.Exists(path)) {
                hata = "Veritabanı dosyası bulunamadı:\n" + path;
                return false;
            }
            // Each provider is tried in order with a test connection, and the first that opens
            // sets Provider and DbPath. A not-registered error, matched in English or Turkish,
            // moves on to the next provider; any other error stops at once, because that provider
            // exists and the file itself failed to open.
            bool saglayiciYok = false;
            foreach (var prv in Saglayicilar) {
                try {
                    var test = "Provider=" + prv + ";Data Source=" + path + ";Persist Security Info=False;";
                    using (var conn = new OleDbConnection(test)) conn.Open();
                    Provider = prv;
                    DbPath = path;
                    // Cached AutoNumber answers may belong to a previously opened file.
                    _otoSayac.Clear();
                    return true;
                } catch (InvalidOperationException ex) when (
                    ex.Message.IndexOf("not registered", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    ex.Message.IndexOf("kayıtlı değil", StringComparison.OrdinalIgnoreCase) >= 0) {
                    saglayiciYok = true;
                } catch (Exception ex) {
                    hata = "Veritabanı açılamadı:\n" + Hatalar.Turkce(ex);
                    return false;
                }
            }
            // The install hint is shown only when at least one provider was reported as not
            // registered.
            hata = saglayiciYok
                ? "Microsoft Access Database Engine (ACE OLEDB, 64 bit) bu bilgisayarda kurulu değil.\n\n" +
                  "Microsoft'un \"Access Database Engine 2016 Redistributable\" (x64) paketini veya 64 bit Microsoft Access'i kurup tekrar deneyin."
                : "Veritabanına bağlanılamadı.";
            return false;
        }

        // Kurallı parametre: tip açık, DBNull güvenli.
        public static OleDbParameter NewParameter(OleDbType tip, object deger) =>
            new OleDbParameter { OleDbType = tip, Value = deger ?? DBNull.Value };

        // Parametreler SIRAYLA eklenir (adsız parametreler). OleDbParameter verilirse olduğu gibi eklenir.
        internal static void ParametreEkle(OleDbCommand cmd, object[] args) {
            // Order matters because OLE DB binds ? placeholders by position, not by name. A null
            // args array adds no parameters.
            foreach (var a in args ?? new object[0]) {
                if (a is OleDbParameter hazir) { cmd.Parameters.Add(hazir); continue; }
                var p = cmd.CreateParameter();
                switch (a) {
                // A null has no type of its own, so it is sent as a VarWChar DBNull.
                case null: p.OleDbType = OleDbType.VarWChar; p.Value = DBNull.Value; break;
                case DBNull _: p.OleDbType = OleDbType.VarWChar; p.Value = DBNull.Value; break;
                case int i: p.OleDbType = OleDbType.Integer; p.Value = i; break;
                // Decimal values, such as the form's money fields, are sent as Currency.
                case decimal d: p.OleDbType = OleDbType.Currency; p.Value = d; break;
                case DateTime t: p.OleDbType = OleDbType.Date;
                    // Rebuilding from whole-second parts drops the milliseconds and resets Kind to
                    // Unspecified.
                    p.Value = new DateTime(t.Year, t.Month, t.Day, t.Hour, t.Minute, t.Second); break;
                case string s: p.OleDbType = OleDbType.VarWChar; p.Value = s; break;
                // For any other type OleDbType is left unset, so it is inferred from the value.
                default: p.Value = a; break;
                }
                cmd.Parameters.Add(p);
            }
        }

        public static DataTable Sorgu(string sql, params object[] args) {
            using (var o = new DbOturum()) return o.Sorgu(sql, args);
        }

        public static object Tekil(string sql, params object[] args) {
            using (var o = new DbOturum()) return o.Tekil(sql, args);
        }

        public static int Calistir(string sql, params object[] args) {
            using (var o = new DbOturum()) return o.Calistir(sql, args);
        }

        /// <summary>
        /// A null scalar result is counted as 0.
        /// </summary>
        public static int Say(string sql, params object[] args) =>
            Convert.ToInt32(Tekil(sql, args) ?? 0);

        // Kolon otomatik sayı (AutoNumber) mı?
        public static bool OtomatikSayiMi(string tablo, string sutun) {
            // The cache key is table.column, compared without case. The WHERE 1=0 query with
            // SchemaOnly and KeyInfo returns column metadata without rows, and only the first
            // schema row's IsAutoIncrement is read; a missing flag or a non-bool value counts as
            // false.
            var anahtar = tablo + "." + sutun;
            if (_otoSayac.TryGetValue(anahtar, out bool sonuc)) return sonuc;
            var oto = false;
            using (var conn = new OleDbConnection(ConnStr)) {
                conn.Open();
                using (var cmd = new OleDbCommand("SELECT [" + sutun + "] FROM [" + tablo + "] WHERE 1=0", conn))
                using (var r = cmd.ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo)) {
                    var sema = r.GetSchemaTable();
                    if (sema != null && sema.Rows.Count > 0 && sema.Columns.Contains("IsAutoIncrement"))
                        oto = sema.Rows[0]["IsAutoIncrement"] is bool b && b;
                }
            }
            _otoSayac[anahtar] = oto;
            return oto;
        }

        // Veritabanında kayıtlı sorgu (görünüm) adları.
        public static List<string> KayitliSorgular() {
            // Lists views from the OLE DB schema, skipping names that start with ~ or MSys. Any
            // failure is swallowed, so the caller gets whatever was collected so far, which may be
            // empty, sorted without regard to case.
            var liste = new List<string>();
            try {
                using (var conn = new OleDbConnection(ConnStr)) {
                    conn.Open();
                    var sema = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Views, null);
                    if (sema != null)
                        foreach (DataRow r in sema.Rows) {
                            var ad = Convert.ToString(r["TABLE_NAME"]);
                            if (!ad.StartsWith("~", StringComparison.Ordinal) &&
                                !ad.StartsWith("MSys", StringComparison.OrdinalIgnoreCase))
                                liste.Add(ad);
                        }
                }
            } catch { }
            liste.Sort(StringComparer.OrdinalIgnoreCase);
            return liste;
        }
    }
}
