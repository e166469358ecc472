-- RestoranSiparis veritabanı: örnek veri.

INSERT INTO RESTORAN (RestoranNo, RestoranAdi, Adres) VALUES
    (1, 'Kocaeli Pide Salonu', 'Ömerağa Mah. Alemdar Cad. No:12, İzmit'),
    (2, 'Körfez Ocakbaşı', 'Yenidoğan Mah. Sahil Yolu No:45, İzmit'),
    (3, 'Tatlıcı Hasan Usta', 'Karabaş Mah. Hürriyet Cad. No:7, İzmit');

INSERT INTO RESTORAN_TELEFON (RestoranNo, Telefon) VALUES
    (1, '0262 321 1010'), (1, '0532 100 2030'), (2, '0262 322 4455'), (3, '0262 323 7788');

INSERT INTO MENU_URUNU (UrunNo, UrunAdi, Kategori, Fiyat, RestoranNo) VALUES
    (1, 'Kıymalı Pide', 'Pide', 180.00, 1),
    (2, 'Kaşarlı Pide', 'Pide', 165.00, 1),
    (3, 'Mercimek Çorbası', 'Çorba', 75.00, 1),
    (4, 'Ayran', 'İçecek', 25.00, 1),
    (5, 'Adana Kebap', 'Ana Yemek', 320.00, 2),
    (6, 'Tavuk Şiş', 'Ana Yemek', 260.00, 2),
    (7, 'Ezogelin Çorbası', 'Çorba', 80.00, 2),
    (8, 'Şalgam', 'İçecek', 30.00, 2),
    (9, 'Künefe', 'Tatlı', 150.00, 3),
    (10, 'Fıstıklı Baklava', 'Tatlı', 210.50, 3),
    (11, 'Türk Kahvesi', 'İçecek', 60.00, 3);

INSERT INTO MUSTERI (MusteriID, Ad, Soyad, Adres) VALUES
    (1, 'Ayşe', 'Yılmaz', 'Cedit Mah. Lale Sok. No:3, İzmit'),
    (2, 'Mehmet', 'Kaya', 'Kuruçeşme Mah. Papatya Sok. No:18, İzmit'),
    (3, 'Zeynep', 'Demir', 'Yahya Kaptan Mah. Menekşe Cad. No:9, İzmit'),
    (4, 'Emre', 'Çelik', NULL);

INSERT INTO MUSTERI_TELEFON (MusteriID, Telefon) VALUES
    (1, '0555 101 2030'), (1, '0262 331 4050'), (2, '0544 202 3040'), (3, '0533 303 4050');

INSERT INTO KURYE (KuryeID, Ad, Soyad, Telefon, AracTuru) VALUES
    (1, 'Ali', 'Öztürk', '0555 401 1122', 'Motosiklet'),
    (2, 'Burak', 'Şahin', '0555 402 3344', 'Elektrikli Scooter'),
    (3, 'Can', 'Aydın', '0555 403 5566', 'Bisiklet');

INSERT INTO SIPARIS (SiparisNo, SiparisTarihi, SiparisSaati, MusteriID, RestoranNo, KuryeID,
                     TeslimatTarihi, TeslimatSaati, TeslimatDurumu) VALUES
    (1, '2024-03-04 00:00:00', '1899-12-30 12:15:00', 1, 1, 1, '2024-03-04 00:00:00', '1899-12-30 12:50:00', 'Teslim Edildi'),
    (2, '2024-03-04 00:00:00', '1899-12-30 19:05:00', 2, 2, 2, '2024-03-04 00:00:00', '1899-12-30 19:45:00', 'Teslim Edildi'),
    (3, '2024-03-05 00:00:00', '1899-12-30 13:30:00', 3, 3, NULL, NULL, NULL, 'İptal'),
    (4, '2024-03-05 00:00:00', '1899-12-30 18:10:00', 1, 2, 1, NULL, NULL, 'Yolda'),
    (5, '2024-03-05 00:00:00', '1899-12-30 18:40:00', 4, 1, NULL, NULL, NULL, 'Hazırlanıyor'),
    (6, '2024-03-05 00:00:00', '1899-12-30 18:55:00', 2, 3, NULL, NULL, NULL, 'Hazırlanıyor');

INSERT INTO SIPARIS_DETAY (SiparisNo, UrunNo, Miktar) VALUES
    (1, 1, 2), (1, 4, 2),
    (2, 5, 1), (2, 7, 1), (2, 8, 2),
    (3, 9, 2),
    (4, 6, 2), (4, 8, 1),
    (5, 2, 1), (5, 3, 1),
    (6, 10, 1), (6, 11, 2);
