-- Settings of the device API, read by Program through Proc_TA_BiostarAPI.
CREATE TABLE TA_DeviceAPI
(
    APIID INT AUTO_INCREMENT PRIMARY KEY,
    APIURL VARCHAR(255) NOT NULL,
    BiostarUsername VARCHAR(100) NOT NULL,
    BiostarPassword VARCHAR(100) NOT NULL,
    Createdby VARCHAR(100) NULL,
    isMainAPI INT NOT NULL
);

DELIMITER //
-- Parameters in the order GetBiostar_APIDetails passes them. Tag 'S' selects the rows of the
-- given isMainAPI.
CREATE PROCEDURE Proc_TA_BiostarAPI(IN p_tag CHAR(1), IN p_APIID VARCHAR(20), IN p_APIURL VARCHAR(255),
    IN p_BiostarUsername VARCHAR(100), IN p_BiostarPassword VARCHAR(100), IN p_Createdby VARCHAR(100),
    IN p_isMainAPI INT)
BEGIN
    IF p_tag = 'S' THEN
        SELECT APIID, APIURL, BiostarUsername, BiostarPassword, Createdby, isMainAPI
        FROM TA_DeviceAPI WHERE isMainAPI = p_isMainAPI;
    END IF;
END //
DELIMITER ;

-- The device API stand-in on this machine, started as the README says.
INSERT INTO TA_DeviceAPI (APIURL, BiostarUsername, BiostarPassword, Createdby, isMainAPI)
VALUES ('http://127.0.0.1:8080/api/', 'admin', 'admin123', 'setup', 1);
