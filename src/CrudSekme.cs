/*
 * Builds a tab page that edits one database table. On the left is a searchable grid; on the right
 * is an input form generated from the Alan descriptors, plus an optional phone list for a child
 * table. Yenile fills the combo sources, runs the list query, binds the grid and reselects the
 * previous key. Each grid selection change calls SecimiGoster, which copies the selected row into
 * the form and reloads its phones. Kaydet and Sil read the form, call Islemler and then call
 * Yenile, so the grid and form show the stored state again. _seciliNo is the shared state: null
 * means the form holds a new record, and any other value is the key of the record being edited.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace RestoranSiparis {
    // Bir tablo için ekran: kayıt listesi + sağda ekleme/düzenleme formu + isteğe bağlı telefon listesi.
    internal sealed class CrudSekme : TabPage {
        /// <summary>
        /// _tekilAd is the singular record name used in the group title and in status and error
        /// messages; a null _telTablo leaves the phone group out entirely.
        /// </summary>
        private readonly string _tablo, _anahtar, _anahtarEtiket, _listeSql, _telTablo, _tekilAd;
        private readonly List<Alan> _alanlar;
        /// <summary>
        /// Column names that are hidden in the grid and also left out of the search filter.
        /// </summary>
        private readonly string[] _gizli;
        /// <summary>
        /// Maps column names to grid header captions, built from the key label, then the field
        /// labels, then the extra headers, with later entries overwriting earlier ones.
        /// </summary>
        private readonly Dictionary<string, string> _basliklar;
        private readonly DataGridView _grid = Ui.Izgara();
        private readonly TextBox _txtNo = new TextBox { ReadOnly = true, Width = 120, Font = Ui.Yazi, BackColor = Color.FromArgb(244, 242, 239) };
        private readonly Label _lblMod = new Label { AutoSize = true, Font = Ui.Yazi, ForeColor = Ui.Soluk, Margin = new Padding(8, 8, 0, 0) };
        private readonly TextBox _txtAra = new TextBox { Width = 240, Font = Ui.Yazi };
        private readonly ListBox _lstTel = new ListBox { Height = 110, Width = 300, Font = Ui.Yazi, IntegralHeight = false };
        private readonly TextBox _txtTel = new TextBox { Width = 180, Font = Ui.Yazi, MaxLength = 15 };
        /// <summary>
        /// Result of the last list query; it stays null until the first Yenile, which is why Suz
        /// checks it.
        /// </summary>
        private DataTable _veri;
        /// <summary>
        /// Kaydet passes this key to Islemler.Kaydet, so a null value means insert and a number
        /// means update of that row; the phone actions also need it.
        /// </summary>
        private int? _seciliNo;
        /// <summary>
        /// Set while the grid is rebound or cleared from code, so that the SelectionChanged handler
        /// skips the intermediate selections those steps raise.
        /// </summary>
        private bool _yukleniyor;

        public CrudSekme(string baslik, string tekilAd, string tablo, string anahtar, string anahtarEtiket,
            string listeSql, IEnumerable<Alan> alanlar, string telefonTablosu = null,
            Dictionary<string, string> ekBasliklar = null, params string[] gizli) {
            Text = baslik;
            _tekilAd = tekilAd;
            _tablo = tablo; _anahtar = anahtar; _anahtarEtiket = anahtarEtiket;
            _listeSql = listeSql; _alanlar = alanlar.ToList(); _telTablo = telefonTablosu;
            _gizli = gizli;
            // The key column's caption goes in first, so a field or an ekBasliklar entry with the
            // same column name replaces it.
            _basliklar = new Dictionary<string, string> { [anahtar] = anahtarEtiket };
            foreach (var a in _alanlar) _basliklar[a.Sutun] = a.Etiket;
            if (ekBasliklar != null) foreach (var k in ekBasliklar) _basliklar[k.Key] = k.Value;

            BackColor = Ui.Zemin;
            Padding = new Padding(14);
            UseVisualStyleBackColor = false;
            // Olustur has to run after _alanlar is stored, because it walks the fields and assigns
            // each Alan.Kontrol that the other methods rely on.
            Olustur();
        }

        private void Olustur() {
            // The list column takes all remaining width, and the form column stays fixed at 380
            // pixels.
            var split = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1 };
            split.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            split.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 380));

            // Kayıt listesi (arama + grid)
            var sol = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 2, ColumnCount = 1, Margin = new Padding(0, 0, 14, 0) };
            sol.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            sol.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            sol.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            var ustBar = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, WrapContents = false, Margin = new Padding(0, 0, 0, 6) };
            ustBar.Controls.Add(Ui.Etiket("Ara:", false));
            ustBar.Controls.Add(_txtAra);
            var btnYenile = Ui.Dugme("Yenile"); btnYenile.Margin = new Padding(8, 0, 0, 0);
            btnYenile.Click += (s, e) => Ui.Dene(Yenile);
            ustBar.Controls.Add(btnYenile);
            _txtAra.Margin = new Padding(0, 4, 0, 0);
            // Filtering runs on every keystroke against the DataTable that is already loaded; no
            // database query is made here.
            _txtAra.TextChanged += (s, e) => Suz();
            sol.Controls.Add(ustBar, 0, 0);
            sol.Controls.Add(_grid, 0, 1);
            split.Controls.Add(sol, 0, 0);

            // Form
            var sag = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            var grp = Ui.Grup(_tekilAd + " bilgileri");
            var form = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2, Padding = new Padding(0, 6, 0, 0) };
            form.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120));
            form.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            var noPanel = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0) };
            noPanel.Controls.Add(_txtNo);
            noPanel.Controls.Add(_lblMod);
            form.Controls.Add(Ui.Etiket(_anahtarEtiket, false));
            form.Controls.Add(noPanel);

            // One label and control pair is made per field, in _alanlar order. Para fields get a
            // two-decimal NumericUpDown from 0 to 100000; Secim fields get a fixed drop-down list
            // that Yenile fills later; Liste fields get an editable combo with suggested values;
            // anything else gets a text box limited to Uzunluk characters.
            foreach (var a in _alanlar) {
                form.Controls.Add(Ui.Etiket(a.Etiket + (a.Zorunlu ? " *" : ""), false));
                Control ctl;
                switch (a.Tur) {
                case AlanTuru.Para:
                    ctl = new NumericUpDown { DecimalPlaces = 2, Maximum = 100000, Minimum = 0, Increment = 5,
                        Width = 140, Font = Ui.Yazi, ThousandsSeparator = true, TextAlign = HorizontalAlignment.Right };
                    break;
                case AlanTuru.Secim:
                    ctl = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill, Font = Ui.Yazi };
                    break;
                case AlanTuru.Liste:
                    var cmb = new ComboBox { DropDownStyle = ComboBoxStyle.DropDown, Dock = DockStyle.Fill, Font = Ui.Yazi, MaxLength = a.Uzunluk };
                    cmb.Items.AddRange(a.Liste.Cast<object>().ToArray());
                    ctl = cmb;
                    break;
                default:
                    ctl = new TextBox { Dock = DockStyle.Fill, Font = Ui.Yazi, MaxLength = a.Uzunluk };
                    break;
                }
                ctl.Margin = new Padding(0, 4, 0, 4);
                // Keeping the control on its Alan lets SecimiGoster, YeniKayit and Kaydet reach it
                // without a separate lookup.
                a.Kontrol = ctl;
                form.Controls.Add(ctl);
            }
            grp.Controls.Add(form);

            var butonlar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(0, 10, 0, 0) };
            var btnYeni = Ui.Dugme("Yeni"); var btnKaydet = Ui.Dugme("Kaydet", birincil: true); var btnSil = Ui.Dugme("Sil");
            btnYeni.Click += (s, e) => Ui.Dene(YeniKayit);
            btnKaydet.Click += (s, e) => Ui.Dene(Kaydet);
            btnSil.Click += (s, e) => Ui.Dene(Sil);
            butonlar.Controls.AddRange(new Control[] { btnYeni, btnKaydet, btnSil });
            grp.Controls.Add(butonlar);
            // Moving the button row to the front of the z-order makes top docking place it under
            // the field table instead of above it.
            butonlar.BringToFront();

            if (_telTablo != null) {
                var grpTel = Ui.Grup("Telefonlar (çok değerli nitelik)");
                var telPanel = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 1, Padding = new Padding(0, 6, 0, 0) };
                _lstTel.Dock = DockStyle.Top;
                telPanel.Controls.Add(_lstTel);
                var telEkle = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0, 8, 0, 0) };
                var btnTelEkle = Ui.Dugme("Ekle"); var btnTelSil = Ui.Dugme("Seçileni Sil");
                _txtTel.Margin = new Padding(0, 7, 8, 0);
                telEkle.Controls.AddRange(new Control[] { _txtTel, btnTelEkle, btnTelSil });
                telPanel.Controls.Add(telEkle);
                telPanel.Controls.Add(new Label { Text = "Biçim: 0555 101 2030", AutoSize = true, ForeColor = Ui.Soluk, Font = Ui.Yazi, Margin = new Padding(0, 2, 0, 0) });
                grpTel.Controls.Add(telPanel);
                btnTelEkle.Click += (s, e) => Ui.Dene(TelefonEkle);
                btnTelSil.Click += (s, e) => Ui.Dene(TelefonSil);
                // Enter in the phone box adds the number, and SuppressKeyPress keeps the key from
                // reaching the text box.
                _txtTel.KeyDown += (s, e) => { if (e.KeyCode == Keys.Return) { e.SuppressKeyPress = true; Ui.Dene(TelefonEkle); } };
                sag.Controls.Add(grpTel);
            }
            sag.Controls.Add(grp);

            split.Controls.Add(sag, 1, 0);
            Controls.Add(split);
            _grid.SelectionChanged += (s, e) => { if (!_yukleniyor) SecimiGoster(); };
        }

        /// <summary>
        /// The selection combos are refilled before the list is rebound, so SecimiGoster can set
        /// SelectedValue against current items; each SecimSql result passes its first two columns
        /// to Ui.ComboDoldur.
        /// </summary>
        public void Yenile() {
            // Seçim listelerini önce doldur.
            foreach (var alan in _alanlar.Where(a => a.Tur == AlanTuru.Secim)) {
                var cb = (ComboBox)alan.Kontrol;
                var liste = Db.Sorgu(alan.SecimSql);
                Ui.ComboDoldur(cb, liste, liste.Columns[0].ColumnName, liste.Columns[1].ColumnName);
            }
            // The previous key is kept because rebinding changes the selection; while _yukleniyor
            // is true, SelectionChanged is ignored until data, formatting and filter are all in
            // place.
            int? onceki = _seciliNo;
            _yukleniyor = true;
            try {
                _veri = Db.Sorgu(_listeSql);
                _grid.DataSource = _veri;
                Ui.Bicimle(_grid, _basliklar, _gizli);
                Suz();
            } finally { _yukleniyor = false; }

            // The previous row is reselected by key. If it is gone or filtered out, the first
            // visible row is selected instead, and with an empty grid SecimiGoster falls back to a
            // blank new record.
            if (onceki != null) Ui.SatirSec(_grid, _anahtar, onceki);
            if (_grid.SelectedRows.Count == 0 && _grid.Rows.Count > 0) _grid.Rows[0].Selected = true;
            SecimiGoster();
            // The count covers every loaded row, not only the rows the search filter lets through.
            Ui.DurumYaz(Text + ": " + _veri.Rows.Count + " kayıt");
        }

        /// <summary>
        /// Builds a DataView RowFilter that ORs a LIKE test over every non-hidden column converted
        /// to a string. Quotes are doubled, and [, * and % are wrapped in brackets so they match
        /// literally; typing 50% gives ifade 50[%] and tests like CONVERT([X], 'System.String')
        /// LIKE '%50[%]%'. An empty search clears the filter.
        /// </summary>
        private void Suz() {
            if (_veri == null) return;
            var ifade = _txtAra.Text.Trim().Replace("'", "''")
                .Replace("[", "[[]").Replace("*", "[*]").Replace("%", "[%]");
            if (ifade.Length == 0) { _veri.DefaultView.RowFilter = ""; return; }
            var parcalar = _veri.Columns.Cast<DataColumn>()
                .Where(c => Array.IndexOf(_gizli, c.ColumnName) < 0)
                .Select(c => "CONVERT([" + c.ColumnName + "], 'System.String') LIKE '%" + ifade + "%'");
            _veri.DefaultView.RowFilter = string.Join(" OR ", parcalar);
        }

        /// <summary>
        /// Null when nothing is selected or when the selected row is not bound to a DataRowView.
        /// </summary>
        private DataRowView SeciliSatir =>
            _grid.SelectedRows.Count > 0 ? _grid.SelectedRows[0].DataBoundItem as DataRowView : null;

        /// <summary>
        /// With no selection the form switches to a new record; otherwise the values are looked up
        /// by column name, and fields whose column the list query does not return show as empty or
        /// zero.
        /// </summary>
        private void SecimiGoster() {
            var satir = SeciliSatir;
            if (satir == null) { YeniKayit(); return; }
            _seciliNo = Convert.ToInt32(satir[_anahtar]);
            _txtNo.Text = _seciliNo.ToString();
            _lblMod.Text = "düzenleniyor";
            foreach (var alan in _alanlar) {
                var deger = satir.Row.Table.Columns.Contains(alan.Sutun) ? satir[alan.Sutun] : null;
                switch (alan.Kontrol) {
                case NumericUpDown n:
                    // Values above the control's Maximum are clamped to it, because assigning a
                    // NumericUpDown Value outside its range throws.
                    n.Value = deger is DBNull || deger == null ? 0 : Math.Min(n.Maximum, Convert.ToDecimal(deger));
                    break;
                case ComboBox c when alan.Tur == AlanTuru.Secim:
                    // A null foreign key is written as SelectedValue -1 rather than null.
                    c.SelectedValue = deger is DBNull || deger == null ? -1 : deger;
                    break;
                default: alan.Kontrol.Text = deger is DBNull || deger == null ? "" : Convert.ToString(deger); break;
                }
            }
            TelefonlariYukle();
        }

        /// <summary>
        /// The grid selection is cleared with _yukleniyor set, so the SelectionChanged it raises
        /// does not run SecimiGoster, which would call YeniKayit again because nothing is selected.
        /// The mode label depends on whether the key column is an AutoNumber, an answer Db caches.
        /// Secim combos default to their first item, and focus moves to the first Metin field if
        /// there is one.
        /// </summary>
        private void YeniKayit() {
            _yukleniyor = true; _grid.ClearSelection(); _yukleniyor = false;
            _seciliNo = null;
            _txtNo.Text = "";
            _lblMod.Text = Db.OtomatikSayiMi(_tablo, _anahtar) ? "yeni kayıt (otomatik)" : "yeni kayıt (numara otomatik verilir)";
            foreach (var alan in _alanlar) {
                switch (alan.Kontrol) {
                case NumericUpDown n: n.Value = 0; break;
                case ComboBox c when alan.Tur == AlanTuru.Secim: c.SelectedIndex = c.Items.Count > 0 ? 0 : -1; break;
                default: alan.Kontrol.Text = ""; break;
                }
            }
            _lstTel.Items.Clear();
            _alanlar.FirstOrDefault(a => a.Tur == AlanTuru.Metin)?.Kontrol.Focus();
        }

        /// <summary>
        /// Every field is checked before any database call, and the first failure throws
        /// KullaniciHatasi, so nothing is written. A required money field must be above 0; a
        /// required Secim field must have a selected value, stored as int; text is trimmed, checked
        /// against Uzunluk and stored as null when empty. For example, "  abc  " is stored as abc.
        /// </summary>
        private void Kaydet() {
            var vals = new List<KeyValuePair<string, object>>();
            foreach (var alan in _alanlar) {
                object val;
                switch (alan.Kontrol) {
                case NumericUpDown n:
                    if (alan.Zorunlu && n.Value <= 0) throw new KullaniciHatasi(alan.Etiket + " sıfırdan büyük olmalı.");
                    val = n.Value;
                    break;
                case ComboBox c when alan.Tur == AlanTuru.Secim:
                    if (c.SelectedValue == null) { if (alan.Zorunlu) throw new KullaniciHatasi(alan.Etiket + " seçilmeli."); val = null; }
                    else val = Convert.ToInt32(c.SelectedValue);
                    break;
                default:
                    var s = alan.Kontrol.Text.Trim();
                    if (alan.Zorunlu && s.Length == 0) throw new KullaniciHatasi(alan.Etiket + " boş bırakılamaz.");
                    if (s.Length > alan.Uzunluk) throw new KullaniciHatasi(alan.Etiket + " en fazla " + alan.Uzunluk + " karakter olabilir.");
                    val = s.Length == 0 ? null : s;
                    break;
                }
                vals.Add(new KeyValuePair<string, object>(alan.Sutun, val));
            }
            // Captured before _seciliNo is overwritten with the key that Islemler.Kaydet returns.
            bool yeni = _seciliNo == null;
            int no = Islemler.Kaydet(_tablo, _anahtar, _seciliNo, vals);
            // Setting the key before Yenile makes Yenile reselect the inserted or updated row.
            _seciliNo = no;
            // Yenile reselects the saved row through the returned key. A search filter may hide
            // the row, so the message names the key kept in no.
            Yenile();
            Ui.DurumYaz(yeni ? _tekilAd + " eklendi (No: " + no + ")." : _tekilAd + " güncellendi (No: " + no + ").");
        }

        private void Sil() {
            if (_seciliNo == null) throw new KullaniciHatasi("Silmek için listeden bir kayıt seçin.");
            var engel = Islemler.SilmeEngeli(_tablo, _seciliNo.Value);
            if (engel != null) throw new KullaniciHatasi(engel);
            var ek = _telTablo != null ? "\nKayda ait telefonlar da silinecek." : "";
            if (!Ui.Onay(_anahtarEtiket + " " + _seciliNo + " olan " + _tekilAd.ToLower(new CultureInfo("tr-TR")) + " kaydı silinsin mi?" + ek)) return;
            // The key is copied because _seciliNo is cleared before Yenile, which keeps Yenile
            // from trying to reselect the deleted row.
            int no = _seciliNo.Value;
            Islemler.Sil(_tablo, _anahtar, no, _telTablo);
            _seciliNo = null;
            Yenile();
            Ui.DurumYaz(_tekilAd + " silindi (No: " + no + ").");
        }

        private void TelefonlariYukle() {
            if (_telTablo == null) return;
            // The list is cleared even when no record is selected, so phones from the previous
            // record never remain on screen.
            _lstTel.Items.Clear();
            if (_seciliNo == null) return;
            foreach (var t in Islemler.Telefonlar(_telTablo, _anahtar, _seciliNo.Value)) _lstTel.Items.Add(t);
        }

        private void TelefonEkle() {
            // Phones are stored against _seciliNo, so an unsaved new record cannot take one.
            if (_seciliNo == null) throw new KullaniciHatasi("Telefon eklemek için önce " + _tekilAd.ToLower(new CultureInfo("tr-TR")) + " kaydını seçin veya kaydedin.");
            Islemler.TelefonEkle(_telTablo, _anahtar, _seciliNo.Value, _txtTel.Text);
            // The box is cleared only when Islemler.TelefonEkle returns without throwing, so a
            // rejected number stays in place for correction.
            _txtTel.Clear();
            TelefonlariYukle();
            Ui.DurumYaz("Telefon eklendi.");
        }

        private void TelefonSil() {
            if (_seciliNo == null || _lstTel.SelectedItem == null) throw new KullaniciHatasi("Silmek için listeden bir telefon seçin.");
            // The list item's text, together with the record key, identifies the phone row to
            // delete.
            var tel = (string)_lstTel.SelectedItem;
            if (!Ui.Onay(tel + " numarası silinsin mi?")) return;
            Islemler.TelefonSil(_telTablo, _anahtar, _seciliNo.Value, tel);
            TelefonlariYukle();
            Ui.DurumYaz("Telefon silindi.");
        }
    }
}
