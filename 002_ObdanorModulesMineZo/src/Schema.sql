-- The module's items and stored procedures, for MariaDB standing in for SQL Server.
-- Each procedure takes the parameters that SqlDataProvider passes, in that order.
CREATE TABLE IF NOT EXISTS Obdanor_MineZo (
  ItemId INT AUTO_INCREMENT PRIMARY KEY,
  ModuleId INT NOT NULL,
  Content TEXT NOT NULL,
  CreatedByUser INT NOT NULL,
  CreatedDate DATETIME NOT NULL,
  INDEX (ModuleId)
);

CREATE OR REPLACE PROCEDURE Obdanor_GetMineZos(IN p_ModuleId INT)
  SELECT ItemId, ModuleId, Content, CreatedByUser, CreatedDate FROM Obdanor_MineZo
  WHERE ModuleId = p_ModuleId ORDER BY ItemId;

CREATE OR REPLACE PROCEDURE Obdanor_GetMineZo(IN p_ModuleId INT, IN p_ItemId INT)
  SELECT ItemId, ModuleId, Content, CreatedByUser, CreatedDate FROM Obdanor_MineZo
  WHERE ModuleId = p_ModuleId AND ItemId = p_ItemId;

CREATE OR REPLACE PROCEDURE Obdanor_AddMineZo(IN p_ModuleId INT, IN p_Content TEXT, IN p_UserId INT)
  INSERT INTO Obdanor_MineZo (ModuleId, Content, CreatedByUser, CreatedDate)
  VALUES (p_ModuleId, p_Content, p_UserId, NOW());

CREATE OR REPLACE PROCEDURE Obdanor_UpdateMineZo(IN p_ModuleId INT, IN p_ItemId INT, IN p_Content TEXT, IN p_UserId INT)
  UPDATE Obdanor_MineZo SET Content = p_Content, CreatedByUser = p_UserId
  WHERE ModuleId = p_ModuleId AND ItemId = p_ItemId;

CREATE OR REPLACE PROCEDURE Obdanor_DeleteMineZo(IN p_ModuleId INT, IN p_ItemId INT)
  DELETE FROM Obdanor_MineZo WHERE ModuleId = p_ModuleId AND ItemId = p_ItemId;
