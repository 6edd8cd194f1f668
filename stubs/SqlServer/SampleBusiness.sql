-- Sample data for the database Business (standard edition), for trying the till with the SQL Server stand-in.
-- No administrator row: the program creates the administrator itself when there is none.

INSERT INTO [Version] (DomainName, VerName, Remark) VALUES (N'BJ', N'standard', N'示例账套');

INSERT INTO Users (UserID, Code, Name, Password, IsSys, IsPos) VALUES (N'U001', N'001', N'收银员', N'123', 0, 1);
INSERT INTO UserRight (UserID, SheetName, RightName) VALUES (N'U001', N'OutSheet', N'Edit');
INSERT INTO UserRight (UserID, SheetName, RightName) VALUES (N'U001', N'RecipeSheet', N'Edit');

INSERT INTO Storehouse (StorehouseID, Name) VALUES (N'01', N'主仓库');
INSERT INTO Storehouse (StorehouseID, Name) VALUES (N'02', N'门市仓库');

INSERT INTO Employee (EmployeeID, Name) VALUES (N'001', N'张三');

INSERT INTO Customer (CustomerID, Name) VALUES (N'0001', N'零售客户');
INSERT INTO Customer (CustomerID, Name) VALUES (N'0002', N'华联超市');

INSERT INTO Leaguer (LeaguerID, Name) VALUES (N'L001', N'李四');

-- Price1..Price5: price levels (Price3 is the till's default); RefPrice: reference price; TaxPrice: price incl. tax.
-- 10011 and 10012 share the code prefix 1001 with 1001 itself, so typing 1001 can match several products.
INSERT INTO Product (ProductID, Code, Name, Unit, Price1, Price2, Price3, Price4, Price5, RefPrice, TaxPrice, MinPrice, MaxPrice)
VALUES (N'1001', N'1001', N'可口可乐', N'瓶', 3.00, 2.90, 3.00, 2.80, 2.50, 3.00, 3.00, 2.50, 3.50);
INSERT INTO Product (ProductID, Code, Name, Unit, Price1, Price2, Price3, Price4, Price5, RefPrice, TaxPrice, MinPrice, MaxPrice)
VALUES (N'1002', N'1002', N'雪碧', N'瓶', 3.00, 2.90, 3.00, 2.80, 2.50, 3.00, 3.00, 2.50, 3.50);
INSERT INTO Product (ProductID, Code, Name, Unit, Price1, Price2, Price3, Price4, Price5, RefPrice, TaxPrice, MinPrice, MaxPrice)
VALUES (N'1003', N'1003', N'矿泉水', N'瓶', 1.50, 1.40, 1.50, 1.30, 1.20, 1.50, 1.50, 1.00, 2.00);
INSERT INTO Product (ProductID, Code, Name, Unit, Price1, Price2, Price3, Price4, Price5, RefPrice, TaxPrice, MinPrice, MaxPrice)
VALUES (N'1004', N'1004', N'方便面', N'袋', 4.50, 4.30, 4.50, 4.20, 4.00, 4.50, 4.50, 4.00, 5.00);
INSERT INTO Product (ProductID, Code, Name, Unit, Price1, Price2, Price3, Price4, Price5, RefPrice, TaxPrice, MinPrice, MaxPrice)
VALUES (N'10011', N'10011', N'可口可乐(大瓶)', N'瓶', 6.50, 6.30, 6.50, 6.00, 5.80, 6.50, 6.50, 6.00, 7.00);
INSERT INTO Product (ProductID, Code, Name, Unit, Price1, Price2, Price3, Price4, Price5, RefPrice, TaxPrice, MinPrice, MaxPrice)
VALUES (N'10012', N'10012', N'可口可乐(罐装)', N'罐', 2.50, 2.40, 2.50, 2.30, 2.20, 2.50, 2.50, 2.00, 3.00);

-- 可口可乐 sells by the bottle or by the case of 24.
INSERT INTO ProductUnit (ProductID, UnitName, UnitRef) VALUES (N'1001', N'瓶', 1);
INSERT INTO ProductUnit (ProductID, UnitName, UnitRef) VALUES (N'1001', N'箱', 24);

INSERT INTO StorehouseBalance (StorehouseID, ProductID, BalQuantity) VALUES (N'01', N'1001', 240);
INSERT INTO StorehouseBalance (StorehouseID, ProductID, BalQuantity) VALUES (N'01', N'1002', 120);
INSERT INTO StorehouseBalance (StorehouseID, ProductID, BalQuantity) VALUES (N'01', N'1003', 200);
INSERT INTO StorehouseBalance (StorehouseID, ProductID, BalQuantity) VALUES (N'01', N'1004', 100);
INSERT INTO StorehouseBalance (StorehouseID, ProductID, BalQuantity) VALUES (N'01', N'10011', 60);
INSERT INTO StorehouseBalance (StorehouseID, ProductID, BalQuantity) VALUES (N'01', N'10012', 96);
GO
