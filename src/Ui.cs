/*
 * Holds the shared palette, fonts and factory methods that give every screen the same look. Izgara
 * builds read-only grids; after data is bound, Bicimle renames, hides and formats columns and then
 * calls Sigdir to size them from their content. Scale multiplies pixel sizes by ScaleFactor at the
 * moment it is called, so ScaleFactor must be set before controls are built. Dene and Hata turn
 * exceptions into message boxes, showing KullaniciHatasi as a warning and anything else as an
 * error, and DurumYaz does nothing until a status-bar writer is assigned to it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RestoranSiparis;

/// <summary>Uygulamanın ortak renk/yazı tipi tanımları ve küçük yardımcı üretici metotları.</summary>
static class Ui
{
    /// <summary>
    /// Vurgu is the primary-button background and border; VurguAcik is the selected-row background
    /// in grids.
    /// </summary>
    public static readonly Color Vurgu = Color.FromArgb(0xB2, 0x3A, 0x26);
    public static readonly Color VurguAcik = Color.FromArgb(250, 236, 231);
    public static readonly Color Zemin = Color.FromArgb(250, 246, 240);
    public static readonly Color Cizgi = Color.FromArgb(230, 222, 212);
    public static readonly Color Metin = Color.FromArgb(40, 38, 36);
    public static readonly Color Soluk = Color.FromArgb(110, 106, 100);

    public static readonly Font Yazi = new("Segoe UI", 10F);
    public static readonly Font Kalin = new("Segoe UI Semibold", 10F);
    public static readonly Font Baslik = new("Segoe UI Semibold", 15F);
    public static readonly Font Kod = new("Consolas", 10.5F);

    /// <summary>Durum çubuğuna mesaj yazan delege.</summary>
    public static Action<string> DurumYaz = _ => { };

    /// <summary>Çalışma anındaki DPI ölçeği (1.0 = %100).</summary>
    public static float ScaleFactor = 1f;

    /// <summary>Piksel değerini <see cref="ScaleFactor"/> ile ölçekleyip yuvarlar.</summary>
    public static int Scale(int v) => (int)Math.Round(v * ScaleFactor);

    /// <summary>Tüm listeler/tablolar için ortak stilde DataGridView üretir.</summary>
    public static DataGridView Izgara()
    {
        // Header and row heights are scaled once, here: at ScaleFactor 1.5 they become 48 and 42
        // pixels.
        var g = new DataGridView
        {
            Dock = DockStyle.Fill,
            ReadOnly = true,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            AllowUserToResizeRows = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            MultiSelect = false,
            RowHeadersVisible = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            BackgroundColor = Color.White,
            BorderStyle = BorderStyle.FixedSingle,
            CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal,
            GridColor = Cizgi,
            EnableHeadersVisualStyles = false,
            ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing,
            ColumnHeadersHeight = Scale(32),
            ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None,
            Font = Yazi,
            RowTemplate = { Height = Scale(28) }
        };
        // Header selection color equals its background, so clicking a header does not recolor it.
        g.ColumnHeadersDefaultCellStyle = new DataGridViewCellStyle
        {
            BackColor = Color.FromArgb(244, 234, 222),
            ForeColor = Metin,
            Font = Kalin,
            Padding = new Padding(6, 0, 6, 0),
            SelectionBackColor = Color.FromArgb(244, 234, 222)
        };
        g.DefaultCellStyle = new DataGridViewCellStyle
        {
            BackColor = Color.White,
            Font = Yazi,
            ForeColor = Metin,
            Padding = new Padding(6, 0, 6, 0),
            SelectionBackColor = VurguAcik,
            SelectionForeColor = Metin
        };
        g.AlternatingRowsDefaultCellStyle = new DataGridViewCellStyle { BackColor = Color.FromArgb(251, 245, 237) };
        // Biçim uyuşmazlığı gibi veri hatalarında varsayılan hata diyaloğu gösterilmez.
        g.DataError += (_, e) => { e.ThrowException = false; };
        return g;
    }

    /// <summary>Sütun başlıklarını Türkçe ada çevirir, gizli tutulacak alanları işaretler ve para/tarih için biçimleme yapar.</summary>
    public static void Bicimle(DataGridView g, IDictionary<string, string>? basliklar = null, params string[] gizli)
    {
        // Each column gets automatic sorting; renames and hiding are looked up by
        // DataPropertyName, not by header text.
        foreach (DataGridViewColumn c in g.Columns)
        {
            c.SortMode = DataGridViewColumnSortMode.Automatic;
            if (basliklar != null && basliklar.TryGetValue(c.DataPropertyName, out var b)) c.HeaderText = b;
            if (Array.IndexOf(gizli, c.DataPropertyName) >= 0) c.Visible = false;
            var ad = c.DataPropertyName;
            // Decimal columns and the three named amount columns show two decimals grouped by the
            // current culture and align right; other integer types only align right.
            if (c.ValueType == typeof(decimal) || ad == "Fiyat" || ad == "ToplamTutar" || ad == "AraToplam")
            {
                c.DefaultCellStyle.Format = "N2";
                c.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            }
            else if (c.ValueType == typeof(int) || c.ValueType == typeof(short) || c.ValueType == typeof(long))
            {
                c.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            }
            // Adında "Saat" geçen tarih sütunları "HH:mm", diğerleri "dd.MM.yyyy" biçiminde gösterilir.
            bool saatSutunu = ad.IndexOf("Saat", StringComparison.OrdinalIgnoreCase) >= 0;
            // Only DateTime columns are formatted: a column such as "SiparisSaati" contains "Saat"
            // (case-insensitive) and shows "HH:mm", others show the date.
            if (c.ValueType == typeof(DateTime))
            {
                c.DefaultCellStyle.Format = saatSutunu ? "HH:mm" : "dd.MM.yyyy";
            }
        }
        // Sizing runs after formatting so widths are measured from the formatted text.
        Sigdir(g);
    }

    /// <summary>Sayısal, tarih ve kimlik sütunlarını içerik genişliğine sabitler; diğer sütunlar
    /// kalan alanı içerik genişlikleriyle orantılı doldurur.</summary>
    public static void Sigdir(DataGridView g)
    {
        foreach (DataGridViewColumn c in g.Columns)
        {
            if (!c.Visible) continue;
            var ad = c.DataPropertyName ?? "";
            var t = c.ValueType;
            // Name tests are case-sensitive: "SiparisNo" and "MasaID" count as fixed-width,
            // "Masaid" does not.
            bool sayisal = ad.EndsWith("No", StringComparison.Ordinal) || ad.EndsWith("ID", StringComparison.Ordinal) || ad == "Miktar"
                || t == typeof(DateTime) || t == typeof(int) || t == typeof(short) || t == typeof(long)
                || t == typeof(decimal) || t == typeof(double) || t == typeof(float);
            // Measures the header and every cell, not just displayed rows.
            var en = c.GetPreferredWidth(DataGridViewAutoSizeColumnMode.AllCells, true);
            // Where the grid's own measure is smaller than the header (Mono's gives 5 for any
            // column), the header and every cell are measured one by one, with the cell padding.
            var baslik = c.HeaderCell.PreferredSize.Width;
            if (en < baslik)
                en = g.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[c.Index].PreferredSize.Width)
                    .Concat(new[] { baslik }).Max() + g.DefaultCellStyle.Padding.Horizontal;
            // Two scaled pixels are added as slack to every measured width.
            en += Scale(2);
            if (sayisal)
            {
                c.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                // The minimum is the smaller of the content width and 40 scaled pixels, so a
                // 25-pixel column can shrink to 25 but a 120-pixel one only to 40.
                c.MinimumWidth = Math.Min(en, Scale(40));
                c.Width = en;
            }
            else
            {
                c.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                // Fill columns never shrink below their content and share the leftover space by
                // content width, so columns measuring 100 and 300 split it 1:3. Math.Max keeps the
                // weight positive; Math.Min keeps the width and the weights' sum within the grid's
                // limits (65536 pixels, a sum of 65535).
                c.MinimumWidth = Math.Min(en, 65536);
                // With 10 columns each weight is capped at 6553, so ten weights sum to at most
                // 65530.
                c.FillWeight = Math.Max(1, Math.Min(en, 65535 / g.ColumnCount));
            }
        }
        // Doldurma sütunu yoksa son görünür sütun kalan alanı doldurur.
        var son = g.Columns.GetLastColumn(DataGridViewElementStates.Visible, DataGridViewElementStates.None);
        if (son != null && !g.Columns.Cast<DataGridViewColumn>().Any(c => c.Visible && c.AutoSizeMode == DataGridViewAutoSizeColumnMode.Fill))
        {
            // Pinning the minimum to the current width means switching to Fill can only widen this
            // column, never squeeze it below its content.
            son.MinimumWidth = son.Width;
            son.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        }
    }

    /// <summary>
    /// Primary buttons use bold text, the accent background with white text and a darker hover;
    /// others are white with a gray border.
    /// </summary>
    public static Button Dugme(string metin, bool birincil = false)
    {
        var b = new Button
        {
            Text = metin,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Padding = new Padding(10, 4, 10, 4),
            Margin = new Padding(0, 4, 8, 4),
            FlatStyle = FlatStyle.Flat,
            Font = birincil ? Kalin : Yazi,
            BackColor = birincil ? Vurgu : Color.White,
            ForeColor = birincil ? Color.White : Metin,
            Cursor = Cursors.Hand,
            UseVisualStyleBackColor = false
        };
        b.FlatAppearance.BorderColor = birincil ? Vurgu : Color.FromArgb(200, 196, 190);
        b.FlatAppearance.MouseOverBackColor = birincil ? Color.FromArgb(150, 45, 28) : Color.FromArgb(242, 240, 236);
        return b;
    }

    /// <summary>
    /// Bold labels use the main text color, plain ones the muted color.
    /// </summary>
    public static Label Etiket(string metin, bool kalin = false) => new()
    {
        Text = metin,
        AutoSize = true,
        Font = kalin ? Kalin : Yazi,
        ForeColor = kalin ? Metin : Soluk,
        Anchor = AnchorStyles.Left,
        Margin = new Padding(0, 8, 8, 4)
    };

    public static GroupBox Grup(string baslik) => new()
    {
        Text = baslik,
        Font = Kalin,
        ForeColor = Metin,
        Dock = DockStyle.Top,
        AutoSize = true,
        AutoSizeMode = AutoSizeMode.GrowAndShrink,
        Padding = new Padding(12, 8, 12, 10),
        Margin = new Padding(0, 0, 0, 12)
    };

    /// <summary>
    /// The message text comes from Hatalar.Turkce; the title and icon depend only on whether the
    /// exception is a KullaniciHatasi.
    /// </summary>
    public static void Hata(Exception ex)
        => MessageBox.Show(Hatalar.Turkce(ex), ex is KullaniciHatasi ? "Uyarı" : "Hata",
            MessageBoxButtons.OK, ex is KullaniciHatasi ? MessageBoxIcon.Warning : MessageBoxIcon.Error);

    /// <summary>
    /// The default button is No, so pressing Enter does not confirm.
    /// </summary>
    public static bool Onay(string metin)
        => MessageBox.Show(metin, "Onay", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes;

    /// <summary>
    /// Every exception is caught and shown here and none is rethrown, so the caller's handler
    /// continues normally afterwards.
    /// </summary>
    public static void Dene(Action a)
    {
        try { a(); }
        catch (Exception ex) { Hata(ex); }
    }

    /// <summary>Verilen bir anahtar değerine sahip ilk satırı seçer ve görünür alana getirir.</summary>
    public static void SatirSec(DataGridView g, string anahtar, object? deger)
    {
        // A null value leaves the current selection unchanged.
        if (deger == null) return;
        foreach (DataGridViewRow r in g.Rows)
        {
            // Values are compared as strings, so an int 5 matches "5"; rows not bound to a
            // DataRowView are skipped and only the first match is selected.
            if (r.DataBoundItem is DataRowView v && object.Equals(Convert.ToString(v[anahtar]), Convert.ToString(deger)))
            {
                r.Selected = true;
                // The current cell is taken from the first visible column in collection order; if
                // every column is hidden only the row selection changes.
                var ilk = FirstVisible(g, r);
                if (ilk != null) g.CurrentCell = ilk;
                // Scrolls only when the matched row is not already on screen.
                if (r.Index >= 0 && !r.Displayed) g.FirstDisplayedScrollingRowIndex = r.Index;
                return;
            }
        }
    }

    private static DataGridViewCell? FirstVisible(DataGridView g, DataGridViewRow r)
    {
        foreach (DataGridViewColumn c in g.Columns)
            if (c.Visible) return r.Cells[c.Index];
        return null;
    }

    public static void ComboDoldur(ComboBox cb, DataTable t, string deger, string gorunen)
    {
        // Unbinding first lets the new member names be set without being checked against the
        // previous table.
        cb.DataSource = null;
        cb.ValueMember = deger;
        cb.DisplayMember = gorunen;
        cb.DataSource = t;
    }
}
