/*
 * Lists ready-made read-only queries in a combo box, copies the chosen one into an editable text
 * box and runs it, showing the returned table in a grid. The list comes from SorguKaynagi.Yukle
 * once per Yenile call sequence: Yenile sets a flag that only Sifirla clears. Selecting an item,
 * the button and F5 all reach Calistir through Ui.Dene, so any thrown error becomes a message box
 * instead of escaping the event handler.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace RestoranSiparis;

/// <summary>Hazır SQL sorgularını okuyup çalıştıran sekme.</summary>
sealed class SqlSekme : TabPage
{
    private readonly ComboBox _cb = new()
    {
        DropDownStyle = ComboBoxStyle.DropDownList, Width = 620, DropDownWidth = 760, Font = Ui.Yazi, MaxDropDownItems = 16
    };
    private readonly TextBox _txt = new()
    {
        Multiline = true, ScrollBars = ScrollBars.Vertical, WordWrap = true, Dock = DockStyle.Fill,
        Font = Ui.Kod, BackColor = Color.FromArgb(252, 251, 249), ForeColor = Ui.Metin,
        AcceptsReturn = true, AcceptsTab = false
    };
    private readonly DataGridView _grid = Ui.Izgara();
    private readonly Label _lblSonuc = new() { AutoSize = true, Font = Ui.Yazi, ForeColor = Ui.Soluk, Margin = new Padding(0, 10, 0, 6) };
    private readonly Label _lblKaynak = new() { AutoSize = true, Font = Ui.Yazi, ForeColor = Ui.Soluk, Margin = new Padding(16, 9, 0, 0) };
    /// <summary>
    /// Set by Yenile so later calls keep the current list and selection; Sifirla clears it to force
    /// a reload.
    /// </summary>
    private bool _yuklendi;

    public SqlSekme()
    {
        Text = "SQL Sorguları";
        BackColor = Ui.Zemin;
        Padding = new Padding(14);
        UseVisualStyleBackColor = false;

        // Only the grid row is percent-sized, so it takes all space left after the toolbar,
        // caption, fixed 160-pixel editor and summary.
        var p = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 5 };
        p.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        p.RowStyles.Add(new RowStyle(SizeType.AutoSize)); // 0 araç çubuğu
        p.RowStyles.Add(new RowStyle(SizeType.AutoSize)); // 1 başlık
        p.RowStyles.Add(new RowStyle(SizeType.Absolute, 160)); // 2 editör

        p.RowStyles.Add(new RowStyle(SizeType.AutoSize)); // 3 özet
        p.RowStyles.Add(new RowStyle(SizeType.Percent, 100)); // 4 ızgara

        var bar = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, WrapContents = false };
        bar.Controls.Add(Ui.Etiket("Sorgu:", true));
        _cb.Margin = new Padding(0, 5, 8, 0);
        bar.Controls.Add(_cb);
        var calistir = Ui.Dugme("Çalıştır  (F5)", true);
        calistir.Click += (_, _) => Ui.Dene(Calistir);
        bar.Controls.Add(calistir);
        bar.Controls.Add(_lblKaynak);
        p.Controls.Add(bar, 0, 0);

        var etk = Ui.Etiket("Sorgu metni (düzenlenebilir; yalnız SELECT çalıştırılır):", false);
        etk.Margin = new Padding(0, 10, 0, 4);
        p.Controls.Add(etk, 0, 1);
        p.Controls.Add(_txt, 0, 2);
        p.Controls.Add(_lblSonuc, 0, 3);
        p.Controls.Add(_grid, 0, 4);
        Controls.Add(p);

        // Choosing a query overwrites any edits in the text box and runs it at once; items that
        // are not HazirSorgu are ignored.
        _cb.SelectedIndexChanged += (_, _) =>
        {
            if (_cb.SelectedItem is HazirSorgu h)
            {
                _txt.Text = h.Metin;
                Ui.Dene(Calistir);
            }
        };
        _txt.KeyDown += (_, e) =>
        {
            // SuppressKeyPress keeps the F5 keystroke from reaching the text box after the query
            // runs.
            if (e.KeyCode == Keys.F5) { e.SuppressKeyPress = true; Ui.Dene(Calistir); }
        };
        KeyDown += (_, e) => { if (e.KeyCode == Keys.F5) Ui.Dene(Calistir); };
    }

    public void Sifirla() => _yuklendi = false;

    /// <summary>Sorgu kaynağındaki güncel sorgu listesini getirir; ilk sorguyu seçip çalıştırır.</summary>
    public void Yenile()
    {
        if (_yuklendi) return;
        _yuklendi = true;
        _cb.Items.Clear();
        foreach (var h in SorguKaynagi.Yukle()) _cb.Items.Add(h);
        _lblKaynak.Text = SorguKaynagi.DosyaYolu != null
            ? "Kaynak: " + System.IO.Path.GetFileName(SorguKaynagi.DosyaYolu)
            : "Kaynak: uygulamaya gömülü sorgular";
        // Items.Clear resets the selection, so setting index 0 raises SelectedIndexChanged and
        // runs the first query; an empty list leaves the grid as it was.
        if (_cb.Items.Count > 0) _cb.SelectedIndex = 0;
    }

    internal void Sec(int i)
    {
        // An index at or past the end of the list is ignored without error.
        if (i < _cb.Items.Count) _cb.SelectedIndex = i;
    }

    private void Calistir()
    {
        // The checks run on the cleaned text, so an empty result does nothing and the prefix test
        // is case-insensitive: "select ..." passes, "WITH ..." is rejected.
        var s = SorguKaynagi.Temizle(_txt.Text);
        if (s.Length == 0) return;
        if (!s.StartsWith("SELECT", StringComparison.OrdinalIgnoreCase) &&
            !s.StartsWith("TRANSFORM", StringComparison.OrdinalIgnoreCase))
            throw new KullaniciHatasi("Bu ekranda yalnız SELECT sorguları çalıştırılır (veri değiştiren sorgular diğer sekmelerden yapılır).");
        // Any semicolon, even one inside a string literal, rejects the query.
        if (s.Contains(";")) throw new KullaniciHatasi("Tek seferde tek sorgu çalıştırılabilir.");

        var sw = Stopwatch.StartNew();
        DataTable t;
        try { t = Db.Sorgu(s); }
        catch { _grid.DataSource = null; _lblSonuc.Text = "Sorgu çalıştırılamadı."; throw; }
        // Unbinding and clearing columns first drops columns left from a previous query of a
        // different shape before Bicimle formats the new ones.
        _grid.DataSource = null;
        _grid.Columns.Clear();
        _grid.DataSource = t;
        Ui.Bicimle(_grid);
        // The stopwatch is read after binding and formatting, so the time shown includes them as
        // well as the query.
        _lblSonuc.Text = $"Sonuç: {t.Rows.Count} satır, {t.Columns.Count} sütun  ·  {sw.ElapsedMilliseconds} ms";
        Ui.DurumYaz($"Sorgu çalıştırıldı: {t.Rows.Count} satır.");
    }
}
