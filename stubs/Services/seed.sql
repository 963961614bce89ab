-- Rows the stand-in sync service holds before any device syncs (the example's server side).
CREATE TABLE IF NOT EXISTS Customer (Id INTEGER PRIMARY KEY AUTOINCREMENT, LastModified TEXT NOT NULL, Name, City);
CREATE TABLE IF NOT EXISTS CustomerNote (Id INTEGER PRIMARY KEY AUTOINCREMENT, LastModified TEXT NOT NULL, CustomerId, Note);
INSERT OR IGNORE INTO Customer (Id, LastModified, Name, City) VALUES
    (1, '2026-01-05 09:00:00.0000000', 'Harbour Stores', 'Leeds'),
    (2, '2026-01-06 10:30:00.0000000', 'Mill Lane Deli', 'York');
INSERT OR IGNORE INTO CustomerNote (Id, LastModified, CustomerId, Note) VALUES
    (1, '2026-01-06 11:00:00.0000000', 1, 'Deliver before 8am');
