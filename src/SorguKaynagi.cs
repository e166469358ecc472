/*
 * Builds the list of ready-made queries from an sql/03_select.sql file found near the database or
 * the application folder. Bol splits the file text into statements, and Ayristir keeps only those
 * that start with SELECT, titling each from the comment block above it. If the file is missing or
 * unreadable, or yields no SELECT, the four built-in queries are used instead and DosyaYolu is
 * reset to null. Saved queries from the database are then added unless a title already starts with
 * their name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace RestoranSiparis
{
    /// <summary>
    /// ToString returns the title, so list controls that show the object display the title.
    /// </summary>
    internal sealed class HazirSorgu
    {
        public string Baslik;
        public string Metin;

        public override string ToString()
        {
            return Baslik;
        }
    }

    internal static class SorguKaynagi
    {
        // Dosya bulunamaz ya da okunamazsa null kalır ve gömülü çekirdeğe düşülür.
        public static string DosyaYolu { get; private set; }

        public static List<HazirSorgu> Yukle()
        {
            DosyaYolu = Bul();
            var liste = new List<HazirSorgu>();

            if (DosyaYolu != null)
            {
                try
                {
                    // Any read or parse exception is swallowed and leaves the list empty, which
                    // triggers the built-in fallback below.
                    liste.AddRange(Ayristir(File.ReadAllText(DosyaYolu, Encoding.UTF8)));
                }
                catch
                {
                    // dosya okunamadı — gömülü çekirdeğe düş
                }
            }

            if (liste.Count == 0)
            {
                // The path is reset even when the file was found, so DosyaYolu is non-null only
                // when the listed queries came from that file.
                DosyaYolu = null;
                liste.AddRange(Gomulu);
            }

            // Veritabanındaki kaydedilmiş sorgular her zaman listede olsun.
            foreach (string ad in Db.KayitliSorgular())
            {
                // A saved query counts as listed if a title starts with its name plus a space. For
                // example, "S3" matches the title "S3 · …" that KisaBaslik builds from a "[S3]"
                // tag. The name is bracketed in the generated SELECT.
                if (!liste.Any(x => x.Baslik.StartsWith(ad + " ", StringComparison.OrdinalIgnoreCase)))
                    liste.Add(new HazirSorgu { Baslik = "Kayıtlı sorgu: " + ad, Metin = "SELECT * FROM [" + ad + "];" });
            }

            return liste;
        }

        /// <summary>
        /// Candidates are tried in the order they were added, and the first existing file wins. The
        /// database folder comes before the application folder and its parents.
        /// </summary>
        private static string Bul()
        {
            var adaylar = new List<string>();

            // 1) veritabanının bulunduğu klasör ve bir üstü
            if (Db.DbPath != null)
            {
                string kok = Path.GetDirectoryName(Db.DbPath);
                adaylar.Add(Path.Combine(kok, "sql", "03_select.sql"));
                adaylar.Add(Path.Combine(kok, "..", "sql", "03_select.sql"));
            }

            // 2) uygulama dizininden yukarı doğru
            var dizin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // This covers the base directory and up to five parents, stopping early at the root.
            for (int i = 0; i < 6 && dizin != null; i++, dizin = dizin.Parent)
                adaylar.Add(Path.Combine(dizin.FullName, "sql", "03_select.sql"));

            return adaylar.Select(Path.GetFullPath).FirstOrDefault(File.Exists);
        }

        // ---------------- ayrıştırma ----------------

        public static IEnumerable<HazirSorgu> Ayristir(string metin)
        {
            // Block comments are removed first, including ones that span several lines, so Bol and
            // the title scan only deal with "--" comments. The non-greedy match stops at the first
            // closing marker.
            metin = Regex.Replace(metin, @"/\*.*?\*/", "", RegexOptions.Singleline);

            int sira = 0;
            foreach (string ham in Bol(metin))
            {
                var satirlar = ham.Replace("\r\n", "\n").Split('\n');
                var baslikSatirlari = new List<string>();
                int govde = -1;

                for (int i = 0; i < satirlar.Length; i++)
                {
                    string t = satirlar[i].Trim();
                    // A blank line before the body drops the comments gathered so far, so only the
                    // comment block right above a statement becomes its header.
                    if (t.Length == 0) { if (govde < 0) baslikSatirlari.Clear(); continue; }
                    if (t.StartsWith("--", StringComparison.Ordinal))
                    {
                        if (govde < 0) baslikSatirlari.Add(t.TrimStart('-').Trim());
                        continue;
                    }
                    govde = i;
                    break;
                }

                // A piece that holds only comments or blank lines is skipped.
                if (govde < 0) continue;

                var sql = string.Join("\n", satirlar.Skip(govde)).Trim();
                // Temizle removes the line comments before the test, so statements such as CREATE
                // or INSERT are dropped even when comments come first.
                if (!Temizle(sql).StartsWith("SELECT", StringComparison.OrdinalIgnoreCase))
                    continue;

                // The counter grows only for accepted SELECTs, so a title such as "Sorgu 2" counts
                // SELECTs, not file statements.
                sira++;
                string baslik = KisaBaslik(baslikSatirlari.FirstOrDefault(s => s.Length > 0))
                                ?? $"Sorgu {sira}";
                // The header comments get their "--" prefix back and the terminating semicolon,
                // which Bol consumed, is appended.
                string birlesik = (baslikSatirlari.Count > 0
                                      ? string.Join("\n", baslikSatirlari.Select(s => "-- " + s)) + "\n"
                                      : "") + sql + ";";

                yield return new HazirSorgu { Baslik = baslik, Metin = birlesik.Replace("\n", Environment.NewLine) };
            }
        }

        private static string KisaBaslik(string yorum)
        {
            if (string.IsNullOrWhiteSpace(yorum)) return null;
            // For example, "[S3] Kurye başına teslim sayısı (alt sorgu)" gives the tag "S3", and
            // removing the parenthetical leaves "S3 · Kurye başına teslim sayısı".
            var eslesme = Regex.Match(yorum, @"^\[([^\]]+)\]\s*(.*)$");
            string etiket = eslesme.Success ? eslesme.Groups[1].Value : null;
            string aciklama = eslesme.Success ? eslesme.Groups[2].Value : yorum;

            aciklama = Regex.Replace(aciklama, @"\s*\([^)]*\)", "");
            int kesim = aciklama.IndexOfAny(new[] { ';', ':' });
            // The cut happens only past 20 characters, so an early colon or semicolon does not
            // shrink the title to a stub.
            if (kesim > 20) aciklama = aciklama.Substring(0, kesim);
            aciklama = aciklama.Trim().TrimEnd('.', ',');
            // Text longer than 75 characters is cut to 72 characters plus an ellipsis.
            if (aciklama.Length > 75) aciklama = aciklama.Substring(0, 72).TrimEnd() + "…";

            // With no text left, the tag alone is the title, or null gives the numbered title.
            if (aciklama.Length == 0) return etiket;
            return etiket == null ? aciklama : etiket + " · " + aciklama;
        }

        /// <summary>Açık tek tırnaklı dizelerin ( '...' ) içindeki ';' işaretlerine bakmadan ifadeleri ayırır.</summary>
        private static IEnumerable<string> Bol(string metin)
        {
            var sb = new StringBuilder();
            bool tirnak = false, yorum = false;
            for (int i = 0; i < metin.Length; i++)
            {
                char c = metin[i];
                // Line comments start only outside a quoted string and end at the newline, and
                // quote toggling is ignored inside a comment. A doubled '' toggles the quote state
                // twice, so the state is unchanged.
                if (!tirnak && !yorum && c == '-' && i + 1 < metin.Length && metin[i + 1] == '-') yorum = true;
                if (yorum && c == '\n') yorum = false;
                if (!yorum && c == '\'') tirnak = !tirnak;
                if (c == ';' && !tirnak && !yorum) { yield return sb.ToString(); sb.Clear(); }
                else sb.Append(c);
            }
            // Trailing text after the last semicolon is returned only if it is not blank. Every
            // returned piece excludes its semicolon.
            if (sb.ToString().Trim().Length > 0) yield return sb.ToString();
        }

        public static string Temizle(string sql)
        {
            // Satır sonu yorumlarını kaldır; dize içindeki '--' işaretine dikkat et.
            var sb = new StringBuilder();
            foreach (string satir in sql.Replace("\r\n", "\n").Split('\n'))
            {
                bool tirnak = false;
                int kesim = -1;
                // The loop stops one character short so that satir[i + 1] stays in range. The
                // quote state resets on each line, so strings that span lines are not tracked.
                for (int i = 0; i < satir.Length - 1; i++)
                {
                    if (satir[i] == '\'') tirnak = !tirnak;
                    if (!tirnak && satir[i] == '-' && satir[i + 1] == '-') { kesim = i; break; }
                }
                var t = (kesim >= 0 ? satir.Substring(0, kesim) : satir).TrimEnd();
                // Lines that are blank after cutting are dropped, so the result has no empty
                // lines.
                if (t.Trim().Length > 0) sb.AppendLine(t);
            }
            return sb.ToString().Trim().TrimEnd(';').Trim();
        }

        /// <summary>
        /// These are the four fallback queries. The nested parentheses around the INNER JOINs are
        /// the join syntax Access requires.
        /// </summary>
        private static readonly HazirSorgu[] Gomulu = new HazirSorgu[]
        {
            new HazirSorgu
            {
                Baslik = "S1: Siparişlerin türetilmiş toplam tutarı",
                Metin = "SELECT S.SiparisNo, M.Ad & ' ' & M.Soyad AS Musteri, R.RestoranAdi,\r\n" +
                        "       SUM(D.Miktar * U.Fiyat) AS ToplamTutar\r\n" +
                        "FROM (((SIPARIS AS S\r\n" +
                        "  INNER JOIN MUSTERI AS M ON S.MusteriID = M.MusteriID)\r\n" +
                        "  INNER JOIN RESTORAN AS R ON S.RestoranNo = R.RestoranNo)\r\n" +
                        "  INNER JOIN SIPARIS_DETAY AS D ON S.SiparisNo = D.SiparisNo)\r\n" +
                        "  INNER JOIN MENU_URUNU AS U ON D.UrunNo = U.UrunNo\r\n" +
                        "GROUP BY S.SiparisNo, M.Ad, M.Soyad, R.RestoranAdi\r\n" +
                        "ORDER BY S.SiparisNo;"
            },
            new HazirSorgu
            {
                Baslik = "S2: 1 numaralı restoranın menüsü (kategori, fiyat sıralı)",
                Metin = "SELECT U.UrunNo, U.UrunAdi, U.Kategori, U.Fiyat\r\n" +
                        "FROM MENU_URUNU AS U\r\n" +
                        "WHERE U.RestoranNo = 1\r\n" +
                        "ORDER BY U.Kategori, U.Fiyat DESC;"
            },
            new HazirSorgu
            {
                Baslik = "S3: Kurye başına teslim edilen sipariş sayısı",
                Metin = "SELECT K.KuryeID, K.Ad & ' ' & K.Soyad AS Kurye, K.AracTuru,\r\n" +
                        "       (SELECT COUNT(*) FROM SIPARIS AS S\r\n" +
                        "         WHERE S.KuryeID = K.KuryeID AND S.TeslimatDurumu = 'Teslim Edildi') AS TeslimSayisi\r\n" +
                        "FROM KURYE AS K\r\n" +
                        "ORDER BY K.KuryeID;"
            },
            new HazirSorgu
            {
                Baslik = "S4: Müşteriler, telefonları ve sipariş sayıları (LEFT JOIN)",
                Metin = "SELECT M.MusteriID, M.Ad, M.Soyad, T.Telefon,\r\n" +
                        "       (SELECT COUNT(*) FROM SIPARIS AS S WHERE S.MusteriID = M.MusteriID) AS SiparisSayisi\r\n" +
                        "FROM MUSTERI AS M\r\n" +
                        "  LEFT JOIN MUSTERI_TELEFON AS T ON M.MusteriID = T.MusteriID\r\n" +
                        "ORDER BY M.MusteriID, T.Telefon;"
            },
        };
    }
}
