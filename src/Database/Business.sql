-- Business database of the POS till (T-SQL, SQL Server).
-- Only what the front-desk till uses. Flags: bit NOT NULL DEFAULT 0; money and quantities: decimal(18,4);
-- IDs and codes: nvarchar. Every statement ends with ';'. Batches are separated by GO.

CREATE TABLE Users (
  UserID nvarchar(50) NOT NULL PRIMARY KEY,
  Code nvarchar(30) NOT NULL,
  Name nvarchar(50) NOT NULL,
  Password nvarchar(30) NULL,
  IsSys bit NOT NULL DEFAULT 0,
  IsPos bit NOT NULL DEFAULT 0
);

-- Rights read by User.Permission: a user may do RightName (e.g. Edit) on SheetName (e.g. OutSheet).
CREATE TABLE UserRight (
  UserID nvarchar(50) NOT NULL,
  SheetName nvarchar(50) NOT NULL,
  RightName nvarchar(50) NOT NULL,
  PRIMARY KEY (UserID, SheetName, RightName)
);

-- DomainName: prefix of shift and sheet numbers; VerName: edition ('standard' or 'medicine').
CREATE TABLE [Version] (
  DomainName nvarchar(20) NOT NULL,
  VerName nvarchar(20) NOT NULL DEFAULT 'standard',
  Remark nvarchar(100) NULL,
  IsInit bit NOT NULL DEFAULT 0
);

-- Last number issued per counter (sheet numbers, serial numbers, table IDs); kept by the data access.
CREATE TABLE Counters (
  CounterName nvarchar(100) NOT NULL PRIMARY KEY,
  LastNumber int NOT NULL
);

-- Cashier shifts.
CREATE TABLE PosLog (
  Sequence int IDENTITY(1,1) PRIMARY KEY,
  DomainName nvarchar(20) NULL,
  Computer nvarchar(64) NULL,
  RunID nvarchar(128) NOT NULL UNIQUE,
  IsSum bit NOT NULL DEFAULT 0,
  UserCode nvarchar(30) NULL,
  UserName nvarchar(50) NULL,
  PrevAmount decimal(18,4) NOT NULL DEFAULT 0,
  ResAmount decimal(18,4) NOT NULL DEFAULT 0,
  Amount decimal(18,4) NOT NULL DEFAULT 0,
  LogOutTime datetime NULL
);

CREATE TABLE Storehouse (
  StorehouseID nvarchar(50) NOT NULL PRIMARY KEY,
  Name nvarchar(100) NOT NULL
);

CREATE TABLE Employee (
  EmployeeID nvarchar(50) NOT NULL PRIMARY KEY,
  Name nvarchar(100) NOT NULL
);

CREATE TABLE Customer (
  CustomerID nvarchar(50) NOT NULL PRIMARY KEY,
  Name nvarchar(100) NULL
);

-- Members.
CREATE TABLE Leaguer (
  LeaguerID nvarchar(50) NOT NULL PRIMARY KEY,
  Name nvarchar(100) NULL
);

CREATE TABLE Product (
  ProductID nvarchar(50) NOT NULL PRIMARY KEY,
  Code nvarchar(50) NOT NULL,
  Name nvarchar(100) NOT NULL,
  Unit nvarchar(20) NULL,
  Price1 decimal(18,4) NOT NULL DEFAULT 0,
  Price2 decimal(18,4) NOT NULL DEFAULT 0,
  Price3 decimal(18,4) NOT NULL DEFAULT 0,
  Price4 decimal(18,4) NOT NULL DEFAULT 0,
  Price5 decimal(18,4) NOT NULL DEFAULT 0,
  RefPrice decimal(18,4) NOT NULL DEFAULT 0,
  TaxPrice decimal(18,4) NOT NULL DEFAULT 0,
  MinPrice decimal(18,4) NOT NULL DEFAULT 0,
  MaxPrice decimal(18,4) NOT NULL DEFAULT 0,
  PackagRef decimal(18,4) NOT NULL DEFAULT 1,
  IsDiscount bit NOT NULL DEFAULT 1,
  IsRecipe bit NOT NULL DEFAULT 0,
  IsGrain bit NOT NULL DEFAULT 0,
  Location nvarchar(50) NULL,
  MedID nvarchar(50) NULL
);

-- Units of a product: UnitRef base units per UnitName (the base unit has UnitRef 1).
CREATE TABLE ProductUnit (
  ProductID nvarchar(50) NOT NULL,
  UnitName nvarchar(20) NOT NULL,
  UnitRef decimal(18,6) NOT NULL DEFAULT 1,
  PRIMARY KEY (ProductID, UnitName)
);

-- Medical-insurance catalogue (medicine edition).
CREATE TABLE Medicare (
  MedID nvarchar(50) NOT NULL PRIMARY KEY,
  MedName nvarchar(100) NULL,
  MedUnit nvarchar(20) NULL,
  MediType nvarchar(20) NULL,
  MedFeeClass nvarchar(20) NULL,
  MedApplyClass nvarchar(20) NULL,
  MedRecipe nvarchar(20) NULL
);

-- Stock on hand (base units).
CREATE TABLE StorehouseBalance (
  StorehouseID nvarchar(50) NOT NULL,
  ProductID nvarchar(50) NOT NULL,
  BalQuantity decimal(18,4) NOT NULL DEFAULT 0,
  PRIMARY KEY (StorehouseID, ProductID)
);

-- Stock per batch (medicine edition), with the batch's expiry date.
CREATE TABLE StorehouseBatNoBalance (
  StorehouseID nvarchar(50) NOT NULL,
  ProductID nvarchar(50) NOT NULL,
  BatNo nvarchar(50) NOT NULL,
  BalQuantity decimal(18,4) NOT NULL DEFAULT 0,
  IsStop bit NOT NULL DEFAULT 0,
  ExpiryDate datetime NULL,
  PRIMARY KEY (StorehouseID, ProductID, BatNo)
);

-- Sales and return sheets (IsRed = 1: return).
CREATE TABLE OutSheet (
  SheetID nvarchar(50) NOT NULL PRIMARY KEY,
  SheetDate datetime NULL,
  AccDate datetime NULL,
  IsPos bit NOT NULL DEFAULT 0,
  IsAcc bit NOT NULL DEFAULT 0,
  IsRed bit NOT NULL DEFAULT 0,
  StorehouseID nvarchar(50) NULL,
  CustomerID nvarchar(50) NULL,
  LeaguerID nvarchar(50) NULL,
  EmployeeID nvarchar(50) NULL,
  CurrencyID int NULL,
  TypeID int NULL,
  SettleID int NULL DEFAULT 1,
  PTAmount decimal(18,4) NOT NULL DEFAULT 0,
  Amount decimal(18,4) NOT NULL DEFAULT 0,
  Quantity decimal(18,4) NOT NULL DEFAULT 0,
  TaxAmount decimal(18,4) NOT NULL DEFAULT 0,
  Discount decimal(18,4) NOT NULL DEFAULT 0,
  PrintCount int NOT NULL DEFAULT 0,
  Computer nvarchar(64) NULL,
  Operator nvarchar(50) NULL,
  Remark nvarchar(255) NULL,
  RunID nvarchar(128) NULL,
  OutSheetID nvarchar(60) NULL,
  RecipeQuantity decimal(18,4) NOT NULL DEFAULT 0,
  Fee decimal(18,4) NOT NULL DEFAULT 0,
  IsRecipe bit NOT NULL DEFAULT 0,
  RecipeSheetID nvarchar(50) NULL,
  MedAccRemain decimal(18,4) NULL,
  MedICCardPay decimal(18,4) NULL,
  MedCashPay decimal(18,4) NULL,
  MedICCardNO nvarchar(50) NULL
);

CREATE TABLE OutSheetDetail (
  SheetDetailID nvarchar(50) NOT NULL PRIMARY KEY,
  SheetID nvarchar(50) NOT NULL REFERENCES OutSheet (SheetID) ON DELETE CASCADE,
  PartID nvarchar(10) NULL,
  SN int NULL,
  ProductID nvarchar(50) NULL,
  StorehouseID nvarchar(50) NULL,
  UnitName nvarchar(20) NULL,
  UnitRef decimal(18,6) NULL DEFAULT 1,
  UnitQuantity decimal(18,4) NULL,
  Quantity decimal(18,4) NOT NULL DEFAULT 0,
  Price decimal(18,4) NOT NULL DEFAULT 0,
  RefPrice decimal(18,4) NOT NULL DEFAULT 0,
  TaxPrice decimal(18,4) NOT NULL DEFAULT 0,
  Amount decimal(18,4) NOT NULL DEFAULT 0,
  PTAmount decimal(18,4) NOT NULL DEFAULT 0,
  TaxAmount decimal(18,4) NOT NULL DEFAULT 0,
  Discount decimal(18,4) NOT NULL DEFAULT 0,
  OutSheetID nvarchar(60) NULL,
  BatNo nvarchar(50) NULL,
  ExpiryDate datetime NULL
);

-- Prescriptions (medicine edition).
CREATE TABLE RecipeSheet (
  SheetID nvarchar(50) NOT NULL PRIMARY KEY,
  SheetDate datetime NULL,
  Computer nvarchar(64) NULL,
  Operator nvarchar(50) NULL,
  Remark nvarchar(255) NULL,
  Name nvarchar(50) NULL,
  Doctor nvarchar(50) NULL,
  Amount decimal(18,4) NOT NULL DEFAULT 0,
  Quantity decimal(18,4) NOT NULL DEFAULT 0,
  PayQuantity decimal(18,4) NOT NULL DEFAULT 0,
  Fee decimal(18,4) NOT NULL DEFAULT 0,
  Price decimal(18,4) NOT NULL DEFAULT 0,
  SumWeight decimal(18,4) NOT NULL DEFAULT 0,
  Weight decimal(18,4) NOT NULL DEFAULT 0,
  RowsCount int NOT NULL DEFAULT 0,
  IsAcc bit NOT NULL DEFAULT 0
);

CREATE TABLE RecipeSheetDetail (
  SheetDetailID nvarchar(50) NOT NULL PRIMARY KEY,
  SheetID nvarchar(50) NOT NULL REFERENCES RecipeSheet (SheetID) ON DELETE CASCADE,
  SN int NULL,
  ProductID nvarchar(50) NULL,
  StorehouseID nvarchar(50) NULL,
  Quantity decimal(18,4) NOT NULL DEFAULT 0,
  Price decimal(18,4) NOT NULL DEFAULT 0,
  Amount decimal(18,4) NOT NULL DEFAULT 0,
  BatNo nvarchar(50) NULL,
  ExpiryDate datetime NULL,
  Remark nvarchar(255) NULL
);

-- Receipts booked when a POS sheet is posted (OutSheetPartitionAcc).
CREATE TABLE ReceiptJournal (
  JournalID int IDENTITY(1,1) PRIMARY KEY,
  SheetName nvarchar(50) NULL,
  SheetID nvarchar(50) NOT NULL,
  SettleID int NULL,
  CheckID nvarchar(50) NULL,
  KillPreAmount decimal(18,4) NOT NULL DEFAULT 0,
  Amount decimal(18,4) NOT NULL DEFAULT 0,
  AccDate datetime NULL,
  Remark nvarchar(200) NULL,
  Computer nvarchar(50) NULL,
  Operator nvarchar(50) NULL
);
GO

-- Posts a POS sheet: marks it IsAcc with AccDate, moves the sold quantities out of the stock balances
-- (a return, IsRed = 1, moves them back), and books the receipt. Fails when the sheet does not exist
-- or is already posted. A line's stock goes to its own storehouse, or the sheet's when it has none; a line
-- with a batch number also moves the stock of that batch.
CREATE PROCEDURE OutSheetPartitionAcc
  @SheetName nvarchar(50),
  @SheetID nvarchar(50),
  @SettleID int,
  @CheckID nvarchar(50),
  @KillPreAmount decimal(18,4),
  @Amount decimal(18,4),
  @AccDate datetime,
  @Remark nvarchar(200),
  @Computer nvarchar(50),
  @Operator nvarchar(50)
AS
BEGIN
  SET NOCOUNT ON;

  IF NOT EXISTS (SELECT 1 FROM OutSheet WHERE SheetID = @SheetID)
  BEGIN
    RAISERROR('单据不存在，不能入账', 16, 1);
    RETURN;
  END;

  IF EXISTS (SELECT 1 FROM OutSheet WHERE SheetID = @SheetID AND IsAcc = 1)
  BEGIN
    RAISERROR('单据已经入账', 16, 1);
    RETURN;
  END;

  INSERT INTO StorehouseBalance (StorehouseID, ProductID, BalQuantity)
  SELECT DISTINCT ISNULL(NULLIF(d.StorehouseID, ''), s.StorehouseID), d.ProductID, 0
  FROM OutSheetDetail d INNER JOIN OutSheet s ON d.SheetID = s.SheetID
  WHERE d.SheetID = @SheetID
    AND NOT EXISTS (SELECT 1 FROM StorehouseBalance b
                    WHERE b.StorehouseID = ISNULL(NULLIF(d.StorehouseID, ''), s.StorehouseID) AND b.ProductID = d.ProductID);

  UPDATE StorehouseBalance
  SET BalQuantity = BalQuantity -
      (SELECT SUM(d.Quantity * CASE s.IsRed WHEN 1 THEN -1 ELSE 1 END)
       FROM OutSheetDetail d INNER JOIN OutSheet s ON d.SheetID = s.SheetID
       WHERE d.SheetID = @SheetID
         AND ISNULL(NULLIF(d.StorehouseID, ''), s.StorehouseID) = StorehouseBalance.StorehouseID
         AND d.ProductID = StorehouseBalance.ProductID)
  WHERE EXISTS (SELECT 1 FROM OutSheetDetail d INNER JOIN OutSheet s ON d.SheetID = s.SheetID
                WHERE d.SheetID = @SheetID
                  AND ISNULL(NULLIF(d.StorehouseID, ''), s.StorehouseID) = StorehouseBalance.StorehouseID
                  AND d.ProductID = StorehouseBalance.ProductID);

  INSERT INTO StorehouseBatNoBalance (StorehouseID, ProductID, BatNo, BalQuantity, IsStop)
  SELECT DISTINCT ISNULL(NULLIF(d.StorehouseID, ''), s.StorehouseID), d.ProductID, d.BatNo, 0, 0
  FROM OutSheetDetail d INNER JOIN OutSheet s ON d.SheetID = s.SheetID
  WHERE d.SheetID = @SheetID AND d.BatNo IS NOT NULL AND d.BatNo <> ''
    AND NOT EXISTS (SELECT 1 FROM StorehouseBatNoBalance b
                    WHERE b.StorehouseID = ISNULL(NULLIF(d.StorehouseID, ''), s.StorehouseID)
                      AND b.ProductID = d.ProductID AND b.BatNo = d.BatNo);

  UPDATE StorehouseBatNoBalance
  SET BalQuantity = BalQuantity -
      (SELECT SUM(d.Quantity * CASE s.IsRed WHEN 1 THEN -1 ELSE 1 END)
       FROM OutSheetDetail d INNER JOIN OutSheet s ON d.SheetID = s.SheetID
       WHERE d.SheetID = @SheetID
         AND ISNULL(NULLIF(d.StorehouseID, ''), s.StorehouseID) = StorehouseBatNoBalance.StorehouseID
         AND d.ProductID = StorehouseBatNoBalance.ProductID
         AND d.BatNo = StorehouseBatNoBalance.BatNo)
  WHERE EXISTS (SELECT 1 FROM OutSheetDetail d INNER JOIN OutSheet s ON d.SheetID = s.SheetID
                WHERE d.SheetID = @SheetID
                  AND ISNULL(NULLIF(d.StorehouseID, ''), s.StorehouseID) = StorehouseBatNoBalance.StorehouseID
                  AND d.ProductID = StorehouseBatNoBalance.ProductID
                  AND d.BatNo = StorehouseBatNoBalance.BatNo);

  -- A prescription sale (medicine edition) counts its doses as paid on the prescription.
  UPDATE RecipeSheet
  SET PayQuantity = PayQuantity +
      (SELECT s.RecipeQuantity * CASE s.IsRed WHEN 1 THEN -1 ELSE 1 END FROM OutSheet s WHERE s.SheetID = @SheetID)
  WHERE SheetID = (SELECT s.RecipeSheetID FROM OutSheet s WHERE s.SheetID = @SheetID AND s.IsRecipe = 1);

  UPDATE OutSheet SET IsAcc = 1, AccDate = @AccDate WHERE SheetID = @SheetID;

  INSERT INTO ReceiptJournal (SheetName, SheetID, SettleID, CheckID, KillPreAmount, Amount, AccDate, Remark, Computer, Operator)
  VALUES (@SheetName, @SheetID, @SettleID, @CheckID, ISNULL(@KillPreAmount, 0), ISNULL(@Amount, 0), @AccDate, @Remark, @Computer, @Operator);
END
GO
