/*
 * Shows a top strip of six cards with row counts for restaurants, menu items, customers, couriers,
 * active orders and delivered orders. Yenile fills all six through one read session, where active
 * means Hazırlanıyor or Yolda. Any error during a refresh is swallowed, so cards keep their
 * earlier value or the dash placeholder. Each card is a white panel that paints a coloured left
 * stripe and a thin border.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RestoranSiparis
{
    /// <summary>Restoran alanı: anlamlı özet, her listenin üstünde.</summary>
    internal sealed class OzetKartlari : TableLayoutPanel
    {
        /// <summary>
        /// Each card has its own accent colour. The colour is used only for the stripe painted in
        /// OnPaint.
        /// </summary>
        private readonly Kart _restoran = new Kart("Restoran", Ui.Vurgu);
        private readonly Kart _urun = new Kart("Menü ürünü", Color.FromArgb(214, 140, 30));
        private readonly Kart _musteri = new Kart("Müşteri", Color.FromArgb(108, 128, 62));
        private readonly Kart _kurye = new Kart("Kurye", Color.FromArgb(120, 84, 62));
        private readonly Kart _aktif = new Kart("Aktif sipariş", Color.FromArgb(214, 96, 52));
        private readonly Kart _teslim = new Kart("Teslim edilen", Color.FromArgb(70, 120, 110));

        public OzetKartlari()
        {
            Dock = DockStyle.Top;
            Height = 100;
            BackColor = Ui.Zemin;
            // The small right padding works with each card's 12-pixel right margin.
            Padding = new Padding(16, 14, 4, 14);
            ColumnCount = 6;
            RowCount = 1;
            // The six percent widths add up to 100, one column for each card.
            foreach (var w in new float[] { 16, 17, 16, 16, 18, 17 })
                ColumnStyles.Add(new ColumnStyle(SizeType.Percent, w));
            RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            Controls.Add(_restoran, 0, 0); Controls.Add(_urun, 1, 0); Controls.Add(_musteri, 2, 0);
            Controls.Add(_kurye, 3, 0); Controls.Add(_aktif, 4, 0); Controls.Add(_teslim, 5, 0);
        }

        /// <summary>
        /// If a query fails partway, the cards already updated keep their new counts and the rest
        /// keep their old ones.
        /// </summary>
        public void Yenile()
        {
            try
            {
                // The argument passed to DbOturum is false, and one session serves all six counts.
                using (var oturum = new DbOturum(false))
                {
                    _restoran.Sayi = oturum.Say("SELECT COUNT(*) FROM RESTORAN").ToString();
                    _urun.Sayi = oturum.Say("SELECT COUNT(*) FROM MENU_URUNU").ToString();
                    _musteri.Sayi = oturum.Say("SELECT COUNT(*) FROM MUSTERI").ToString();
                    _kurye.Sayi = oturum.Say("SELECT COUNT(*) FROM KURYE").ToString();
                    // The two parameters fill the placeholders in order, so the count covers both
                    // in-progress statuses.
                    _aktif.Sayi = oturum.Say("SELECT COUNT(*) FROM SIPARIS WHERE TeslimatDurumu IN (?, ?)",
                        Durum.Hazirlaniyor, Durum.Yolda).ToString();
                    _teslim.Sayi = oturum.Say("SELECT COUNT(*) FROM SIPARIS WHERE TeslimatDurumu = ?",
                        Durum.TeslimEdildi).ToString();
                }
            }
            catch { /* özet, formu düşürmemeli */ }
        }

        private sealed class Kart : Panel
        {
            private readonly Color _renk;
            /// <summary>
            /// Placed at fixed pixel positions. The count sits above the name label at y = 42.
            /// </summary>
            private readonly Label _sayi = new Label
            {
                AutoSize = true, Font = new Font("Segoe UI Semibold", 17F),
                ForeColor = Ui.Metin, Location = new Point(18, 6)
            };
            private readonly Label _ad = new Label
            {
                AutoSize = true, Font = Ui.Yazi, ForeColor = Ui.Soluk, Location = new Point(20, 42)
            };

            public Kart(string ad, Color renk)
            {
                _renk = renk;
                _ad.Text = ad;
                // An en dash stands in until the first Yenile sets a number.
                _sayi.Text = "–";                       // yenilenene kadar
                Dock = DockStyle.Fill;
                Margin = new Padding(0, 0, 12, 0);
                BackColor = Color.White;
                Height = 72;
                Controls.Add(_sayi);
                Controls.Add(_ad);
                // Double buffering reduces flicker when the stripe and border are repainted.
                DoubleBuffered = true;
            }

            /// <summary>
            /// Write-only, since the card only displays the value it is given.
            /// </summary>
            public string Sayi { set { _sayi.Text = value; } }

            /// <summary>
            /// Draws after the base paint so the stripe and border sit on top of the white
            /// background. Width − 1 and Height − 1 keep the right and bottom border lines inside
            /// the panel.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                using (var fırça = new SolidBrush(_renk))
                    e.Graphics.FillRectangle(fırça, 0, 0, 6, Height);   // sol renk kenarı
                using (var kalem = new Pen(Ui.Cizgi))
                    e.Graphics.DrawRectangle(kalem, 0, 0, Width - 1, Height - 1);
            }
        }
    }
}
