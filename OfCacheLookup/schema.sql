-- The four reference tables that FindDistanceBand and TblSpLookup read.
CREATE TABLE TblSp (Number VARCHAR(20) NOT NULL, Band VARCHAR(10), Category VARCHAR(50));
CREATE TABLE TblBand2 (SectorA INT NOT NULL, SectorB INT NOT NULL, Band INT NOT NULL);
CREATE TABLE TblSector (TelNo VARCHAR(20) NOT NULL, SectorName VARCHAR(50), Sector INT NOT NULL);
CREATE TABLE TblIntRef (DialCode VARCHAR(20) NOT NULL, Country VARCHAR(50));
