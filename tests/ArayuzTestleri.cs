/*
 * Drives the main form end to end under xUnit. Each test first calls Ortak.Kopya, whose returned
 * path the last test compares with Db.DbPath, then opens AnaForm through Ac. It finds controls
 * with Ortak.Bul and Ortak.Hepsi by type or property, presses buttons with PerformClick, and
 * checks both the controls and the rows read back through Db. The expected counts, and 7 as the
 * next order number, come from that database's rows. Private members (SqlSekme.Calistir,
 * LinkLabel.OnLinkClicked) are reached by reflection, so their exceptions arrive wrapped in
 * TargetInvocationException.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace RestoranSiparis.Tests
{
    public class ArayuzTestleri
    {
        /// <summary>
        /// Show followed by DoEvents lets the pending load-time messages run before anything is
        /// asserted; the caller disposes the form through using.
        /// </summary>
        private static AnaForm Ac()
        {
            var f = new AnaForm();
            f.Show();
            Application.DoEvents();
            return f;
        }

        [Fact]
        public void AnaPencereSekmeleriKartlariVeDosyayiGosterir()
        {
            var yol = Ortak.Kopya();
            using (var f = Ac())
            {
                Assert.Equal(new[] { "Restoranlar", "Menü Ürünleri", "Müşteriler", "Kuryeler", "Siparişler", "Yeni Sipariş", "SQL Sorguları" },
                    f.Sekmeler.TabPages.Cast<TabPage>().Select(t => t.Text));
                Assert.Contains(Ortak.Bul<StatusStrip>(f).Items.Cast<ToolStripItem>(),
                    i => i.Text == Path.GetFileName(yol) + "  ·  Microsoft.ACE.OLEDB.16.0");
                // Keeps the labels at even positions, the first of each pair. The query is lazy,
                // so the second Assert.Equal enumerates it again and reads the labels' current
                // text.
                var kartlar = Ortak.Hepsi(Ortak.Bul<OzetKartlari>(f)).OfType<Label>().Where((l, i) => i % 2 == 0);
                Assert.Equal(new[] { "3", "11", "4", "3", "3", "2" }, kartlar.Select(l => l.Text));

                // Every status message refreshes the cards.
                Islemler.SiparisOlustur(1, 2, new[] { (5, 1) });
                Ui.DurumYaz("yeni");
                Assert.Equal(new[] { "3", "11", "4", "3", "4", "2" }, kartlar.Select(l => l.Text));

                // Number columns open at least as wide as their header.
                var no = Ortak.Bul<DataGridView>(f.Sekmeler.TabPages[0]).Columns["RestoranNo"];
                // The failure message carries the actual width in pixels.
                Assert.True(no.Width >= no.HeaderCell.PreferredSize.Width, no.Width + " px");
            }
        }

        [Fact]
        public void MenuUrunuFormdanEklenirVeAranir()
        {
            Ortak.Kopya();
            using (var f = Ac())
            {
                f.Sekmeler.SelectedIndex = 1;
                var sekme = f.Sekmeler.TabPages[1];
                Ortak.Dugme(sekme, "Yeni").PerformClick();
                Ortak.Bul<TextBox>(sekme, t => !t.ReadOnly && t.MaxLength == 60).Text = "Lahmacun";
                Ortak.Bul<ComboBox>(sekme, c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = "Pide";
                Ortak.Bul<NumericUpDown>(sekme).Value = 95.5m;
                Ortak.Bul<ComboBox>(sekme, c => c.DropDownStyle == ComboBoxStyle.DropDownList).SelectedIndex = 1;
                Ortak.Dugme(sekme, "Kaydet").PerformClick();

                var satir = Db.Sorgu("SELECT * FROM MENU_URUNU WHERE UrunAdi = 'Lahmacun'").Rows[0];
                Assert.Equal(("Pide", 95.5m, 2), ((string)satir["Kategori"], (decimal)satir["Fiyat"], Convert.ToInt32(satir["RestoranNo"])));

                // The 240-pixel box filters the grid; the lower-case fragment "lahma" must leave
                // only the Lahmacun row.
                Ortak.Bul<TextBox>(sekme, t => t.Width == 240).Text = "lahma";
                Assert.Single(Ortak.Bul<DataGridView>(sekme).Rows.Cast<DataGridViewRow>());
            }
        }

        [Fact]
        public void YeniSiparisKaydedilirVeSiparislerdeSecilir()
        {
            Ortak.Kopya();
            using (var f = Ac())
            {
                f.Sekmeler.SelectedTab = f.Siparisler;
                Ortak.Dugme(f.Siparisler, "+ Yeni Sipariş").PerformClick();
                Assert.Same(f.YeniSiparis, f.Sekmeler.SelectedTab);

                // OrnekSepet gives the first three products with quantities 1, 2 and 3. The first
                // grid found is the menu, so its row 0 is added again with the default quantity of
                // 1, raising the first line to 2.
                f.YeniSiparis.OrnekSepet();
                Ortak.Bul<DataGridView>(f.YeniSiparis).Rows[0].Selected = true;
                Ortak.Dugme(f.YeniSiparis, "Sepete Ekle").PerformClick();
                Ortak.Dugme(f.YeniSiparis, "Siparişi Kaydet").PerformClick();

                // Saving hands the view back to Siparişler with the new order 7 selected.
                Assert.Same(f.Siparisler, f.Sekmeler.SelectedTab);
                Assert.Equal(1, Db.Say("SELECT MusteriID FROM SIPARIS WHERE SiparisNo = 7"));
                // The sample cart is the first three menu items, 1, 2 and 3 of them; the first is added once more.
                Assert.Equal(new[] { 2, 2, 3 }, Db.Sorgu("SELECT Miktar FROM SIPARIS_DETAY WHERE SiparisNo = 7 ORDER BY Miktar")
                    .Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])));
                var secili = (DataRowView)Ortak.Bul<DataGridView>(f.Siparisler).SelectedRows[0].DataBoundItem;
                Assert.Equal(7, Convert.ToInt32(secili["SiparisNo"]));
                Assert.Equal("Hazırlanıyor", secili["TeslimatDurumu"]);
            }
        }

        [Fact]
        public void RestoranDegisinceSepetBosalir()
        {
            Ortak.Kopya();
            using (var f = Ac())
            {
                f.Sekmeler.SelectedTab = f.YeniSiparis;
                f.YeniSiparis.OrnekSepet();
                // The cart grid is added to the layout after the menu grid, so it is the last one
                // found.
                var sepet = Ortak.Hepsi(f.YeniSiparis).OfType<DataGridView>().Last();
                Assert.Equal(3, sepet.Rows.Count);
                f.YeniSiparis.Yenile();
                Assert.Equal(3, sepet.Rows.Count);
                // The second combo box is the restaurant list; picking another restaurant goes
                // through SelectedIndexChanged and MenuYukle, which empties the cart.
                Ortak.Hepsi(f.YeniSiparis).OfType<ComboBox>().ElementAt(1).SelectedIndex = 2;
                Assert.Equal(0, sepet.Rows.Count);
            }
        }

        [Fact]
        public void SqlSekmesiSelectCalistirirDigerleriniReddeder()
        {
            Ortak.Kopya();
            using (var f = Ac())
            {
                f.Sekmeler.SelectedTab = f.Sql;
                f.Sql.Sec(2);
                Assert.Contains(Ortak.Hepsi(f.Sql).OfType<Label>(), l => l.Text.StartsWith("Sonuç: 3 satır, 4 sütun"));
                Assert.Contains(Ortak.Bul<ComboBox>(f.Sql).Items.Cast<HazirSorgu>(), h => h.Baslik == "Kayıtlı sorgu: AKTIF_SIPARISLER");

                var calistir = typeof(SqlSekme).GetMethod("Calistir", BindingFlags.NonPublic | BindingFlags.Instance);
                var metin = Ortak.Bul<TextBox>(f.Sql);
                foreach (var sql in new[] { "DELETE FROM KURYE", "SELECT 1; SELECT 2" })
                {
                    metin.Text = sql;
                    // The reflected call wraps the thrown error, so the inner exception must be
                    // KullaniciHatasi both for a DELETE and for two statements.
                    var ex = Assert.Throws<TargetInvocationException>(() => calistir.Invoke(f.Sql, null));
                    Assert.IsType<KullaniciHatasi>(ex.InnerException);
                }
                // The count is still 3, so the DELETE never ran.
                Assert.Equal(3, Db.Say("SELECT COUNT(*) FROM KURYE"));
            }
        }

        [Fact]
        public void CalisirkenVeritabaniDegistirilir()
        {
            var ikinci = Ortak.Kopya();
            // The marker restaurant goes into the first copy before the second Kopya call; the
            // form then opens with the second copy current.
            Db.Calistir("INSERT INTO RESTORAN (RestoranAdi) VALUES (?)", "İkinci Dosya Lokantası");
            Ortak.Kopya();
            using (var f = Ac())
            {
                var baglanti = Ortak.Bul<LinkLabel>(f);
                Ortak.DosyaSec(ikinci);
                // Calling OnLinkClicked by reflection raises LinkClicked as a user click would,
                // and it picks up the path preset by DosyaSec.
                typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(baglanti, new object[] { new LinkLabelLinkClickedEventArgs(null) });

                Assert.Equal(ikinci, Db.DbPath);
                Assert.Contains(Ortak.Bul<StatusStrip>(f).Items.Cast<ToolStripItem>(), i => i.Text.StartsWith(Path.GetFileName(ikinci)));
                // The marker row in the restaurants grid shows that the tab was reloaded from the
                // chosen file.
                Assert.Contains(Ortak.Bul<DataGridView>(f.Sekmeler.TabPages[0]).Rows.Cast<DataGridViewRow>(),
                    r => (string)r.Cells["RestoranAdi"].Value == "İkinci Dosya Lokantası");
            }
        }
    }
}
