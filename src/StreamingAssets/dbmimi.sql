-- 本地数据库的表结构；dbmimi.db 由此文件生成：
-- python3 -c "import sqlite3; sqlite3.connect('dbmimi.db').executescript(open('dbmimi.sql').read())"
CREATE TABLE User(id INTEGER PRIMARY KEY, sex TEXT, username TEXT, email TEXT, nickname TEXT, age TEXT, profiles TEXT, URL TEXT, head TEXT, createTime TEXT, business INTEGER);
CREATE TABLE Mimi(ID INTEGER PRIMARY KEY, dynamicId INTEGER, userId INTEGER, authorUser TEXT, type TEXT, createtime INTEGER, title TEXT, forwordTitle TEXT, content TEXT, discernImg TEXT, status INTEGER, likes INTEGER, comments INTEGER, forwardNum INTEGER, remindUser TEXT, oldRemindUser TEXT, isExist INTEGER, address TEXT, longitude TEXT, latitude TEXT);
CREATE TABLE UploadingMimi(ID INTEGER PRIMARY KEY, userId INTEGER, type TEXT, createtime INTEGER, title TEXT, content TEXT, discernImg TEXT, remindUser TEXT, address TEXT, longitude TEXT, latitude TEXT);
CREATE TABLE FriendShip(User INTEGER, Friend INTEGER, Relationship INTEGER, friendRemark TEXT, PRIMARY KEY(User, Friend));
CREATE TABLE Recommend(User INTEGER, Type TEXT, Belong INTEGER, dynamicMap TEXT, PRIMARY KEY(User, Type, Belong));
CREATE TABLE CollectionMimi(ID INTEGER PRIMARY KEY, User INTEGER, Mimi INTEGER);
CREATE TABLE News(id INTEGER, userId INTEGER, dynamicId INTEGER, discernImg TEXT, content TEXT, createtime INTEGER, type TEXT, Belong INTEGER, PRIMARY KEY(id, type, Belong));
CREATE TABLE Message(Id INTEGER PRIMARY KEY AUTOINCREMENT, ForUserID TEXT, PubDate TEXT, Content TEXT, Type INTEGER, Remark TEXT, Belong INTEGER);
CREATE TABLE DataInfo(item TEXT PRIMARY KEY, info TEXT);
CREATE TABLE Model(id TEXT, type TEXT, createTime TEXT, PRIMARY KEY(id, type));
CREATE TABLE Advertisement(id TEXT, picture TEXT, webPage TEXT, createDate TEXT, updateDate TEXT, type TEXT, PRIMARY KEY(id, type));
CREATE TABLE Activity(id TEXT PRIMARY KEY, name TEXT, partakeCount TEXT, updateDate TEXT);
CREATE TABLE MiPackage(id TEXT, relationId TEXT, miType TEXT, discernImg TEXT, android TEXT, ios TEXT, type TEXT, startTime TEXT, stopTime TEXT, updateDate TEXT, PRIMARY KEY(id, relationId, miType));
CREATE TABLE Tasks(id TEXT, tid TEXT, type TEXT, createTime TEXT, PRIMARY KEY(id, tid));
CREATE TABLE Area(id TEXT PRIMARY KEY, createTime TEXT);
CREATE TABLE AreaItem(id TEXT, tid TEXT, createTime TEXT, PRIMARY KEY(id, tid));
CREATE TABLE SpecialEvents(id TEXT PRIMARY KEY, createTime TEXT);
