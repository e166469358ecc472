/*
 * Builds the New Order tab. Yenile fills the customer and restaurant combo boxes from MUSTERI and
 * RESTORAN. A restaurant choice loads that restaurant's MENU_URUNU rows into the left grid, and
 * the buttons copy menu rows into _sepetVeri, an in-memory DataTable that backs the right grid.
 * Every change to the cart ends in SepetGoster, which reformats the grid and recomputes the total.
 * Kaydet sends only product numbers and quantities to Islemler.SiparisOlustur, empties the cart
 * once that call returns, and raises SiparisKaydedildi with the new number.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace RestoranSiparis
{
    /// <summary>
    /// Yeni Sipariş sekmesi: müşteri ve restoran seçilir, restoranın menüsünden sepet kurulur ve
    /// sepet Islemler.SiparisOlustur ile tek işlemde sipariş olarak kaydedilir.
    /// </summary>
    internal sealed class YeniSiparisSekme : TabPage
    {
        private readonly ComboBox _cbMusteri = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260, Font = Ui.Yazi };
        private readonly ComboBox _cbRestoran = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260, Font = Ui.Yazi };
        private readonly DataGridView _menu = Ui.Izgara();
        private readonly DataGridView _sepet = Ui.Izgara();
        /// <summary>
        /// Each add is between 1 and 99, but Ekle adds onto an existing line, so one cart line can
        /// go past 99 (60 then 60 gives 120).
        /// </summary>
        private readonly NumericUpDown _miktar = new NumericUpDown { Minimum = 1, Maximum = 99, Value = 1, Width = 70, Font = Ui.Yazi };
        private readonly Label _lblToplam = new Label { AutoSize = true, Font = Ui.Baslik, ForeColor = Ui.Vurgu, Margin = new Padding(0, 4, 0, 0) };
        /// <summary>
        /// The cart itself; the right grid is bound to it, so each row change shows at once.
        /// </summary>
        private readonly DataTable _sepetVeri = new DataTable();
        /// <summary>The restaurant the cart's items come from; another choice empties the cart.</summary>
        private object _sepetRestoran;
        /// <summary>
        /// True only while Yenile refills the combo boxes, so the restaurant's SelectedIndexChanged
        /// does not reload the menu, or clear the cart, for each item the refill selects.
        /// </summary>
        private bool _yukleniyor;

        /// <summary>Kaydedilen siparişin numarasıyla tetiklenir.</summary>
        public event Action<int> SiparisKaydedildi;

        public YeniSiparisSekme()
        {
            Text = "Yeni Sipariş";
            BackColor = Ui.Zemin;
            Padding = new Padding(14);
            UseVisualStyleBackColor = false;

            _sepetVeri.Columns.Add("UrunNo", typeof(int));
            _sepetVeri.Columns.Add("UrunAdi", typeof(string));
            _sepetVeri.Columns.Add("Fiyat", typeof(decimal));
            _sepetVeri.Columns.Add("Miktar", typeof(int));
            // An expression column: it is computed, not stored, and follows Miktar when Ekle
            // raises it, so 2 × 75,00 reads 150,00.
            _sepetVeri.Columns.Add("AraToplam", typeof(decimal), "Miktar * Fiyat");

            // Four rows: the selection bar, the headings, the two grids (which take all remaining
            // height) and the button bars.
            var ana = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 4 };
            ana.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            ana.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            ana.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            ana.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            ana.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            ana.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // --- Üst: müşteri ve restoran seçimi ---
            var secim = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, WrapContents = false, Margin = new Padding(0, 0, 0, 6) };
            _cbMusteri.Margin = new Padding(0, 4, 16, 0);
            _cbRestoran.Margin = new Padding(0, 4, 8, 0);
            secim.Controls.AddRange(new Control[] { Ui.Etiket("Müşteri:"), _cbMusteri, Ui.Etiket("Restoran:"), _cbRestoran });
            ana.Controls.Add(secim, 0, 0);
            ana.SetColumnSpan(secim, 2);

            // --- Sol: restoranın menüsü ---
            var baslikMenu = Ui.Etiket("Restoranın menüsü (MENU_URUNU)", true);
            baslikMenu.Margin = new Padding(0, 12, 0, 6);
            ana.Controls.Add(baslikMenu, 0, 1);
            _menu.Margin = new Padding(0, 0, 14, 0);
            ana.Controls.Add(_menu, 0, 2);
            var ekle = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, WrapContents = false };
            _miktar.Margin = new Padding(0, 8, 8, 0);
            var btnEkle = Ui.Dugme("Sepete Ekle", true);
            btnEkle.Click += (s, e) => Ui.Dene(SepeteEkle);
            ekle.Controls.AddRange(new Control[] { Ui.Etiket("Miktar:"), _miktar, btnEkle });
            ana.Controls.Add(ekle, 0, 3);

            // --- Sağ: sepet, toplam ve kaydetme ---
            var baslikSepet = Ui.Etiket("Sepet (SIPARIS_DETAY)", true);
            baslikSepet.Margin = new Padding(0, 12, 0, 6);
            ana.Controls.Add(baslikSepet, 1, 1);
            ana.Controls.Add(_sepet, 1, 2);
            var alt = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, WrapContents = false };
            var btnCikar = Ui.Dugme("Satırı Çıkar");
            btnCikar.Click += (s, e) => Ui.Dene(SatirCikar);
            var btnKaydet = Ui.Dugme("Siparişi Kaydet", true);
            btnKaydet.Click += (s, e) => Ui.Dene(Kaydet);
            alt.Controls.AddRange(new Control[] { btnCikar, btnKaydet, Ui.Etiket("Toplam:", true), _lblToplam });
            ana.Controls.Add(alt, 1, 3);
            Controls.Add(ana);

            _sepet.DataSource = _sepetVeri;
            // Skipped while Yenile is filling, because Yenile calls MenuYukle itself once both
            // lists are settled.
            _cbRestoran.SelectedIndexChanged += (s, e) => { if (!_yukleniyor) Ui.Dene(MenuYukle); };
        }

        /// <summary>Müşteri ve restoran listelerini yeniler; seçimler hâlâ varsa korunur.</summary>
        public void Yenile()
        {
            // The current choices are read before the lists are refilled so they can be restored
            // afterwards.
            var musteri = _cbMusteri.SelectedValue;
            var restoran = _cbRestoran.SelectedValue;
            _yukleniyor = true;
            try
            {
                Ui.ComboDoldur(_cbMusteri, Db.Sorgu(
                    "SELECT MusteriID, Ad & ' ' & Soyad AS Gorunen FROM MUSTERI ORDER BY Ad, Soyad"), "MusteriID", "Gorunen");
                Ui.ComboDoldur(_cbRestoran, Db.Sorgu(
                    "SELECT RestoranNo, RestoranAdi FROM RESTORAN ORDER BY RestoranAdi"), "RestoranNo", "RestoranAdi");
                foreach (var (cb, deger) in new[] { (_cbMusteri, musteri), (_cbRestoran, restoran) })
                {
                    // If the old value is no longer listed and nothing ends up selected, the first
                    // item is taken; an empty list keeps no selection.
                    if (deger != null) cb.SelectedValue = deger;
                    if (cb.SelectedIndex < 0 && cb.Items.Count > 0) cb.SelectedIndex = 0;
                }
            }
            finally { _yukleniyor = false; }
            // Runs outside the flag, exactly once; with the same restaurant still chosen the cart
            // survives a refresh.
            MenuYukle();
        }

        private void MenuYukle()
        {
            var restoran = _cbRestoran.SelectedValue;
            // Bir siparişteki ürünler tek restorandan olur: restoran değişince sepet boşalır.
            if (!Equals(restoran, _sepetRestoran)) _sepetVeri.Rows.Clear();
            _sepetRestoran = restoran;
            _menu.DataSource = Db.Sorgu(
                "SELECT UrunNo, UrunAdi, Kategori, Fiyat FROM MENU_URUNU WHERE RestoranNo = ? ORDER BY Kategori, UrunAdi",
                Convert.ToInt32(restoran));
            Ui.Bicimle(_menu, SiparislerSekme.Basliklar);
            // Also redraws the total after a possible clear.
            SepetGoster();
        }

        private void SepeteEkle()
        {
            // A selected row is required, and it must be bound to a DataRowView; otherwise the
            // user gets a KullaniciHatasi message.
            if (!(_menu.SelectedRows.Count > 0 && _menu.SelectedRows[0].DataBoundItem is DataRowView urun))
                throw new KullaniciHatasi("Sepete eklemek için menüden bir ürün seçin.");
            Ekle(urun, (int)_miktar.Value);
        }

        /// <summary>Aynı ürün yeniden eklenirse miktarı artar.</summary>
        private void Ekle(DataRowView urun, int miktar)
        {
            int no = Convert.ToInt32(urun["UrunNo"]);
            // A linear search by product number merges repeats: adding product 1 twice with
            // quantity 2 leaves one line of 4.
            var satir = _sepetVeri.Rows.Cast<DataRow>().FirstOrDefault(r => (int)r["UrunNo"] == no);
            if (satir != null) satir["Miktar"] = (int)satir["Miktar"] + miktar;
            else _sepetVeri.Rows.Add(no, urun["UrunAdi"], Convert.ToDecimal(urun["Fiyat"]), miktar);
            SepetGoster();
        }

        private void SatirCikar()
        {
            if (!(_sepet.SelectedRows.Count > 0 && _sepet.SelectedRows[0].DataBoundItem is DataRowView satir))
                throw new KullaniciHatasi("Çıkarmak için sepetten bir satır seçin.");
            // Nothing here accepts changes, so cart rows stay in the Added state and Delete
            // removes them from the table outright; the later scans of Rows therefore never meet a
            // deleted row.
            satir.Row.Delete();
            SepetGoster();
        }

        private void SepetGoster()
        {
            Ui.Bicimle(_sepet, SiparislerSekme.Basliklar, "UrunNo");
            decimal toplam = _sepetVeri.Rows.Cast<DataRow>().Sum(r => (decimal)r["AraToplam"]);
            _lblToplam.Text = $"{toplam:N2} ₺";
        }

        /// <summary>
        /// Boş sepet, bulunamayan müşteri veya restoran gibi ret gerekçeleri SiparisOlustur'dan
        /// Türkçe mesaj olarak gelir.
        /// </summary>
        private void Kaydet()
        {
            // Only product number and quantity travel on; the cart's names and prices are not
            // passed to SiparisOlustur.
            var kalemler = _sepetVeri.Rows.Cast<DataRow>()
                .Select(r => (UrunNo: (int)r["UrunNo"], Miktar: (int)r["Miktar"])).ToList();
            // A combo with no selection passes 0, since Convert.ToInt32(null) is 0.
            int no = Islemler.SiparisOlustur(Convert.ToInt32(_cbMusteri.SelectedValue),
                                             Convert.ToInt32(_cbRestoran.SelectedValue), kalemler);
            // The cart is cleared only after SiparisOlustur returned; if it throws, the cart stays
            // as it was for correction.
            _sepetVeri.Rows.Clear();
            SepetGoster();
            SiparisKaydedildi?.Invoke(no);
            Ui.DurumYaz($"Sipariş {no} kaydedildi.");
        }

        /// <summary>Ekran görüntüsü için: seçili restoranın ilk ürünlerinden örnek sepet; bir şey kaydetmez.</summary>
        internal void OrnekSepet()
        {
            // The sample takes the first three menu rows, or fewer if the menu is shorter, with
            // quantities 1, 2 and 3, ignoring the selection and _miktar.
            _sepetVeri.Rows.Clear();
            var urunler = _menu.Rows.Cast<DataGridViewRow>().Select(r => r.DataBoundItem).OfType<DataRowView>().Take(3).ToList();
            for (int i = 0; i < urunler.Count; i++) Ekle(urunler[i], i + 1);
        }
    }
}
