-- RestoranSiparis veritabanı: tablolar.
-- SQLite biçiminde yazılmıştır; Access motorunun yerine geçen OleDb stand-in'i (stubs/) bu dosyayı açar.
-- SiparisNo Otomatik Sayı değildir: yeni sipariş MAX+1 ile numaralanır.

CREATE TABLE RESTORAN (
    RestoranNo  INTEGER PRIMARY KEY AUTOINCREMENT,
    RestoranAdi VARCHAR(60) NOT NULL,
    Adres       VARCHAR(150)
);

CREATE TABLE RESTORAN_TELEFON (
    RestoranNo INTEGER NOT NULL REFERENCES RESTORAN (RestoranNo),
    Telefon    VARCHAR(15) NOT NULL,
    PRIMARY KEY (RestoranNo, Telefon)
);

CREATE TABLE MENU_URUNU (
    UrunNo     INTEGER PRIMARY KEY AUTOINCREMENT,
    UrunAdi    VARCHAR(60) NOT NULL,
    Kategori   VARCHAR(30),
    Fiyat      DOUBLE NOT NULL, -- Access'te Para Birimi: REAL tutulur, hesaplanan tutarlar da her satırda REAL olur
    RestoranNo INTEGER NOT NULL REFERENCES RESTORAN (RestoranNo)
);

CREATE TABLE MUSTERI (
    MusteriID INTEGER PRIMARY KEY AUTOINCREMENT,
    Ad        VARCHAR(40) NOT NULL,
    Soyad     VARCHAR(40) NOT NULL,
    Adres     VARCHAR(150)
);

CREATE TABLE MUSTERI_TELEFON (
    MusteriID INTEGER NOT NULL REFERENCES MUSTERI (MusteriID),
    Telefon   VARCHAR(15) NOT NULL,
    PRIMARY KEY (MusteriID, Telefon)
);

CREATE TABLE KURYE (
    KuryeID  INTEGER PRIMARY KEY AUTOINCREMENT,
    Ad       VARCHAR(40) NOT NULL,
    Soyad    VARCHAR(40) NOT NULL,
    Telefon  VARCHAR(15),
    AracTuru VARCHAR(20)
);

CREATE TABLE SIPARIS (
    SiparisNo      INTEGER NOT NULL PRIMARY KEY,
    SiparisTarihi  DATETIME NOT NULL,
    SiparisSaati   DATETIME NOT NULL,
    MusteriID      INTEGER NOT NULL REFERENCES MUSTERI (MusteriID),
    RestoranNo     INTEGER NOT NULL REFERENCES RESTORAN (RestoranNo),
    KuryeID        INTEGER REFERENCES KURYE (KuryeID),
    TeslimatTarihi DATETIME,
    TeslimatSaati  DATETIME,
    TeslimatDurumu VARCHAR(20) NOT NULL
);

CREATE TABLE SIPARIS_DETAY (
    SiparisNo INTEGER NOT NULL REFERENCES SIPARIS (SiparisNo),
    UrunNo    INTEGER NOT NULL REFERENCES MENU_URUNU (UrunNo),
    Miktar    INTEGER NOT NULL,
    PRIMARY KEY (SiparisNo, UrunNo)
);

-- Kayıtlı sorgu: henüz teslim edilmemiş siparişler.
CREATE VIEW AKTIF_SIPARISLER AS
SELECT S.SiparisNo, S.SiparisTarihi, M.Ad || ' ' || M.Soyad AS Musteri, R.RestoranAdi, S.TeslimatDurumu
FROM SIPARIS AS S
    INNER JOIN MUSTERI AS M ON S.MusteriID = M.MusteriID
    INNER JOIN RESTORAN AS R ON S.RestoranNo = R.RestoranNo
WHERE S.TeslimatDurumu IN ('Hazırlanıyor', 'Yolda');
