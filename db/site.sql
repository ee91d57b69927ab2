-- Site schema (T-SQL, SQL Server 2000 era). Table prefix = web.config TNamePrefix (vn).
-- Apply once to an empty database; batches are separated by GO lines.
-- No foreign keys: the pages delete parents before children and leave orphans.

-- members; userid must stay the first column (regist runs "select *" through ExecuteScalar)
CREATE TABLE vn_user (
	userid int IDENTITY(1,1) PRIMARY KEY,
	email nvarchar(100) NOT NULL,
	username nvarchar(50) NOT NULL,
	pws varchar(32) NOT NULL,
	usertype int NOT NULL,
	location nvarchar(100) NULL,
	tel nvarchar(50) NULL,
	imaccount nvarchar(100) NULL,
	introduction nvarchar(2000) NULL,
	photo nvarchar(100) NULL,
	regtime datetime NOT NULL DEFAULT (getdate()),
	lastlogin datetime NOT NULL DEFAULT (getdate()),
	status int NOT NULL DEFAULT (0),
	regip nvarchar(50) NULL,
	loginip nvarchar(50) NULL
)
GO

CREATE TABLE vn_onlineuser (
	sessionid varchar(50) NOT NULL PRIMARY KEY,
	visitoruid int NOT NULL DEFAULT (0),
	visitorname nvarchar(50) NULL,
	loginip varchar(50) NULL,
	lastpage nvarchar(50) NULL,
	refreshtime datetime NOT NULL DEFAULT (getdate()),
	authfail int NOT NULL DEFAULT (0)
)
GO

CREATE TABLE vn_election (
	candiuid int NOT NULL,
	voteuid int NOT NULL,
	votetime datetime NOT NULL DEFAULT (getdate())
)
GO

-- msgid has 6-7 digits (wordsource checks \d{6,7})
CREATE TABLE vn_msgboard (
	msgid int IDENTITY(100001,1) PRIMARY KEY,
	content nvarchar(4000) NOT NULL,
	postuid int NOT NULL,
	posttime datetime NOT NULL DEFAULT (getdate()),
	lastrsptime datetime NOT NULL DEFAULT (getdate()),
	status int NOT NULL DEFAULT (0),
	photo nvarchar(100) NULL
)
GO

CREATE TABLE vn_feedback (
	fid int IDENTITY(1,1) PRIMARY KEY,
	msgid int NOT NULL,
	feedback nvarchar(400) NOT NULL,
	postuid int NOT NULL,
	posttime datetime NOT NULL DEFAULT (getdate()),
	status int NOT NULL DEFAULT (0)
)
GO

-- archivetype 1 = silk magazine, 2 = excerption
CREATE TABLE vn_silkvote (
	msgid int NOT NULL,
	voteuid int NOT NULL,
	votetime datetime NOT NULL DEFAULT (getdate()),
	archivetype int NOT NULL
)
GO

-- pinned messages; posttime is the display order
CREATE TABLE vn_msgfocus (
	msgid int NOT NULL,
	postuid int NOT NULL,
	posttime datetime NOT NULL DEFAULT (getdate())
)
GO

-- status 0 open, 1 passed, 2 rejected, 3 shelved
CREATE TABLE vn_bill (
	billid int IDENTITY(1,1) PRIMARY KEY,
	content nvarchar(2000) NOT NULL,
	postuid int NOT NULL,
	posttime datetime NOT NULL DEFAULT (getdate()),
	status int NOT NULL DEFAULT (0)
)
GO

-- votemind 0 agree, 1 veto, 2 reservation (with comment)
CREATE TABLE vn_vote (
	billid int NOT NULL,
	votemind int NOT NULL,
	comment nvarchar(2000) NULL,
	postuid int NOT NULL,
	posttime datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE vn_admlog (
	logid int IDENTITY(1,1) PRIMARY KEY,
	admlog nvarchar(1000) NOT NULL,
	loguid int NOT NULL,
	loguser nvarchar(50) NULL,
	logtime datetime NOT NULL DEFAULT (getdate())
)
GO

-- gate question, a single row
CREATE TABLE vn_entguard (
	question nvarchar(500) NULL,
	answer1 nvarchar(100) NULL,
	answer2 nvarchar(100) NULL,
	answer3 nvarchar(100) NULL,
	answer4 nvarchar(100) NULL,
	answer5 nvarchar(100) NULL,
	comment nvarchar(1000) NULL,
	renewuid int NULL,
	renewtime datetime NULL
)
GO

-- pid-100000 is shown as the contestant number
CREATE TABLE vn_whoami (
	pid int IDENTITY(100001,1) PRIMARY KEY,
	postuid int NOT NULL,
	posttime datetime NOT NULL DEFAULT (getdate()),
	status int NOT NULL DEFAULT (0),
	photo nvarchar(100) NULL
)
GO

CREATE TABLE vn_myguess (
	gid int IDENTITY(1,1) PRIMARY KEY,
	pid int NOT NULL,
	content nvarchar(2000) NOT NULL,
	postuid int NOT NULL,
	posttime datetime NOT NULL DEFAULT (getdate()),
	status int NOT NULL DEFAULT (0)
)
GO

-- last* stay NULL until edited or played (the list sorts rely on that)
CREATE TABLE vn_song (
	songid int IDENTITY(1,1) PRIMARY KEY,
	songname nvarchar(100) NOT NULL,
	singer nvarchar(100) NULL,
	songurl nvarchar(500) NULL,
	lyric nvarchar(4000) NULL,
	postuid int NOT NULL,
	posttime datetime NOT NULL DEFAULT (getdate()),
	lastedituid int NULL,
	lastedittime datetime NULL,
	lastorderuid int NULL,
	lastordertime datetime NULL
)
GO

CREATE TABLE vn_songorder (
	songid int NOT NULL,
	orderuid int NOT NULL,
	ordertime datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE vn_glossary (
	wordid int IDENTITY(1,1) PRIMARY KEY,
	wordname nvarchar(100) NOT NULL,
	reguid int NOT NULL,
	regtime datetime NOT NULL DEFAULT (getdate()),
	indextype int NULL,
	lastupdatetime datetime NULL,
	lastupdateuid int NULL
)
GO

CREATE TABLE vn_gloref (
	wordid int NOT NULL,
	msgid int NOT NULL,
	postuid int NOT NULL,
	posttime datetime NOT NULL DEFAULT (getdate())
)
GO

-- Pager shared by the site and the data library:
-- exec sp_getmylist getfields,tables,filter,orderlname,ordersname,ordertype,pagenum,pageno,docount
-- docount=1: one row with the count; else page pageno (from 1) of pagenum rows.
CREATE PROCEDURE sp_getmylist
	@getfields nvarchar(1000),
	@tables nvarchar(2000),
	@filter nvarchar(2000),
	@orderlname nvarchar(500),
	@ordersname nvarchar(100),
	@ordertype nvarchar(20),
	@pagenum int,
	@pageno int,
	@docount int
AS
BEGIN
	DECLARE @sql nvarchar(4000), @where nvarchar(2010), @dir varchar(4)

	-- one more level of quote unescaping (msgsearch passes its LIKE literals pre-doubled)
	SET @tables = REPLACE(@tables, '''''', '''')

	SET @where = ''
	IF LTRIM(RTRIM(@filter)) <> ''
		SET @where = ' WHERE ' + @filter

	IF @docount = 1
		SET @sql = 'SELECT COUNT(*) FROM ' + @tables + @where
	ELSE
	BEGIN
		SET @dir = 'ASC'
		IF LOWER(LTRIM(RTRIM(@ordertype))) IN ('desc', 'ldesc')
			SET @dir = 'DESC'
		IF @pagenum < 1 SET @pagenum = 1
		IF @pageno < 1 SET @pageno = 1
		-- the select list is not wrapped, so * over joins keeps its duplicate names
		SET @sql = 'SELECT ' + @getfields + ' FROM ' + @tables + @where
			+ ' ORDER BY ' + @orderlname + ' ' + @dir
			+ ' OFFSET ' + CONVERT(varchar(12), (@pageno - 1) * @pagenum) + ' ROWS'
			+ ' FETCH NEXT ' + CONVERT(varchar(12), @pagenum) + ' ROWS ONLY'
	END

	EXEC (@sql)
END
GO
