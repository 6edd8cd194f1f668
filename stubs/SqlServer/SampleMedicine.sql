-- Sample data for the database Medicine (medicine edition), for trying the till with the SQL Server stand-in.
-- No administrator row: the program creates the administrator itself when there is none.

INSERT INTO [Version] (DomainName, VerName, Remark) VALUES (N'YD', N'medicine', N'示例药店');

INSERT INTO Users (UserID, Code, Name, Password, IsSys, IsPos) VALUES (N'U001', N'001', N'收银员', N'123', 0, 1);
INSERT INTO UserRight (UserID, SheetName, RightName) VALUES (N'U001', N'OutSheet', N'Edit');
INSERT INTO UserRight (UserID, SheetName, RightName) VALUES (N'U001', N'RecipeSheet', N'Edit');

INSERT INTO Storehouse (StorehouseID, Name) VALUES (N'01', N'中心药房');
INSERT INTO Storehouse (StorehouseID, Name) VALUES (N'02', N'中药房');

-- 001 sells at the counter; the doctors sign the prescriptions.
INSERT INTO Employee (EmployeeID, Name) VALUES (N'001', N'李药师');
INSERT INTO Employee (EmployeeID, Name) VALUES (N'002', N'王医生');
INSERT INTO Employee (EmployeeID, Name) VALUES (N'003', N'赵医生');

INSERT INTO Customer (CustomerID, Name) VALUES (N'0001', N'零售客户');

INSERT INTO Leaguer (LeaguerID, Name) VALUES (N'L001', N'周五');

-- Insurer's catalogue: the items the card pays for (MedApplyClass 1).
INSERT INTO Medicare (MedID, MedName, MedUnit, MediType, MedFeeClass, MedApplyClass, MedRecipe)
VALUES (N'YB2001', N'感冒清热颗粒', N'盒', N'颗粒剂', N'1', N'1', N'');
INSERT INTO Medicare (MedID, MedName, MedUnit, MediType, MedFeeClass, MedApplyClass, MedRecipe)
VALUES (N'YB3001', N'当归', N'克', N'饮片', N'1', N'1', N'');

-- 2001-2005 are sold at the counter, 3001-3003 (herbs, by the gram, prescription only) by prescription.
-- MedID links a medicine to the insurer's catalogue; 2002 is not insured.
INSERT INTO Product (ProductID, Code, Name, Unit, Price1, Price2, Price3, Price4, Price5, RefPrice, TaxPrice, MinPrice, MaxPrice, IsRecipe, MedID)
VALUES (N'2001', N'2001', N'感冒清热颗粒', N'盒', 15.00, 14.50, 15.00, 14.00, 13.50, 15.00, 15.00, 13.00, 16.00, 0, N'YB2001');
INSERT INTO Product (ProductID, Code, Name, Unit, Price1, Price2, Price3, Price4, Price5, RefPrice, TaxPrice, MinPrice, MaxPrice, IsRecipe, MedID)
VALUES (N'2002', N'2002', N'维生素C片', N'瓶', 4.50, 4.30, 4.50, 4.20, 4.00, 4.50, 4.50, 4.00, 5.00, 0, NULL);
INSERT INTO Product (ProductID, Code, Name, Unit, Price1, Price2, Price3, Price4, Price5, RefPrice, TaxPrice, MinPrice, MaxPrice, IsRecipe, MedID)
VALUES (N'2003', N'2003', N'复方甘草片', N'瓶', 6.00, 5.80, 6.00, 5.50, 5.00, 6.00, 6.00, 5.00, 7.00, 0, NULL);
INSERT INTO Product (ProductID, Code, Name, Unit, Price1, Price2, Price3, Price4, Price5, RefPrice, TaxPrice, MinPrice, MaxPrice, IsRecipe, MedID)
VALUES (N'2004', N'2004', N'板蓝根颗粒', N'袋', 12.00, 11.50, 12.00, 11.00, 10.50, 12.00, 12.00, 10.00, 13.00, 0, NULL);
INSERT INTO Product (ProductID, Code, Name, Unit, Price1, Price2, Price3, Price4, Price5, RefPrice, TaxPrice, MinPrice, MaxPrice, IsRecipe, MedID)
VALUES (N'2005', N'2005', N'藿香正气水', N'盒', 8.00, 7.80, 8.00, 7.50, 7.00, 8.00, 8.00, 7.00, 9.00, 0, NULL);
INSERT INTO Product (ProductID, Code, Name, Unit, Price1, Price2, Price3, Price4, Price5, RefPrice, TaxPrice, MinPrice, MaxPrice, IsRecipe, MedID)
VALUES (N'3001', N'3001', N'当归', N'克', 0.20, 0.20, 0.20, 0.20, 0.20, 0.20, 0.20, 0.15, 0.25, 1, N'YB3001');
INSERT INTO Product (ProductID, Code, Name, Unit, Price1, Price2, Price3, Price4, Price5, RefPrice, TaxPrice, MinPrice, MaxPrice, IsRecipe, MedID)
VALUES (N'3002', N'3002', N'黄芪', N'克', 0.15, 0.15, 0.15, 0.15, 0.15, 0.15, 0.15, 0.10, 0.20, 1, NULL);
INSERT INTO Product (ProductID, Code, Name, Unit, Price1, Price2, Price3, Price4, Price5, RefPrice, TaxPrice, MinPrice, MaxPrice, IsRecipe, MedID)
VALUES (N'3003', N'3003', N'甘草', N'克', 0.10, 0.10, 0.10, 0.10, 0.10, 0.10, 0.10, 0.08, 0.12, 1, NULL);

-- Stock per product; the medicine edition sells by batch (below), the per-product figures follow it.
INSERT INTO StorehouseBalance (StorehouseID, ProductID, BalQuantity) VALUES (N'01', N'2001', 100);
INSERT INTO StorehouseBalance (StorehouseID, ProductID, BalQuantity) VALUES (N'01', N'2002', 50);
INSERT INTO StorehouseBalance (StorehouseID, ProductID, BalQuantity) VALUES (N'01', N'2003', 0);
INSERT INTO StorehouseBalance (StorehouseID, ProductID, BalQuantity) VALUES (N'01', N'2004', 30);
INSERT INTO StorehouseBalance (StorehouseID, ProductID, BalQuantity) VALUES (N'01', N'2005', 20);
INSERT INTO StorehouseBalance (StorehouseID, ProductID, BalQuantity) VALUES (N'01', N'3001', 5000);
INSERT INTO StorehouseBalance (StorehouseID, ProductID, BalQuantity) VALUES (N'01', N'3002', 5000);
INSERT INTO StorehouseBalance (StorehouseID, ProductID, BalQuantity) VALUES (N'01', N'3003', 5000);

-- Batches: 2001 has two; 2003 is sold out; 2004's stock was taken in without a batch number and
-- 2005's batch without an expiry date, so the till refuses to sell them.
INSERT INTO StorehouseBatNoBalance (StorehouseID, ProductID, BatNo, BalQuantity, ExpiryDate) VALUES (N'01', N'2001', N'B2406', 40, '2027-06-30');
INSERT INTO StorehouseBatNoBalance (StorehouseID, ProductID, BatNo, BalQuantity, ExpiryDate) VALUES (N'01', N'2001', N'B2409', 60, '2027-09-30');
INSERT INTO StorehouseBatNoBalance (StorehouseID, ProductID, BatNo, BalQuantity, ExpiryDate) VALUES (N'01', N'2002', N'C2405', 50, '2028-05-31');
INSERT INTO StorehouseBatNoBalance (StorehouseID, ProductID, BatNo, BalQuantity, ExpiryDate) VALUES (N'01', N'2003', N'F2311', 0, '2027-11-30');
INSERT INTO StorehouseBatNoBalance (StorehouseID, ProductID, BatNo, BalQuantity, ExpiryDate) VALUES (N'01', N'2004', N'', 30, '2027-03-31');
INSERT INTO StorehouseBatNoBalance (StorehouseID, ProductID, BatNo, BalQuantity, ExpiryDate) VALUES (N'01', N'2005', N'H2410', 20, NULL);
INSERT INTO StorehouseBatNoBalance (StorehouseID, ProductID, BatNo, BalQuantity, ExpiryDate) VALUES (N'01', N'3001', N'D2401', 5000, '2027-12-31');
INSERT INTO StorehouseBatNoBalance (StorehouseID, ProductID, BatNo, BalQuantity, ExpiryDate) VALUES (N'01', N'3002', N'D2402', 5000, '2027-12-31');
INSERT INTO StorehouseBatNoBalance (StorehouseID, ProductID, BatNo, BalQuantity, ExpiryDate) VALUES (N'01', N'3003', N'D2403', 5000, '2027-12-31');

-- A priced prescription, number YD202512010001 (typed at the till without the domain: 202512010001):
-- 3 doses of 当归 10 g and 黄芪 15 g, dispensing fee 1.00 a dose. Price is one dose with its fee
-- (2.00 + 2.25 + 1.00), Amount the prescription (5.25 x 3); Weight grams a dose, SumWeight in all.
INSERT INTO RecipeSheet (SheetID, SheetDate, Computer, Operator, Remark, Name, Doctor, Amount, Quantity, PayQuantity, Fee, Price, SumWeight, Weight, RowsCount)
VALUES (N'YD202512010001', '2025-12-01', N'POS', N'系统管理员', N'处方药划价', N'刘一', N'王医生', 15.75, 3, 0, 1.00, 5.25, 75, 25, 2);
INSERT INTO RecipeSheetDetail (SheetDetailID, SheetID, SN, ProductID, StorehouseID, Quantity, Price, Amount, BatNo, ExpiryDate, Remark)
VALUES (N'5a1e2b7c-0d41-4c55-9a47-3c2f8e1d0001', N'YD202512010001', 1, N'3001', N'01', 10, 0.20, 2.00, N'D2401', '2027-12-31', N'');
INSERT INTO RecipeSheetDetail (SheetDetailID, SheetID, SN, ProductID, StorehouseID, Quantity, Price, Amount, BatNo, ExpiryDate, Remark)
VALUES (N'5a1e2b7c-0d41-4c55-9a47-3c2f8e1d0002', N'YD202512010001', 2, N'3002', N'01', 15, 0.15, 2.25, N'D2402', '2027-12-31', N'');
GO
