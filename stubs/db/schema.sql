-- Stand-in for the SQL Server databases, in MariaDB's dialect: the common database commonCon,
-- which names each company's database for its URL, and one company database, democompany.
-- Loading it again starts both afresh.
DROP DATABASE IF EXISTS commonCon;
CREATE DATABASE commonCon;
CREATE OR REPLACE USER 'commonCon'@'%' IDENTIFIED BY '<password>';
GRANT ALL ON commonCon.* TO 'commonCon'@'%';

CREATE TABLE commonCon.tblCompany (
    Url VARCHAR(200) PRIMARY KEY,
    DatabaseName VARCHAR(64) NOT NULL,
    UserId VARCHAR(64) NOT NULL,
    Password VARCHAR(64) NOT NULL
);
INSERT INTO commonCon.tblCompany VALUES ('democompany.example', 'democompany', 'democompany', 'democompany_pw');

DELIMITER //
CREATE PROCEDURE commonCon.SPS_GETDATABASEINFROMATIONCOMPANYWISE(IN p_Url VARCHAR(200))
BEGIN
    SELECT Url, DatabaseName, UserId, Password FROM commonCon.tblCompany WHERE Url = p_Url;
END //
DELIMITER ;

DROP DATABASE IF EXISTS democompany;
CREATE DATABASE democompany;
CREATE OR REPLACE USER 'democompany'@'%' IDENTIFIED BY 'democompany_pw';
GRANT ALL ON democompany.* TO 'democompany'@'%';

CREATE TABLE democompany.TBLMAGICPLUSDATA (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    REORDID VARCHAR(20) NOT NULL,
    EMPLOYEEENROLLNUMBER INT NOT NULL,
    COMMNUMBER INT NOT NULL,
    COMMMODE INT NOT NULL,
    SIGNINDATE VARCHAR(10) NOT NULL,
    SIGNINTIME VARCHAR(8) NOT NULL,
    UPDATESTATUS INT NOT NULL,
    BranchID INT NOT NULL,
    IpAddress VARCHAR(50) NOT NULL
);

CREATE TABLE democompany.tblBranch (
    branch_id INT PRIMARY KEY,
    branch_name VARCHAR(100) NOT NULL
);
INSERT INTO democompany.tblBranch VALUES (1, 'Head Office'), (2, 'North Branch');

DELIMITER //
CREATE PROCEDURE democompany.SP_S_Branch()
BEGIN
    SELECT branch_id, branch_name FROM democompany.tblBranch ORDER BY branch_id;
END //

CREATE PROCEDURE democompany.SPS_GETMAXATTENDANCEDATEBYDEVICEIP(IN p_IpAddress VARCHAR(50))
BEGIN
    SELECT IFNULL(DATE_FORMAT(MAX(STR_TO_DATE(CONCAT(SIGNINDATE, ' ', SIGNINTIME), '%m/%d/%Y %H:%i:%s')), '%Y-%m-%d %H:%i:%s'), '')
    FROM democompany.TBLMAGICPLUSDATA WHERE IpAddress = p_IpAddress;
END //
DELIMITER ;
