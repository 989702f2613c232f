-- Tables, procedures and the seed user of the Security database (MariaDB). Safe to load again over an
-- existing database. Passwords are stored only as SHA2(..., 512). Columns are always qualified, since a
-- procedure parameter hides a column of the same name.

CREATE TABLE IF NOT EXISTS Users (
    Login VARCHAR(50) NOT NULL PRIMARY KEY,
    Password CHAR(128) NULL,
    UserStatus TINYINT UNSIGNED NOT NULL DEFAULT 1,
    LastIPAddress VARCHAR(50) NULL,
    ActivityBy VARCHAR(36) NULL,
    ActivityFrom VARCHAR(16) NULL
) ENGINE = InnoDB;

-- One row per company and contact of a login.
CREATE TABLE IF NOT EXISTS UserContacts (
    UserContactId INT AUTO_INCREMENT PRIMARY KEY,
    Login VARCHAR(50) NOT NULL,
    ContactId INT NULL,
    CompanyReference CHAR(36) NULL,
    ContactReference CHAR(36) NULL UNIQUE,
    FOREIGN KEY (Login) REFERENCES Users (Login) ON UPDATE CASCADE
) ENGINE = InnoDB;

CREATE TABLE IF NOT EXISTS ResetPasswordRequests (
    ResetKey VARCHAR(20) NOT NULL PRIMARY KEY,
    Login VARCHAR(50) NOT NULL,
    IsUsed BOOLEAN NOT NULL DEFAULT FALSE,
    ActivityBy VARCHAR(36) NULL,
    ActivityFrom VARCHAR(16) NULL,
    CreatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    FOREIGN KEY (Login) REFERENCES Users (Login) ON UPDATE CASCADE
) ENGINE = InnoDB;

CREATE TABLE IF NOT EXISTS ApiLog (
    ApiLogId BIGINT AUTO_INCREMENT PRIMARY KEY,
    Url VARCHAR(2000) NULL,
    Request LONGTEXT NULL,
    Response LONGTEXT NULL,
    ErrorMessage VARCHAR(1000) NULL,
    Code INT NULL,
    LoggedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
) ENGINE = InnoDB;

DELIMITER //

DROP PROCEDURE IF EXISTS usp_UserLoginGet //
CREATE PROCEDURE usp_UserLoginGet(IN Login VARCHAR(50), IN Password VARCHAR(128), IN IPAddress VARCHAR(50), OUT ResponseCode INT)
BEGIN
    DECLARE userStatus TINYINT UNSIGNED;
    SELECT u.UserStatus INTO userStatus FROM Users u WHERE u.Login = Login AND u.Password = SHA2(Password, 512);
    IF userStatus IS NULL THEN
        SET ResponseCode = 6102;
    ELSEIF userStatus <> 1 THEN
        SET ResponseCode = 6104;
    ELSE
        UPDATE Users u SET u.LastIPAddress = IPAddress WHERE u.Login = Login;
        SELECT c.ContactId AS ContactID, u.UserStatus, c.CompanyReference, c.ContactReference
        FROM Users u JOIN UserContacts c ON c.Login = u.Login WHERE u.Login = Login ORDER BY c.UserContactId;
        SET ResponseCode = 6101;
    END IF;
END //

DROP PROCEDURE IF EXISTS usp_UserCompanySwitch //
CREATE PROCEDURE usp_UserCompanySwitch(IN CurrentCompanyReference CHAR(36), IN CurrentContactReference CHAR(36),
    IN SwitchCompanyReference CHAR(36), IN SwitchContactReference CHAR(36), OUT ResponseCode INT)
BEGIN
    IF EXISTS (SELECT 1 FROM UserContacts cur
               JOIN UserContacts sw ON sw.Login = cur.Login
               JOIN Users u ON u.Login = cur.Login AND u.UserStatus = 1
               WHERE cur.CompanyReference = CurrentCompanyReference AND cur.ContactReference = CurrentContactReference
                 AND sw.CompanyReference = SwitchCompanyReference AND sw.ContactReference = SwitchContactReference) THEN
        SET ResponseCode = 6144;
    ELSE
        SET ResponseCode = 6145;
    END IF;
END //

DROP PROCEDURE IF EXISTS usp_UserAdd //
CREATE PROCEDURE usp_UserAdd(IN Login VARCHAR(50), IN Password VARCHAR(128), IN ContactId INT, IN CompanyReference CHAR(36),
    IN ContactReference CHAR(36), IN ActivityBy VARCHAR(36), IN ActivityFrom VARCHAR(16), OUT ResponseCode INT)
BEGIN
    DECLARE EXIT HANDLER FOR SQLEXCEPTION
    BEGIN
        ROLLBACK;
        SET ResponseCode = 6122;
    END;
    START TRANSACTION;
    IF NOT EXISTS (SELECT 1 FROM Users u WHERE u.Login = Login) THEN
        INSERT INTO Users (Login, Password, UserStatus, ActivityBy, ActivityFrom)
        VALUES (Login, SHA2(Password, 512), 1, ActivityBy, ActivityFrom);
        SET ResponseCode = 6121;
    ELSEIF EXISTS (SELECT 1 FROM UserContacts c WHERE c.Login = Login
                   AND c.CompanyReference <=> CompanyReference AND c.ContactReference <=> ContactReference) THEN
        SET ResponseCode = 6128;
    ELSE
        SET ResponseCode = 6138;
    END IF;
    IF ResponseCode <> 6128 THEN
        INSERT INTO UserContacts (Login, ContactId, CompanyReference, ContactReference)
        VALUES (Login, ContactId, CompanyReference, ContactReference);
    END IF;
    COMMIT;
END //

DROP PROCEDURE IF EXISTS usp_UserEdit //
CREATE PROCEDURE usp_UserEdit(IN Login VARCHAR(50), IN ContactId INT, IN CompanyReference CHAR(36), IN ContactReference CHAR(36),
    IN ActivityBy VARCHAR(36), IN ActivityFrom VARCHAR(16), OUT ResponseCode INT)
BEGIN
    DECLARE oldLogin VARCHAR(50);
    SELECT c.Login INTO oldLogin FROM UserContacts c WHERE c.ContactReference = ContactReference;
    IF oldLogin IS NULL THEN
        SET ResponseCode = 6139;
    ELSE
        UPDATE UserContacts c SET c.ContactId = ContactId, c.CompanyReference = CompanyReference WHERE c.ContactReference = ContactReference;
        UPDATE Users u SET u.Login = Login, u.ActivityBy = ActivityBy, u.ActivityFrom = ActivityFrom WHERE u.Login = oldLogin;
        SET ResponseCode = 6127;
    END IF;
END //

DROP PROCEDURE IF EXISTS usp_UserStatusUpdate //
CREATE PROCEDURE usp_UserStatusUpdate(IN ContactReference VARCHAR(50), IN Status TINYINT UNSIGNED,
    IN ActivityBy VARCHAR(36), IN ActivityFrom VARCHAR(16), OUT ResponseCode INT)
BEGIN
    IF EXISTS (SELECT 1 FROM UserContacts c WHERE c.ContactReference = ContactReference) THEN
        UPDATE Users u JOIN UserContacts c ON c.Login = u.Login
        SET u.UserStatus = Status, u.ActivityBy = ActivityBy, u.ActivityFrom = ActivityFrom
        WHERE c.ContactReference = ContactReference;
        SET ResponseCode = 6134;
    ELSE
        SET ResponseCode = 6139;
    END IF;
END //

-- With a reset key the key's login gets the new password and the key is spent; otherwise the old password is checked.
DROP PROCEDURE IF EXISTS usp_UserChangePassword //
CREATE PROCEDURE usp_UserChangePassword(IN Login VARCHAR(50), IN Password VARCHAR(128), IN OldPassword VARCHAR(128),
    IN ResetKey VARCHAR(20), IN ActivityBy VARCHAR(36), IN ActivityFrom VARCHAR(16), OUT ResponseCode INT, OUT ReturnValue INT)
BEGIN
    DECLARE userLogin VARCHAR(50);
    IF ResetKey IS NOT NULL THEN
        SELECT r.Login INTO userLogin FROM ResetPasswordRequests r WHERE r.ResetKey = ResetKey AND NOT r.IsUsed;
        UPDATE ResetPasswordRequests r SET r.IsUsed = TRUE WHERE r.ResetKey = ResetKey;
        SET ResponseCode = IF(userLogin IS NULL, 6133, 6112);
    ELSEIF NOT EXISTS (SELECT 1 FROM Users u WHERE u.Login = Login) THEN
        SET ResponseCode = 6106;
    ELSEIF NOT EXISTS (SELECT 1 FROM Users u WHERE u.Login = Login AND u.Password = SHA2(OldPassword, 512)) THEN
        SET ResponseCode = 6105;
    ELSE
        SET userLogin = Login, ResponseCode = 6112;
    END IF;
    UPDATE Users u SET u.Password = SHA2(Password, 512), u.ActivityBy = ActivityBy, u.ActivityFrom = ActivityFrom
    WHERE u.Login = userLogin;
    SET ReturnValue = ResponseCode;
END //

DROP PROCEDURE IF EXISTS usp_ResetPasswordRequestAdd //
CREATE PROCEDURE usp_ResetPasswordRequestAdd(IN Login VARCHAR(50), IN ActivityFrom VARCHAR(16), IN ActivityBy VARCHAR(36),
    OUT ResetKey VARCHAR(20), OUT ReturnValue INT)
BEGIN
    SET ResetKey = NULL;
    IF EXISTS (SELECT 1 FROM Users u WHERE u.Login = Login) THEN
        SET ResetKey = LOWER(HEX(RANDOM_BYTES(10)));
        INSERT INTO ResetPasswordRequests (ResetKey, Login, ActivityBy, ActivityFrom) VALUES (ResetKey, Login, ActivityBy, ActivityFrom);
        SET ReturnValue = 6129;
    ELSE
        SET ReturnValue = 6139;
    END IF;
END //

DROP PROCEDURE IF EXISTS usp_LogApiAdd //
CREATE PROCEDURE usp_LogApiAdd(IN Url VARCHAR(2000), IN Request LONGTEXT, IN Response LONGTEXT, IN ErrorMessage VARCHAR(1000), IN Code INT)
BEGIN
    INSERT INTO ApiLog (Url, Request, Response, ErrorMessage, Code) VALUES (Url, Request, Response, ErrorMessage, Code);
END //

DELIMITER ;

-- The seed user, active in two companies: admin@security.local / Admin@12345
INSERT IGNORE INTO Users (Login, Password, UserStatus) VALUES ('admin@security.local', SHA2('Admin@12345', 512), 1);
INSERT IGNORE INTO UserContacts (Login, ContactId, CompanyReference, ContactReference) VALUES
    ('admin@security.local', 1, '11111111-1111-1111-1111-111111111111', 'aaaaaaaa-0000-0000-0000-000000000001'),
    ('admin@security.local', 2, '22222222-2222-2222-2222-222222222222', 'aaaaaaaa-0000-0000-0000-000000000002');
