/*
 * Shows the orders list with a status filter and, for the selected order, its items, delivery
 * fields and derived total. Yenile loads the orders into _veri and binds them to _grid, and Suz
 * filters that table's default view in memory. A selection change calls SecimiGoster, which fills
 * the right panel and loads the items into _detay. TeslimatKaydet and Sil write through Islemler
 * and then call Yenile. _seciliNo carries the chosen order across reloads, and _yukleniyor mutes
 * selection events while the grid is rebound. The constructor only builds the layout, so nothing
 * is shown until Yenile runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RestoranSiparis
{
    /// <summary>
    /// Siparişler sekmesi: sipariş, türetilmiş toplam tutar ve teslimat bilgisi tek ekranda.
    /// Siparişe yeni ürün eklemek "Yeni Sipariş" sekmesinden yapılır; burada o ürünlerin listesi görünür.
    /// </summary>
    internal sealed class SiparislerSekme : TabPage
    {
        /// <summary>
        /// Keys are the column aliases used by both queries, so this one map serves the order grid
        /// and the item grid, and the Yeni Sipariş tab's menu and cart. Renaming an alias in SQL needs the same change here.
        /// </summary>
        internal static readonly Dictionary<string, string> Basliklar = new Dictionary<string, string>
        {
            { "SiparisNo", "No" }, { "SiparisTarihi", "Tarih" }, { "SiparisSaati", "Saat" },
            { "Musteri", "Müşteri" }, { "RestoranAdi", "Restoran" }, { "ToplamTutar", "Tutar (₺)" },
            { "TeslimatDurumu", "Durum" }, { "Kurye", "Kurye" },
            { "TeslimatTarihi", "Teslim Tarihi" }, { "TeslimatSaati", "Teslim Saati" },
            { "UrunNo", "Ürün No" }, { "UrunAdi", "Ürün" }, { "Kategori", "Kategori" },
            { "Fiyat", "Birim Fiyat (₺)" }, { "Miktar", "Miktar" }, { "AraToplam", "Ara Toplam (₺)" }
        };

        /// <summary>
        /// _grid is bound to _veri. _detay is rebound with a new query result each time the
        /// selection changes.
        /// </summary>
        private readonly DataGridView _grid = Ui.Izgara();
        private readonly DataGridView _detay = Ui.Izgara();
        /// <summary>
        /// Index 0 is the "(Tümü)" entry and the statuses follow it, so Suz reads any index of 0 or
        /// less as "no filter".
        /// </summary>
        private readonly ComboBox _cbDurumFiltre = new ComboBox
        {
            DropDownStyle = ComboBoxStyle.DropDownList,
            Width = 170,
            Font = Ui.Yazi
        };
        private readonly ComboBox _cbKurye = new ComboBox
        {
            DropDownStyle = ComboBoxStyle.DropDownList,
            Dock = DockStyle.Fill,
            Font = Ui.Yazi
        };
        /// <summary>
        /// Unlike the filter box, this holds only the Durum.Hepsi entries, so TeslimatKaydet passes
        /// its selected item straight on as the status.
        /// </summary>
        private readonly ComboBox _cbDurum = new ComboBox
        {
            DropDownStyle = ComboBoxStyle.DropDownList,
            Dock = DockStyle.Fill,
            Font = Ui.Yazi
        };
        private readonly Label _lblSecili = new Label { AutoSize = true, Font = Ui.Kalin, ForeColor = Ui.Metin, Margin = new Padding(0, 6, 0, 4) };
        private readonly Label _lblTeslim = new Label { AutoSize = true, Font = Ui.Yazi, ForeColor = Ui.Metin, Margin = new Padding(0, 8, 0, 4) };
        private readonly Label _lblToplam = new Label { AutoSize = true, Font = Ui.Baslik, ForeColor = Ui.Vurgu, Margin = new Padding(0, 4, 0, 0) };

        /// <summary>
        /// Stays null until the first Yenile, which is why Suz returns early when it is null.
        /// </summary>
        private DataTable _veri;
        /// <summary>
        /// Holds the SiparisNo of the order on the right panel, or null if none is shown. Yenile
        /// reselects by this number, and Sil clears it first.
        /// </summary>
        private int? _seciliNo;
        /// <summary>
        /// Set only while Yenile rebinds the grid, so the SelectionChanged events raised by
        /// DataSource and RowFilter changes do not call SecimiGoster on a half-loaded grid.
        /// </summary>
        private bool _yukleniyor;

        // "Yeni Sipariş" butonu bu olayı tetikler.
        public event Action YeniSiparisIstendi;

        public SiparislerSekme()
        {
            Text = "Siparişler";
            BackColor = Ui.Zemin;
            Padding = new Padding(14);
            UseVisualStyleBackColor = false;

            // The left column takes the remaining width, and the right panel is fixed at 320 px.
            var ana = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1 };
            ana.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            ana.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 320f));

            // --- Sol: filtre + buton şeridi, sipariş ızgarası, ürünler ızgarası ---
            var sol = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 4, Margin = new Padding(0, 0, 14, 0) };
            sol.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            sol.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            sol.RowStyles.Add(new RowStyle(SizeType.Percent, 68f));
            sol.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            sol.RowStyles.Add(new RowStyle(SizeType.Percent, 32f));

            var filtreSeridi = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, WrapContents = false, Margin = new Padding(0, 0, 0, 6) };
            filtreSeridi.Controls.Add(Ui.Etiket("Durum:"));
            _cbDurumFiltre.Items.Add("(Tümü)");
            // AddRange takes object[], hence the Cast to object.
            _cbDurumFiltre.Items.AddRange(Durum.Hepsi.Cast<object>().ToArray());
            _cbDurumFiltre.SelectedIndex = 0;
            _cbDurumFiltre.Margin = new Padding(0, 4, 8, 0);
            // Changing the filter only rewrites RowFilter on the loaded table. It runs no database
            // query.
            _cbDurumFiltre.SelectedIndexChanged += (s, e) => Suz();
            filtreSeridi.Controls.Add(_cbDurumFiltre);

            var btnYenile = Ui.Dugme("Yenile");
            btnYenile.Click += (s, e) => Ui.Dene(Yenile);
            var btnYeniSiparis = Ui.Dugme("+ Yeni Sipariş", true);
            // The button only raises the event, and the null-conditional call makes it do nothing
            // when no handler is attached.
            btnYeniSiparis.Click += (s, e) => YeniSiparisIstendi?.Invoke();
            var btnSil = Ui.Dugme("Siparişi Sil");
            btnSil.Click += (s, e) => Ui.Dene(Sil);
            filtreSeridi.Controls.AddRange(new Control[] { btnYenile, btnYeniSiparis, btnSil });
            sol.Controls.Add(filtreSeridi, 0, 0);

            sol.Controls.Add(_grid, 0, 1);

            var baslikUrun = Ui.Etiket("Seçili siparişin ürünleri (SIPARIS_DETAY)", true);
            baslikUrun.Margin = new Padding(0, 12, 0, 6);
            sol.Controls.Add(baslikUrun, 0, 2);
            sol.Controls.Add(_detay, 0, 3);
            ana.Controls.Add(sol, 0, 0);

            // --- Sağ: teslimat + türetilmiş tutar ---
            var sag = new Panel { Dock = DockStyle.Fill, AutoScroll = true };

            // Teslimat (SIPARIS tablosundaki sütunlar — tek tabloya yazılır)
            var grupTeslim = Ui.Grup("Teslimat");
            var tlp = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2, Padding = new Padding(0, 6, 0, 0) };
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120f));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tlp.Controls.Add(Ui.Etiket("Sipariş"));
            tlp.Controls.Add(_lblSecili);

            _cbKurye.Margin = new Padding(0, 4, 0, 4);
            _cbDurum.Margin = new Padding(0, 4, 0, 4);
            _cbDurum.Items.AddRange(Durum.Hepsi.Cast<object>().ToArray());

            tlp.Controls.Add(Ui.Etiket("Kurye"));
            tlp.Controls.Add(_cbKurye);
            tlp.Controls.Add(Ui.Etiket("Durum"));
            tlp.Controls.Add(_cbDurum);
            tlp.Controls.Add(Ui.Etiket("Teslim zamanı"));
            tlp.Controls.Add(_lblTeslim);

            grupTeslim.Controls.Add(tlp);

            var bilgi = new Label
            {
                Text = "“Teslim Edildi” seçilip kaydedilince teslim tarihi ve saati otomatik yazılır. “Yolda” ve “Teslim Edildi” için kurye gerekir.",
                Dock = DockStyle.Top,
                Font = Ui.Yazi,
                ForeColor = Ui.Soluk,
                AutoSize = false,
                Height = 64,
                Padding = new Padding(0, 8, 0, 0)
            };
            grupTeslim.Controls.Add(bilgi);
            // Top-docked controls stack from the back of the z-order, so moving the note to the
            // front places it below the table; alt is placed below the note in the same way.
            bilgi.BringToFront();

            var btnTeslimatKaydet = Ui.Dugme("Teslimatı Kaydet", true);
            btnTeslimatKaydet.Click += (s, e) => Ui.Dene(TeslimatKaydet);
            var alt = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(0, 4, 0, 0) };
            alt.Controls.Add(btnTeslimatKaydet);
            grupTeslim.Controls.Add(alt);
            alt.BringToFront();

            var grupTutar = Ui.Grup("Toplam tutar (türetilmiş)");
            var inner = new FlowLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                Padding = new Padding(0, 6, 0, 0)
            };
            inner.Controls.Add(_lblToplam);
            inner.Controls.Add(new Label
            {
                Text = "Σ Miktar × Fiyat; tabloda saklanmaz.",
                AutoSize = true,
                ForeColor = Ui.Soluk,
                Font = Ui.Yazi
            });
            grupTutar.Controls.Add(inner);
            sag.Controls.Add(grupTutar);
            sag.Controls.Add(grupTeslim);

            ana.Controls.Add(sag, 1, 0);
            Controls.Add(ana);

            // SecimiGoster is skipped during a reload, and Yenile calls it once the reload ends.
            _grid.SelectionChanged += (s, e) => { if (!_yukleniyor) Ui.Dene(SecimiGoster); };
        }

        /// <summary>
        /// Sekme her seçildiğinde güvenle çağrılabilecek yenileme. Yalnızca bu sekmenin verisini yeniler.
        /// </summary>
        public void Yenile()
        {
            // The couriers are queried again on every refresh. The & operator is Access-style
            // string concatenation for the display text.
            var kuryeler = Db.Sorgu(
                "SELECT KuryeID, Ad & ' ' & Soyad & ' (' & AracTuru & ')' AS Gorunen FROM KURYE ORDER BY Ad, Soyad");
            // A placeholder row with a DBNull key goes in at index 0, so "(atanmadı)" is the first
            // choice; SecimiGoster selects index 0 for orders with no courier.
            var bos = kuryeler.NewRow();
            bos["KuryeID"] = DBNull.Value;
            bos["Gorunen"] = "(atanmadı)";
            kuryeler.Rows.InsertAt(bos, 0);
            Ui.ComboDoldur(_cbKurye, kuryeler, "KuryeID", "Gorunen");

            // Seçim sipariş numarasıyla tutulur; yenilemeden sonra aynı sipariş yeniden seçilir.
            var eski = _seciliNo;
            // The try/finally resets the flag even if the query or the binding throws, so later
            // selection changes still update the panel.
            _yukleniyor = true;
            try
            {
                _veri = Db.Sorgu(Islemler.SiparisListeSql);
                _grid.DataSource = _veri;
                Ui.Bicimle(_grid, Basliklar, "KuryeID", "TeslimatTarihi", "TeslimatSaati");
                // The new DataTable has a fresh DefaultView, so the current status filter must be
                // applied again.
                Suz();
            }
            finally
            {
                _yukleniyor = false;
            }

            // If the old order is gone or hidden by the filter, no row stays selected, and the
            // next line falls back to the first row.
            if (eski.HasValue) Ui.SatirSec(_grid, "SiparisNo", eski.Value);
            if (_grid.SelectedRows.Count == 0 && _grid.Rows.Count > 0) _grid.Rows[0].Selected = true;

            // This call is explicit because the selection events raised during the load were
            // ignored.
            SecimiGoster();
            Ui.DurumYaz($"Siparişler: {_veri.Rows.Count} kayıt");
        }

        private void Suz()
        {
            if (_veri == null) return;
            // This is DataView expression syntax, with single quotes doubled. For example,
            // choosing "Yolda" gives TeslimatDurumu = 'Yolda'.
            _veri.DefaultView.RowFilter = _cbDurumFiltre.SelectedIndex <= 0
                ? ""
                : "TeslimatDurumu = '" + ((string)_cbDurumFiltre.SelectedItem).Replace("'", "''") + "'";
        }

        /// <summary>
        /// The right panel then follows through the grid's SelectionChanged handler, not by a
        /// direct call.
        /// </summary>
        public void Sec(int siparisNo)
        {
            Ui.SatirSec(_grid, "SiparisNo", siparisNo);
        }

        private void SecimiGoster()
        {
            // A row that is not bound to a DataRowView counts the same as no selection and clears
            // the panel.
            var satir = _grid.SelectedRows.Count > 0 ? _grid.SelectedRows[0].DataBoundItem as DataRowView : null;
            if (satir == null)
            {
                _seciliNo = null;
                _lblSecili.Text = "—";
                _lblTeslim.Text = "—";
                _lblToplam.Text = "—";
                _detay.DataSource = null;
                return;
            }

            _seciliNo = Convert.ToInt32(satir["SiparisNo"]);
            _lblSecili.Text = $"No {_seciliNo} · {satir["Musteri"]}";

            // A DBNull SelectedValue does not reliably pick the placeholder row, so the next line
            // forces index 0 for orders with no courier.
            _cbKurye.SelectedValue = satir["KuryeID"] is DBNull ? DBNull.Value : satir["KuryeID"];
            if (satir["KuryeID"] is DBNull) _cbKurye.SelectedIndex = 0;
            _cbDurum.SelectedItem = Convert.ToString(satir["TeslimatDurumu"]);
            // A stored status that is not in the list leaves the index at -1. The first status is
            // then shown, and saving without a change writes that status.
            if (_cbDurum.SelectedIndex < 0 && _cbDurum.Items.Count > 0) _cbDurum.SelectedIndex = 0;

            // The date is shown as dd.MM.yyyy, followed by two spaces and HH:mm when a time
            // exists. A time without a date is not shown.
            _lblTeslim.Text = satir["TeslimatTarihi"] is DBNull
                ? "—"
                : (Convert.ToDateTime(satir["TeslimatTarihi"]).ToString("dd.MM.yyyy")
                   + (satir["TeslimatSaati"] is DBNull ? "" : "  " + Convert.ToDateTime(satir["TeslimatSaati"]).ToString("HH:mm")));

            // The items are fetched from the database on every selection change, using the order
            // number as the query parameter.
            _detay.DataSource = Db.Sorgu(Islemler.SiparisDetaySql, _seciliNo.Value);
            Ui.Bicimle(_detay, Basliklar);

            // The total comes from the ToplamTutar column of the list query, not from the item
            // grid. A DBNull value is shown as 0.
            decimal toplam = satir["ToplamTutar"] is DBNull ? 0m : Convert.ToDecimal(satir["ToplamTutar"]);
            _lblToplam.Text = $"{toplam:N2} ₺";
        }

        private void TeslimatKaydet()
        {
            if (_seciliNo == null) throw new KullaniciHatasi("Önce listeden bir sipariş seçin.");

            // SelectedValue may arrive as int or as another numeric type, so the next check
            // converts any value that is not null and not DBNull. The placeholder row leaves kurye
            // null.
            int? kurye = _cbKurye.SelectedValue is int ? (int)_cbKurye.SelectedValue : (int?)null;
            if (_cbKurye.SelectedValue != null && !(_cbKurye.SelectedValue is DBNull) && kurye == null)
                kurye = Convert.ToInt32(_cbKurye.SelectedValue);

            string durum = (string)_cbDurum.SelectedItem;
            // The number is copied before Yenile, because Yenile may change _seciliNo.
            int no = _seciliNo.Value;
            Islemler.TeslimatGuncelle(no, kurye, durum);
            // Yenile reselects this order through _seciliNo, so the panel shows the saved values.
            // A status filter may hide it, so the message names the order kept in no.
            Yenile();
            Ui.DurumYaz($"Sipariş {no}: teslimat güncellendi ({durum}).");
        }

        private void Sil()
        {
            if (_seciliNo == null) throw new KullaniciHatasi("Silmek için listeden bir sipariş seçin.");
            if (!Ui.Onay($"{_seciliNo} numaralı sipariş ve ürün satırları (SIPARIS_DETAY) silinsin mi?\n" +
                         "Bu işlem geri alınamaz."))
                return;

            // The number is kept for the status message because _seciliNo is cleared before the
            // reload.
            int silinen = _seciliNo.Value;
            Islemler.SiparisSil(silinen);
            // Clearing it stops Yenile from searching for the deleted order, so the first
            // remaining row gets selected.
            _seciliNo = null;
            Yenile();
            Ui.DurumYaz($"Sipariş {silinen} silindi.");
        }
    }
}
