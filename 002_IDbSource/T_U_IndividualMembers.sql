CREATE TABLE T_U_IndividualMembers (
    U_Key nvarchar(50) NOT NULL PRIMARY KEY,
    U_Pwd nvarchar(50) NOT NULL
);
