-- CALVADOR.Model 的表结构（各实体的 Excute() 关闭了 EF 的数据库初始化，表须事先建好）
CREATE TABLE [dbo].[ZH_New] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Title] nvarchar(100) NULL,
    [ShowPic] nvarchar(100) NULL,
    [TypeId] int NOT NULL,
    [CreateTime] datetime NOT NULL,
    [Content] nvarchar(4000) NULL,
    [IsTop] bit NOT NULL,
    [StyleId] int NOT NULL
)
GO
CREATE TABLE [dbo].[ZH_User] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [UserName] nvarchar(50) NULL,
    [PassWord] nvarchar(32) NULL,
    [CreateTime] datetime NOT NULL
)
GO
CREATE TABLE [dbo].[ZH_Message] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [IP] nvarchar(20) NULL,
    [CreateTime] datetime NOT NULL,
    [Content] nvarchar(600) NULL
)
GO
CREATE TABLE [dbo].[ZH_Album] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Path] nvarchar(100) NULL,
    [Name] nvarchar(50) NULL
)
GO
CREATE TABLE [dbo].[ZH_AlbumDetail] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [AlbumId] int NOT NULL,
    [Path] nvarchar(50) NULL
)
GO
CREATE TABLE [dbo].[ProductType] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ParentId] int NULL REFERENCES [dbo].[ProductType] ([Id]),
    [Name] nvarchar(50) NULL
)
GO
CREATE TABLE [dbo].[Product] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TypeId] int NOT NULL,
    [Title] nvarchar(100) NULL,
    [ShowPic] nvarchar(100) NULL,
    [CreateTime] datetime NOT NULL,
    [Content] nvarchar(4000) NULL
)
GO
