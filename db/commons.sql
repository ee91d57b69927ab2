-- Data library (VELNORIACommons) schema (T-SQL, SQL Server 2000 era).
-- Shares the database with the site; sp_getmylist is defined in site.sql.
-- Apply once to an empty database after site.sql; batches are separated by GO lines.

-- registrations: R_Type 1 user, 2 station; Status 0 pending, 1 active, 2 disabled
CREATE TABLE Reg_Info (
	RegID int IDENTITY(1,1) PRIMARY KEY,
	RegName nvarchar(100) NOT NULL,
	PWS varchar(50) NULL,
	MyFlag nvarchar(50) NULL,
	R_Type int NOT NULL DEFAULT (1),
	City_ID int NULL,
	Status int NOT NULL DEFAULT (0),
	PWSQuestion nvarchar(100) NULL,
	PWSAnswer nvarchar(100) NULL,
	ConfirmCode varchar(50) NULL,
	Reg_DT datetime NOT NULL DEFAULT (getdate()),
	Last_Login_DT datetime NULL,
	Login_IP varchar(50) NULL
)
GO

-- one row per Reg_Info row (RegID); no Status/City_ID here (unqualified in joins)
CREATE TABLE Account_Info (
	RegID int NOT NULL PRIMARY KEY,
	NickName nvarchar(50) NULL,
	MyFlag nvarchar(50) NULL,
	Sex nvarchar(10) NULL,
	Birthday datetime NULL,
	Photo nvarchar(100) NULL,
	Homepage nvarchar(200) NULL,
	Introduction nvarchar(2000) NULL,
	Accept_mail int NOT NULL DEFAULT (1),
	Contactman nvarchar(50) NULL,
	PID varchar(50) NULL,
	Tel nvarchar(50) NULL,
	Zip varchar(20) NULL,
	Address nvarchar(200) NULL,
	Account_ID int NULL,
	Account_Password varchar(50) NULL,
	Is_IP_Limit int NOT NULL DEFAULT (0),
	Limit_IPs nvarchar(1000) NULL,
	Is_MAC_Limit int NOT NULL DEFAULT (0),
	Limit_MAC nvarchar(1000) NULL
)
GO

CREATE TABLE Account_Emp (
	Emp_ID int IDENTITY(1,1) PRIMARY KEY,
	Login_Password varchar(50) NULL,
	Is_IP_Limit int NOT NULL DEFAULT (0),
	Limit_IPs nvarchar(1000) NULL,
	Is_MAC_Limit int NOT NULL DEFAULT (0),
	Limit_MAC nvarchar(1000) NULL
)
GO

-- Admin_Status 0 enabled; Is_SysAdmin and Is_IP_Limit are read as bool
CREATE TABLE Admin_User (
	Admin_ID int IDENTITY(1,1) PRIMARY KEY,
	Admin_Name nvarchar(50) NOT NULL,
	Admin_Password nvarchar(50) NULL,
	Real_Name nvarchar(50) NULL,
	Admin_Status int NOT NULL DEFAULT (0),
	Right_CodeStr nvarchar(1000) NULL,
	Is_SysAdmin bit NOT NULL DEFAULT (0),
	Is_IP_Limit bit NOT NULL DEFAULT (0),
	Limit_IPs nvarchar(1000) NULL,
	Login_Count int NOT NULL DEFAULT (0),
	Login_Time datetime NULL,
	Login_IP varchar(50) NULL
)
GO

CREATE TABLE Admin_Log (
	Log_ID int IDENTITY(1,1) PRIMARY KEY,
	Admin_ID int NOT NULL,
	Cat_FCode varchar(20) NULL,
	From_IP varchar(50) NULL,
	Description nvarchar(1000) NULL,
	Log_Time datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE Admin_FunFCat (
	Cat_FCode varchar(20) NOT NULL PRIMARY KEY,
	Cat_FName nvarchar(50) NULL
)
GO

CREATE TABLE maclist (
	macadd varchar(50) NOT NULL
)
GO

-- books; Status 0 in hand, 1-3 set by notes
CREATE TABLE Book_Info (
	BID int IDENTITY(1,1) PRIMARY KEY,
	CNO varchar(20) NOT NULL,
	Title nvarchar(200) NOT NULL,
	SubTitle nvarchar(200) NULL,
	ISBN varchar(20) NULL,
	Author nvarchar(100) NULL,
	Translater nvarchar(100) NULL,
	Publish nvarchar(100) NULL,
	Category nvarchar(50) NULL,
	Book_Des nvarchar(4000) NULL,
	C_Account int NOT NULL,
	C_rule nvarchar(1000) NULL,
	B_Account int NOT NULL,
	Create_DT datetime NOT NULL DEFAULT (getdate()),
	Touch_DT datetime NOT NULL DEFAULT (getdate()),
	Status int NOT NULL DEFAULT (0),
	Photo nvarchar(100) NULL,
	phobk nvarchar(100) NULL
)
GO

CREATE TABLE Note_Info (
	NID int IDENTITY(1,1) PRIMARY KEY,
	BID int NOT NULL,
	Title nvarchar(200) NULL,
	N_AccountID int NOT NULL,
	PostDT datetime NOT NULL DEFAULT (getdate()),
	Content nvarchar(4000) NULL,
	Status int NOT NULL DEFAULT (0),
	Photo nvarchar(100) NULL,
	BType int NOT NULL DEFAULT (0),
	Good int NOT NULL DEFAULT (0),
	City int NULL,
	Backcount int NOT NULL DEFAULT (0),
	LastBack datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE Wait_Info (
	WID int IDENTITY(1,1) PRIMARY KEY,
	BID int NOT NULL,
	C_Account int NOT NULL,
	RequestDT datetime NOT NULL DEFAULT (getdate()),
	Status int NOT NULL DEFAULT (0)
)
GO

-- book labels
CREATE TABLE Remark_Info (
	RID int IDENTITY(1,1) PRIMARY KEY,
	Remark nvarchar(50) NOT NULL
)
GO

CREATE TABLE Remark_Book_Rel (
	RID int NOT NULL,
	BID int NOT NULL
)
GO

-- per-book figures kept by procUpdateBookExtend
CREATE TABLE Book_Extend_Info (
	BID int NOT NULL,
	List_Order int NOT NULL,
	Ext_Name nvarchar(50) NOT NULL,
	Ext_Value int NOT NULL
)
GO

-- SType 1 station shelf, 2 group shelf; BloneID = station RegID or group GID
CREATE TABLE Shelf_Info (
	SID int IDENTITY(1,1) PRIMARY KEY,
	SType int NOT NULL,
	BloneID int NOT NULL
)
GO

CREATE TABLE Book_Shelf_Rel (
	SID int NOT NULL,
	BID int NOT NULL
)
GO

-- Status -1 disabled, 0 in use; TID = the region's forum
CREATE TABLE Province_Info (
	Province_ID int IDENTITY(1,1) PRIMARY KEY,
	Country_ID int NULL,
	Province_Code varchar(20) NULL,
	Province_Name nvarchar(50) NOT NULL,
	Description nvarchar(500) NULL,
	Capital_City_ID int NULL,
	List_Order int NOT NULL DEFAULT (0),
	Status int NOT NULL DEFAULT (0),
	TID int NULL
)
GO

CREATE TABLE City_Info (
	City_ID int IDENTITY(1,1) PRIMARY KEY,
	Province_ID int NOT NULL,
	City_Code varchar(20) NULL,
	City_Name nvarchar(50) NOT NULL,
	Description nvarchar(500) NULL,
	List_Order int NOT NULL DEFAULT (0),
	Status int NOT NULL DEFAULT (0),
	TID int NULL,
	Create_Account int NULL
)
GO

-- stations: RegID is the station's Reg_Info row; Status 2 removed
CREATE TABLE Station_Info (
	RegID int NOT NULL PRIMARY KEY,
	Station_Name nvarchar(100) NULL,
	MyFlag nvarchar(50) NULL,
	TID int NULL,
	Logo nvarchar(100) NULL,
	Status int NOT NULL DEFAULT (0),
	Address nvarchar(200) NULL,
	Tel nvarchar(50) NULL,
	im_info nvarchar(100) NULL,
	homepage nvarchar(200) NULL,
	Introduction nvarchar(2000) NULL,
	Message nvarchar(2000) NULL
)
GO

CREATE TABLE Corner_Info (
	CID int IDENTITY(1,1) PRIMARY KEY,
	SID int NOT NULL,
	CName nvarchar(100) NOT NULL,
	CDesc nvarchar(1000) NULL,
	Tel nvarchar(50) NULL,
	Contract_Name nvarchar(50) NULL,
	Address nvarchar(200) NULL,
	C_Account int NULL,
	Create_DT datetime NOT NULL DEFAULT (getdate())
)
GO

-- filled by positional inserts: keep the column order
CREATE TABLE Station_Account (
	SID int NOT NULL,
	AccountID int NOT NULL,
	JoinDT datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE Station_Blacklist (
	SID int NOT NULL,
	AccountID int NOT NULL,
	JoinDT datetime NOT NULL DEFAULT (getdate())
)
GO

-- Status 0 listed, 2 removed
CREATE TABLE Group_Info (
	GID int IDENTITY(1,1) PRIMARY KEY,
	GName nvarchar(50) NOT NULL,
	GDesc nvarchar(1000) NULL,
	MyFlag nvarchar(50) NULL,
	C_Account int NOT NULL,
	Image nvarchar(100) NULL,
	Status int NOT NULL DEFAULT (0),
	Create_DT datetime NOT NULL DEFAULT (getdate()),
	TID int NULL
)
GO

-- filled by positional inserts: keep the column order
CREATE TABLE Group_Account (
	GID int NOT NULL,
	AccountID int NOT NULL,
	JoinDT datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE Group_Blacklist (
	GID int NOT NULL,
	AccountID int NOT NULL,
	JoinDT datetime NOT NULL DEFAULT (getdate())
)
GO

-- MType 1 station, 2 group
CREATE TABLE Manage_Admin (
	MID int IDENTITY(1,1) PRIMARY KEY,
	MType int NOT NULL,
	MObject int NOT NULL,
	MAccount int NOT NULL
)
GO

-- forums: Ttype 2 station, 3 group, 4 province, 5 city
CREATE TABLE Thesis_Info (
	TID int IDENTITY(1,1) PRIMARY KEY,
	Ttype int NOT NULL,
	Title nvarchar(100) NULL,
	Status int NOT NULL DEFAULT (0)
)
GO

CREATE TABLE Forum_Info (
	FID int IDENTITY(1,1) PRIMARY KEY,
	TID int NOT NULL,
	Title nvarchar(200) NULL,
	AccountID int NOT NULL,
	PostDT datetime NOT NULL DEFAULT (getdate()),
	Content nvarchar(4000) NULL,
	Status int NOT NULL DEFAULT (0),
	Photo nvarchar(100) NULL,
	BType int NOT NULL DEFAULT (0),
	IS_Good int NOT NULL DEFAULT (0),
	IS_Top int NOT NULL DEFAULT (0),
	Backcount int NOT NULL DEFAULT (0),
	LastBack datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE Forum_FeedBack_Info (
	FBID int IDENTITY(1,1) PRIMARY KEY,
	FID int NOT NULL,
	PostDT datetime NOT NULL DEFAULT (getdate()),
	Content nvarchar(4000) NULL,
	AccountID int NOT NULL,
	Status int NOT NULL DEFAULT (0)
)
GO

-- MType 0 inbox copy, 1 sent copy; Status 1 read
CREATE TABLE Message_Info (
	MID int IDENTITY(1,1) PRIMARY KEY,
	To_Account int NULL,
	From_Account int NULL,
	Title nvarchar(200) NULL,
	Message nvarchar(4000) NULL,
	SendDT datetime NOT NULL DEFAULT (getdate()),
	Status int NOT NULL DEFAULT (0),
	MType int NOT NULL DEFAULT (0)
)
GO

-- filled by a positional insert: keep the column order
CREATE TABLE Friend_Info (
	MyAccount int NOT NULL,
	FriendAccount int NOT NULL
)
GO

-- comments on notes
CREATE TABLE Feedback_Info (
	FBID int IDENTITY(1,1) PRIMARY KEY,
	NID int NOT NULL,
	PostDT datetime NOT NULL DEFAULT (getdate()),
	RDesc nvarchar(2000) NULL,
	C_Account int NOT NULL,
	Status int NOT NULL DEFAULT (0)
)
GO

-- mail templates; Templates.Full casts Status to short and IsAuto to int
CREATE TABLE Templates (
	Temp_id int IDENTITY(1,1) PRIMARY KEY,
	Temp_name nvarchar(100) NOT NULL,
	Update_time datetime NOT NULL DEFAULT (getdate()),
	Author_id int NULL,
	Soft_id int NULL,
	Status smallint NOT NULL DEFAULT (1),
	Temp_desc nvarchar(4000) NULL,
	IsAuto int NOT NULL DEFAULT (0)
)
GO

CREATE TABLE Card_Info (
	Card_ID int NOT NULL PRIMARY KEY,
	Full_Name nvarchar(100) NULL,
	short_name nvarchar(50) NULL,
	List_Order int NOT NULL DEFAULT (0),
	Status int NOT NULL DEFAULT (0),
	Game_ID int NULL
)
GO

CREATE TABLE Author_Info (
	Author_id int NOT NULL PRIMARY KEY,
	View_Name nvarchar(50) NULL
)
GO

CREATE TABLE Com_Code (
	Type_ID int NOT NULL,
	Code_ID int NOT NULL,
	Code_Name nvarchar(50) NULL,
	Code_Value nvarchar(200) NULL,
	Description nvarchar(500) NULL,
	List_Order int NOT NULL DEFAULT (0),
	Status int NOT NULL DEFAULT (0),
	PRIMARY KEY (Type_ID, Code_ID)
)
GO

CREATE TABLE lodge (
	id int IDENTITY(1,1) PRIMARY KEY,
	submittime datetime NOT NULL DEFAULT (getdate()),
	disposetime datetime NOT NULL DEFAULT (getdate()),
	status int NOT NULL DEFAULT (0),
	level int NOT NULL DEFAULT (0),
	orderid varchar(16) NOT NULL DEFAULT (''),
	linkman nvarchar(20) NOT NULL DEFAULT (''),
	linknumber varchar(20) NOT NULL DEFAULT (''),
	email varchar(100) NOT NULL DEFAULT (''),
	result nvarchar(1000) NOT NULL DEFAULT (''),
	content nvarchar(4000) NOT NULL DEFAULT (''),
	checker int NOT NULL DEFAULT (0)
)
GO

-- named counters (sp_tnamevalue_getbooknumber)
CREATE TABLE TNameValue (
	TName varchar(50) NOT NULL PRIMARY KEY,
	TValue int NOT NULL
)
GO

-- seed: the counter and the four mail templates Common fills (Temp_id 1-4)
INSERT INTO TNameValue (TName, TValue) VALUES ('booknumber', 0)
INSERT INTO Templates (Temp_name, Update_time, Status, Temp_desc, IsAuto)
	VALUES (N'会员激活', getdate(), 1, N'您好！<br>请点击下面的链接激活您的会员帐户：<br><{$address}><br>如有疑问请联系 <{$question}>。', 0)
INSERT INTO Templates (Temp_name, Update_time, Status, Temp_desc, IsAuto)
	VALUES (N'忘记密码', getdate(), 1, N'您好！<br>您的新密码是：<{$newpwd}><br>请登录后及时修改密码。', 0)
INSERT INTO Templates (Temp_name, Update_time, Status, Temp_desc, IsAuto)
	VALUES (N'漂流站注册成功', getdate(), 1, N'您好！<br>您的漂流站申请已通过审核。<br>登录名：<{$loginname}><br>密码：<{$stationpwd}>', 0)
INSERT INTO Templates (Temp_name, Update_time, Status, Temp_desc, IsAuto)
	VALUES (N'漂流站注册失败', getdate(), 1, N'您好！<br>很抱歉，您的漂流站申请未能通过审核。', 0)
GO

-- register a member or a station: 0 ok, -1 RegName taken, -100 forum not created
CREATE PROCEDURE procUserReg
	@RegName nvarchar(100),
	@PWS varchar(50),
	@myflag nvarchar(50),
	@Sex nvarchar(10),
	@Birthday datetime,
	@R_Type int,
	@Introduction nvarchar(2000),
	@ConfirmCode varchar(50),
	@PWSQuestion nvarchar(100),
	@PWSAnswer nvarchar(100),
	@contactman nvarchar(50),
	@pid varchar(50),
	@tel nvarchar(50),
	@zip varchar(20),
	@address nvarchar(200),
	@City_ID int,
	@Status int,
	@Reg_ID int OUTPUT
AS
BEGIN
	DECLARE @TID int
	IF EXISTS (SELECT * FROM Reg_Info WHERE RegName = @RegName)
		RETURN -1

	INSERT INTO Reg_Info (RegName, PWS, MyFlag, R_Type, City_ID, Status, PWSQuestion, PWSAnswer, ConfirmCode, Reg_DT, Last_Login_DT)
		VALUES (@RegName, @PWS, @myflag, isnull(@R_Type, 1), @City_ID, isnull(@Status, 0), @PWSQuestion, @PWSAnswer, @ConfirmCode, getdate(), getdate())
	SET @Reg_ID = SCOPE_IDENTITY()

	INSERT INTO Account_Info (RegID, NickName, MyFlag, Sex, Birthday, Introduction, Contactman, PID, Tel, Zip, Address, Account_ID, Account_Password)
		VALUES (@Reg_ID, @myflag, @myflag, @Sex, @Birthday, @Introduction, @contactman, @pid, @tel, @zip, @address, @Reg_ID, @PWS)

	-- a station gets its forum and its shelf
	IF @R_Type = 2
	BEGIN
		INSERT INTO Thesis_Info (Ttype, Title, Status) VALUES (2, @myflag, 0)
		IF @@ERROR <> 0
			RETURN -100
		SET @TID = SCOPE_IDENTITY()
		INSERT INTO Station_Info (RegID, Station_Name, MyFlag, TID, Status, Address, Tel, Introduction)
			VALUES (@Reg_ID, @myflag, @myflag, @TID, 0, @address, @tel, @Introduction)
		INSERT INTO Shelf_Info (SType, BloneID) VALUES (1, @Reg_ID)
	END
	RETURN 0
END
GO

-- 0 ok, -1 Admin_Name taken
CREATE PROCEDURE procAddAdminUser
	@Admin_Name nvarchar(50),
	@Admin_Password nvarchar(50),
	@Real_Name nvarchar(50),
	@Admin_Status int,
	@Right_CodeStr nvarchar(1000),
	@Is_SysAdmin bit,
	@Is_IP_Limit bit,
	@Limit_IPs nvarchar(1000),
	@Admin_ID int OUTPUT
AS
BEGIN
	IF EXISTS (SELECT * FROM Admin_User WHERE Admin_Name = @Admin_Name)
		RETURN -1
	INSERT INTO Admin_User (Admin_Name, Admin_Password, Real_Name, Admin_Status, Right_CodeStr, Is_SysAdmin, Is_IP_Limit, Limit_IPs, Login_Count)
		VALUES (@Admin_Name, @Admin_Password, @Real_Name, isnull(@Admin_Status, 0), @Right_CodeStr, isnull(@Is_SysAdmin, 0), isnull(@Is_IP_Limit, 0), @Limit_IPs, 0)
	SET @Admin_ID = SCOPE_IDENTITY()
	RETURN 0
END
GO

-- next book number: @first3num 0-999, @last4num 1-10000
CREATE PROCEDURE sp_tnamevalue_getbooknumber
	@first3num int OUTPUT,
	@last4num int OUTPUT
AS
BEGIN
	DECLARE @n int
	UPDATE TNameValue SET TValue = TValue + 1 WHERE TName = 'booknumber'
	SELECT @n = TValue - 1 FROM TNameValue WHERE TName = 'booknumber'
	SET @first3num = (@n / 10000) % 1000
	SET @last4num = @n % 10000 + 1
END
GO

-- 0 ok, -1 CNO taken
CREATE PROCEDURE procBookReg
	@Title nvarchar(200),
	@ISBN varchar(20),
	@CNO varchar(20),
	@C_Account int,
	@C_rule nvarchar(1000),
	@SubTitle nvarchar(200),
	@Author nvarchar(100),
	@Translater nvarchar(100),
	@Publish nvarchar(100),
	@Book_Des nvarchar(4000),
	@Category nvarchar(50),
	@BID int OUTPUT
AS
BEGIN
	IF EXISTS (SELECT * FROM Book_Info WHERE CNO = @CNO)
		RETURN -1
	INSERT INTO Book_Info (CNO, Title, SubTitle, ISBN, Author, Translater, Publish, Category, Book_Des, C_Account, C_rule, B_Account, Create_DT, Touch_DT, Status)
		VALUES (@CNO, @Title, @SubTitle, @ISBN, @Author, @Translater, @Publish, @Category, @Book_Des, @C_Account, @C_rule, @C_Account, getdate(), getdate(), 0)
	SET @BID = SCOPE_IDENTITY()
	RETURN 0
END
GO

-- refresh a book's figures in Book_Extend_Info
CREATE PROCEDURE procUpdateBookExtend
	@BID int
AS
BEGIN
	DELETE FROM Book_Extend_Info WHERE BID = @BID
	INSERT INTO Book_Extend_Info (BID, List_Order, Ext_Name, Ext_Value)
		SELECT @BID, 1, N'漂流次数', count(*) FROM Note_Info WHERE BID = @BID AND BType = 2
	INSERT INTO Book_Extend_Info (BID, List_Order, Ext_Name, Ext_Value)
		SELECT @BID, 2, N'动态数', count(*) FROM Note_Info WHERE BID = @BID
	INSERT INTO Book_Extend_Info (BID, List_Order, Ext_Name, Ext_Value)
		SELECT @BID, 3, N'等待人数', count(*) FROM Wait_Info WHERE BID = @BID AND Status = 0
END
GO

-- link a label to a book, creating the label if new
CREATE PROCEDURE procRemark
	@BID int,
	@Remark nvarchar(50)
AS
BEGIN
	DECLARE @RID int
	SELECT @RID = RID FROM Remark_Info WHERE Remark = @Remark
	IF @RID IS NULL
	BEGIN
		INSERT INTO Remark_Info (Remark) VALUES (@Remark)
		SET @RID = SCOPE_IDENTITY()
	END
	IF NOT EXISTS (SELECT * FROM Remark_Book_Rel WHERE RID = @RID AND BID = @BID)
		INSERT INTO Remark_Book_Rel (RID, BID) VALUES (@RID, @BID)
END
GO

-- 0 ok, -1 same city name in the province
CREATE PROCEDURE procCityReg
	@City_Name nvarchar(50),
	@Province_ID int,
	@Create_Account int,
	@City_ID int OUTPUT
AS
BEGIN
	DECLARE @TID int
	IF EXISTS (SELECT * FROM City_Info WHERE City_Name = @City_Name AND Province_ID = @Province_ID)
		RETURN -1
	INSERT INTO Thesis_Info (Ttype, Title, Status) VALUES (5, @City_Name, 0)
	SET @TID = SCOPE_IDENTITY()
	INSERT INTO City_Info (Province_ID, City_Name, List_Order, Status, TID, Create_Account)
		VALUES (@Province_ID, @City_Name, 0, 0, @TID, @Create_Account)
	SET @City_ID = SCOPE_IDENTITY()
	RETURN 0
END
GO

-- forum page: doCount 1 gives the count; OrderType 0/1 PostDT desc/asc, 2/3 Backcount desc/asc
CREATE PROCEDURE sp_getforumlist
	@Fields nvarchar(1000),
	@PageSize int,
	@PageIndex int,
	@doCount int,
	@OrderType int,
	@strWhere nvarchar(2000)
AS
BEGIN
	DECLARE @sql nvarchar(4000), @where nvarchar(2100), @order nvarchar(100)

	SET @where = ' WHERE Forum_Info.Status=0'
	IF LTRIM(RTRIM(@strWhere)) <> ''
		SET @where = @where + ' AND (' + @strWhere + ')'

	IF @doCount = 1
		SET @sql = 'SELECT COUNT(*) FROM Forum_Info' + @where
	ELSE
	BEGIN
		SET @order = 'Forum_Info.PostDT DESC'
		IF @OrderType = 1 SET @order = 'Forum_Info.PostDT ASC'
		IF @OrderType = 2 SET @order = 'Forum_Info.Backcount DESC'
		IF @OrderType = 3 SET @order = 'Forum_Info.Backcount ASC'
		IF @PageSize < 1 SET @PageSize = 1
		IF @PageIndex < 1 SET @PageIndex = 1
		SET @sql = 'SELECT ' + @Fields + ' FROM Forum_Info' + @where
			+ ' ORDER BY ' + @order
			+ ' OFFSET ' + CONVERT(varchar(12), (@PageIndex - 1) * @PageSize) + ' ROWS'
			+ ' FETCH NEXT ' + CONVERT(varchar(12), @PageSize) + ' ROWS ONLY'
	END

	EXEC (@sql)
END
GO

-- 0 ok, -1 GName taken; the group gets its forum and its shelf
CREATE PROCEDURE procGroupReg
	@GName nvarchar(50),
	@GDesc nvarchar(1000),
	@MyFlag nvarchar(50),
	@C_Account int,
	@GID int OUTPUT
AS
BEGIN
	DECLARE @TID int
	IF EXISTS (SELECT * FROM Group_Info WHERE GName = @GName)
		RETURN -1
	INSERT INTO Thesis_Info (Ttype, Title, Status) VALUES (3, @GName, 0)
	SET @TID = SCOPE_IDENTITY()
	INSERT INTO Group_Info (GName, GDesc, MyFlag, C_Account, Status, Create_DT, TID)
		VALUES (@GName, @GDesc, @MyFlag, @C_Account, 0, getdate(), @TID)
	SET @GID = SCOPE_IDENTITY()
	INSERT INTO Shelf_Info (SType, BloneID) VALUES (2, @GID)
	RETURN 0
END
GO

-- 0 ok, -1 Province_Name taken
CREATE PROCEDURE procAddProvince
	@Country_ID int,
	@Province_Code varchar(20),
	@Province_Name nvarchar(50),
	@Description nvarchar(500),
	@Capital_City_ID int,
	@List_Order int,
	@Status int,
	@Province_ID int OUTPUT
AS
BEGIN
	DECLARE @TID int
	IF EXISTS (SELECT * FROM Province_Info WHERE Province_Name = @Province_Name)
		RETURN -1
	INSERT INTO Thesis_Info (Ttype, Title, Status) VALUES (4, @Province_Name, 0)
	SET @TID = SCOPE_IDENTITY()
	INSERT INTO Province_Info (Country_ID, Province_Code, Province_Name, Description, Capital_City_ID, List_Order, Status, TID)
		VALUES (@Country_ID, @Province_Code, @Province_Name, @Description, @Capital_City_ID, isnull(@List_Order, 0), isnull(@Status, 0), @TID)
	SET @Province_ID = SCOPE_IDENTITY()
	RETURN 0
END
GO

-- 0 deleted, -1 it has cities, -2 its forum has posts
CREATE PROCEDURE procDeleteProvince
	@Province_ID int
AS
BEGIN
	IF EXISTS (SELECT * FROM City_Info WHERE Province_ID = @Province_ID)
		RETURN -1
	IF EXISTS (SELECT * FROM Province_Info p, Forum_Info f WHERE p.TID = f.TID AND p.Province_ID = @Province_ID)
		RETURN -2
	DELETE FROM Thesis_Info WHERE TID IN (SELECT TID FROM Province_Info WHERE Province_ID = @Province_ID)
	DELETE FROM Province_Info WHERE Province_ID = @Province_ID
	RETURN 0
END
GO

-- 0 ok, -1 same city name in the province
CREATE PROCEDURE procAddCity
	@Province_ID int,
	@City_Code varchar(20),
	@City_Name nvarchar(50),
	@Description nvarchar(500),
	@List_Order int,
	@Status int,
	@City_ID int OUTPUT
AS
BEGIN
	DECLARE @TID int
	IF EXISTS (SELECT * FROM City_Info WHERE City_Name = @City_Name AND Province_ID = @Province_ID)
		RETURN -1
	INSERT INTO Thesis_Info (Ttype, Title, Status) VALUES (5, @City_Name, 0)
	SET @TID = SCOPE_IDENTITY()
	INSERT INTO City_Info (Province_ID, City_Code, City_Name, Description, List_Order, Status, TID)
		VALUES (@Province_ID, @City_Code, @City_Name, @Description, isnull(@List_Order, 0), isnull(@Status, 0), @TID)
	SET @City_ID = SCOPE_IDENTITY()
	RETURN 0
END
GO

-- 0 deleted, -1 in use (registrations or forum posts)
CREATE PROCEDURE procDeleteCity
	@City_ID int
AS
BEGIN
	IF EXISTS (SELECT * FROM Reg_Info WHERE City_ID = @City_ID)
		RETURN -1
	IF EXISTS (SELECT * FROM City_Info c, Forum_Info f WHERE c.TID = f.TID AND c.City_ID = @City_ID)
		RETURN -1
	DELETE FROM Thesis_Info WHERE TID IN (SELECT TID FROM City_Info WHERE City_ID = @City_ID)
	DELETE FROM City_Info WHERE City_ID = @City_ID
	RETURN 0
END
GO

-- 0 ok, -1 same corner name in the station
CREATE PROCEDURE procCornerReg
	@SID int,
	@CName nvarchar(100),
	@CDesc nvarchar(1000),
	@Tel nvarchar(50),
	@Contract_Name nvarchar(50),
	@Address nvarchar(200),
	@C_Account int,
	@CID int OUTPUT
AS
BEGIN
	IF EXISTS (SELECT * FROM Corner_Info WHERE SID = @SID AND CName = @CName)
		RETURN -1
	INSERT INTO Corner_Info (SID, CName, CDesc, Tel, Contract_Name, Address, C_Account, Create_DT)
		VALUES (@SID, @CName, @CDesc, @Tel, @Contract_Name, @Address, @C_Account, getdate())
	SET @CID = SCOPE_IDENTITY()
	RETURN 0
END
GO
