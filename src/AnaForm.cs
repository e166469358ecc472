/*
 * Builds the main window of the restaurant ordering app: a coloured header strip with a link for
 * switching the Access database file, a tab control, a summary card strip and a status bar. The
 * tab control holds four generic CrudSekme table editors, followed by the order list, new-order
 * and SQL tabs. Wiring at the end of the constructor ties them together: status messages update
 * the summary cards, changing tab reloads only the selected tab, and saving a new order jumps to
 * the order list with that order selected. Alan and AlanTuru describe the input fields passed to
 * each CrudSekme.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace RestoranSiparis
{
    /// <summary>Uygulamanın ana penceresi — her tablo ayrı bir sekmede yönetilir.</summary>
    internal sealed class AnaForm : Form
    {
        internal readonly TabControl Sekmeler = new TabControl { Dock = DockStyle.Fill, Font = Ui.Kalin, Padding = new Point(16, 6) };
        /// <summary>
        /// These three tab pages are kept as fields because the event wiring and VeritabaniDegistir
        /// reach them directly, while the CrudSekme pages are only reached through Sekmeler.
        /// </summary>
        internal readonly YeniSiparisSekme YeniSiparis = new YeniSiparisSekme();
        internal readonly SiparislerSekme Siparisler = new SiparislerSekme();
        internal readonly SqlSekme Sql = new SqlSekme();

        private readonly ToolStripStatusLabel _durum = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
        private readonly ToolStripStatusLabel _db = new ToolStripStatusLabel { ForeColor = Ui.Soluk };
        private readonly OzetKartlari _ozet = new OzetKartlari();

        public AnaForm()
        {
            // Automatic scaling is switched off so that the single explicit Scale call with
            // Ui.ScaleFactor further down is the only DPI adjustment applied.
            AutoScaleMode = AutoScaleMode.None;
            // Layout stays suspended while the header, tabs and status bar are built, and resumes
            // only after the optional scaling.
            SuspendLayout();
            Text = "Restoran Sipariş ve Teslimat Sistemi";
            Font = Ui.Yazi;
            StartPosition = FormStartPosition.CenterScreen;
            Size = new Size(1280, 800);
            MinimumSize = new Size(960, 600);
            BackColor = Ui.Zemin;
            // If the icon cannot be read from the executable, the exception is swallowed and the
            // form keeps its default icon.
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

            // ÜST ŞERİT: başlık, alt başlık ve sağda veritabanı değiştirme bağlantısı
            var ust = new TableLayoutPanel { Dock = DockStyle.Top, Height = 60, BackColor = Ui.Vurgu, ColumnCount = 3,
                Padding = new Padding(18, 0, 18, 0) };
            // The outer two columns size to their content and the middle one takes the remaining
            // width, which pushes the database link to the right edge.
            ust.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            ust.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            ust.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            var baslik = new Label { Text = "Restoran Sipariş ve Teslimat Sistemi", AutoSize = true, Font = Ui.Baslik,
                ForeColor = Color.White, Anchor = AnchorStyles.Left };
            var alt = new Label { Text = "BMB3001 VTYS · MS Access veritabanı arayüzü", AutoSize = true, Font = Ui.Yazi,
                ForeColor = Color.FromArgb(255, 225, 215), Anchor = AnchorStyles.Left, Margin = new Padding(14, 4, 0, 0) };
            ust.Controls.Add(baslik, 0, 0);
            ust.Controls.Add(alt, 1, 0);
            var dbBtn = new LinkLabel { Text = "Veritabanını değiştir…", AutoSize = true, Font = Ui.Yazi,
                LinkColor = Color.White, ActiveLinkColor = Color.White, Anchor = AnchorStyles.Right,
                LinkBehavior = LinkBehavior.HoverUnderline };
            // The lambda ignores its arguments and only opens the file dialog flow.
            dbBtn.LinkClicked += (s, e) => VeritabaniDegistir();
            ust.Controls.Add(dbBtn, 2, 0);

            // SEKMELER
            Sekmeler.TabPages.Add(new CrudSekme("Restoranlar", "Restoran", "RESTORAN", "RestoranNo", "Restoran No",
                "SELECT RestoranNo, RestoranAdi, Adres FROM RESTORAN ORDER BY RestoranNo",
                new[] { new Alan { Sutun = "RestoranAdi", Etiket = "Restoran adı", Uzunluk = 60, Zorunlu = true },
                        new Alan { Sutun = "Adres", Etiket = "Adres", Uzunluk = 150 } },
                "RESTORAN_TELEFON", null, Array.Empty<string>()));

            // The SELECT joins RESTORAN so each product row can also show the restaurant name next
            // to its number.
            Sekmeler.TabPages.Add(new CrudSekme("Menü Ürünleri", "Menü ürünü", "MENU_URUNU", "UrunNo", "Ürün No",
                "SELECT U.UrunNo, U.UrunAdi, U.Kategori, U.Fiyat, U.RestoranNo, R.RestoranAdi FROM MENU_URUNU AS U INNER JOIN RESTORAN AS R ON U.RestoranNo = R.RestoranNo ORDER BY R.RestoranAdi, U.Kategori, U.UrunAdi",
                new[] { new Alan { Sutun = "UrunAdi", Etiket = "Ürün adı", Uzunluk = 60, Zorunlu = true },
                        new Alan { Sutun = "Kategori", Etiket = "Kategori", Uzunluk = 30, Tur = AlanTuru.Liste,
                                    Liste = new[] { "Ana Yemek", "Pide", "Çorba", "Tatlı", "İçecek" } },
                        new Alan { Sutun = "Fiyat", Etiket = "Fiyat (₺)", Tur = AlanTuru.Para, Zorunlu = true },
                        new Alan { Sutun = "RestoranNo", Etiket = "Restoran", Tur = AlanTuru.Secim, Zorunlu = true,
                                    SecimSql = "SELECT RestoranNo, RestoranAdi FROM RESTORAN ORDER BY RestoranAdi" } },
                null,
                new Dictionary<string, string> { ["RestoranAdi"] = "Restoran", ["Fiyat"] = "Fiyat (₺)" },
                new[] { "RestoranNo" }));

            Sekmeler.TabPages.Add(new CrudSekme("Müşteriler", "Müşteri", "MUSTERI", "MusteriID", "Müşteri No",
                "SELECT MusteriID, Ad, Soyad, Adres FROM MUSTERI ORDER BY MusteriID",
                new[] { new Alan { Sutun = "Ad", Etiket = "Ad", Uzunluk = 40, Zorunlu = true },
                        new Alan { Sutun = "Soyad", Etiket = "Soyad", Uzunluk = 40, Zorunlu = true },
                        new Alan { Sutun = "Adres", Etiket = "Adres", Uzunluk = 150 } },
                "MUSTERI_TELEFON", null, Array.Empty<string>()));

            Sekmeler.TabPages.Add(new CrudSekme("Kuryeler", "Kurye", "KURYE", "KuryeID", "Kurye No",
                "SELECT KuryeID, Ad, Soyad, Telefon, AracTuru FROM KURYE ORDER BY KuryeID",
                new[] { new Alan { Sutun = "Ad", Etiket = "Ad", Uzunluk = 40, Zorunlu = true },
                        new Alan { Sutun = "Soyad", Etiket = "Soyad", Uzunluk = 40, Zorunlu = true },
                        new Alan { Sutun = "Telefon", Etiket = "Telefon", Uzunluk = 15 },
                        new Alan { Sutun = "AracTuru", Etiket = "Araç türü", Uzunluk = 20, Tur = AlanTuru.Liste,
                                    Liste = new[] { "Motosiklet", "Bisiklet", "Otomobil", "Elektrikli Scooter" } } },
                null,
                new Dictionary<string, string> { ["AracTuru"] = "Araç Türü" },
                Array.Empty<string>()));

            // Tab order follows insertion order, so the four table editors come first, then
            // orders, new order and SQL.
            Sekmeler.TabPages.Add(Siparisler);
            Sekmeler.TabPages.Add(YeniSiparis);
            Sekmeler.TabPages.Add(Sql);

            // DURUM ÇUBUĞU
            var durumCubugu = new StatusStrip { BackColor = Color.FromArgb(238, 235, 230), SizingGrip = false, Font = Ui.Yazi };
            durumCubugu.Items.Add(_durum);
            durumCubugu.Items.Add(_db);

            // WinForms docks controls added later first, so the Fill tab control added first
            // receives only the space left by the header strip and status bar.
            Controls.Add(Sekmeler);
            Controls.Add(_ozet);
            Controls.Add(ust);
            Controls.Add(durumCubugu);

            // Every status message goes through this delegate, so any tab that reports a status
            // also triggers a refresh of the summary cards.
            Ui.DurumYaz = (m) => { _durum.Text = m; _ozet.Yenile(); };
            Sekmeler.SelectedIndexChanged += (s, e) => SekmeYenile();
            Siparisler.YeniSiparisIstendi += () => Sekmeler.SelectedTab = YeniSiparis;
            // After a save, the view switches to the order list and selects the new order by the
            // number the event passes.
            YeniSiparis.SiparisKaydedildi += (no) => { Sekmeler.SelectedTab = Siparisler; Siparisler.Sec(no); };

            // A factor within 0.01 of 1, for example 1.005, is treated as unscaled and no Scale
            // call is made.
            if (Math.Abs(Ui.ScaleFactor - 1f) > 0.01f) Scale(new SizeF(Ui.ScaleFactor, Ui.ScaleFactor));
            ResumeLayout(false);
            PerformLayout();
            Load += (s, e) =>
            {
                // Pencere çalışma alanına sığmazsa ekranı kaplasın
                var c = Screen.FromControl(this).WorkingArea;
                // The check uses the size after scaling. For example, an 800-pixel-high window on
                // a 728-pixel working area opens maximized.
                if (Width > c.Width || Height > c.Height) WindowState = FormWindowState.Maximized;
                // The database label and the first data load run on Load, after the constructor,
                // so Db.DbPath and Db.Provider are read at that point.
                DbBilgisi();
                SekmeYenile();
            };
        }

        private void DbBilgisi()
        {
            // When Db.DbPath is null, Path.GetFileName returns null and the label shows only the
            // separator and the provider.
            _db.Text = Path.GetFileName(Db.DbPath) + "  ·  " + Db.Provider;
        }

        /// <summary>
        /// Only the selected tab reloads its data, wrapped in Ui.Dene. A tab of any other type is
        /// left alone.
        /// </summary>
        internal void SekmeYenile()
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                if (Sekmeler.SelectedTab is CrudSekme c) Ui.Dene(c.Yenile);
                else if (Sekmeler.SelectedTab is SiparislerSekme s) Ui.Dene(s.Yenile);
                else if (Sekmeler.SelectedTab is YeniSiparisSekme y) Ui.Dene(y.Yenile);
                else if (Sekmeler.SelectedTab is SqlSekme q) Ui.Dene(q.Yenile);
            }
            finally { Cursor = Cursors.Default; }
        }

        private void VeritabaniDegistir()
        {
            using (var d = new OpenFileDialog())
            {
                d.Filter = "Access veritabanı (*.accdb)|*.accdb";
                d.Title = "Veritabanı dosyasını seçin";
                // The dialog starts in the current database's folder only when a path is already
                // known.
                if (Db.DbPath != null) d.InitialDirectory = Path.GetDirectoryName(Db.DbPath);
                if (d.ShowDialog(this) != DialogResult.OK) return;
                // If connecting fails, the error is shown and the form keeps its current labels
                // and data.
                if (!Db.Baglan(d.FileName, out string hata))
                {
                    MessageBox.Show(hata, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // Once connected, the order is: update the database label, reset the SQL tab,
                // reload the visible tab, then post a status message, which also refreshes the
                // cards.
                DbBilgisi();
                Sql.Sifirla();
                SekmeYenile();
                Ui.DurumYaz("Veritabanı açıldı: " + d.FileName);
            }
        }
    }

    /// <summary>Bir formdaki giriş alanı.</summary>
    internal sealed class Alan
    {
        /// <summary>
        /// Sutun is the database column the field reads and writes, and Etiket is the label shown
        /// next to it.
        /// </summary>
        public string Sutun;
        public string Etiket;
        /// <summary>
        /// The default is 50 when a field does not set it. The Fiyat field in the menu tab, for
        /// example, uses this default.
        /// </summary>
        public int Uzunluk = 50;
        public AlanTuru Tur;
        public bool Zorunlu;
        /// <summary>
        /// SecimSql goes with AlanTuru.Secim and Liste goes with AlanTuru.Liste; the menu and
        /// courier tabs only set each one together with its matching Tur.
        /// </summary>
        public string SecimSql;
        public string[] Liste;
        internal Control Kontrol;
    }

    /// <summary>Giriş alanının türü; belirtilmezse Metin.</summary>
    internal enum AlanTuru { Metin, Para, Secim, Liste }
}
