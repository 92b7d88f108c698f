/*
 * Wraps one SQLite database file for a Unity app behind a scene singleton. On Awake it copies a
 * bundled database from streaming assets into persistent storage if needed, then opens it. It also
 * provides query and write helpers for posts, users, follows, favorites, news, push messages and
 * cached content records. Reads go through Select or SelectRow, which turn result rows into
 * DataRow dictionaries, and most writes build a SQL string and run it through ExcuteSQL, which
 * swallows errors. Text values are escaped with SqlText inside single quotes, numeric values pass
 * through SqlNumber, and every statement shares the single sq field, so statements run one at a
 * time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MiniJSON;
using static User;

public class DBHelper : MonoBehaviour
{
    // 单例模式
    private static DBHelper _instance;

    public static DBHelper Instance
    {
        get
        {
            // Finds a GameObject named "DB" or creates one, then reuses or adds the DBHelper
            // component on it; adding the component runs Awake, which starts the copy and open
            // sequence.
            if (_instance == null)
            {
                GameObject go = GameObject.Find("DB");
                if(go == null)
                {
                    go = new GameObject("DB");
                }
                _instance = go.GetComponent<DBHelper>() ?? go.AddComponent<DBHelper>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Persistent directory holding the working copy; it ends with a slash because Open joins it to
    /// dbname by plain concatenation.
    /// </summary>
    private string path;

    /// <summary>
    /// Name of the working copy inside path; the bundled source file in streaming assets is read
    /// under a different name, dbmimi.db.
    /// </summary>
    private string dbname = "dbmimi_v5.db";
    private SQLiteDB db;
    /// <summary>
    /// Shared by every query method and overwritten on each call, so one statement must be stepped
    /// and released before the next one starts.
    /// </summary>
    private SQLiteQuery sq;

    /// <summary>
    /// Keeps Open from opening the file twice; Close clears it.
    /// </summary>
    private bool isOpen = false;

    void Awake()
    {
        // A second DBHelper destroys its own GameObject so that the first one stays the singleton.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            _instance = this;
        }

        path = Application.persistentDataPath + "/data/";

        // db is created, and the file opened, only after the copy coroutine finishes, so every
        // query depends on this sequence having completed.
        StartCoroutine(CopyToOutSide(dbname,
            x =>
            {
                db = new SQLiteDB();
                Open();
            }));
    }

    // 初始化数据库，这个在启动功能页前调用。
    public void InitDBHelper()
    {
        // Only logs; the actual setup happens in Awake.
        Debug.Log("InitDBFinished");
    }

    /// <summary>
    /// 把数据库文件复制到外部可读写的目录
    /// </summary>
    /// <returns>The to outside.</returns>
    /// <param name="fileName">File name.</param>
    /// <param name="callback">Callback.</param>
    private IEnumerator CopyToOutSide(string fileName, System.Action<string> callback)
    {
        // Collects exception text from the file write and hands it to the callback; it stays empty
        // when the download itself reports an error.
        string log = string.Empty;
        if (!System.IO.Directory.Exists(path))
        {
            System.IO.Directory.CreateDirectory(path);
        }
        string file = System.IO.Path.Combine(path, fileName);

        // 不存在或为空(上次复制失败)时复制
        if (!System.IO.File.Exists(file) || new System.IO.FileInfo(file).Length == 0)
        {
            // Wipes and recreates the whole data directory, so anything else stored under path is
            // removed before the fresh copy is written.
            System.IO.Directory.Delete(path, true);
            System.IO.Directory.CreateDirectory(path);
            byte[] bytes = null;
            string dbpath = Application.streamingAssetsPath + "/" + "dbmimi.db";

            // The bundled file is fetched through a WWW request, which the coroutine waits for by
            // yielding it.
            WWW www = new WWW(dbpath);
            yield return www;
            bytes = www.bytes;

            // On a download error nothing is written, yet the callback still runs and Open targets
            // whatever is at the path.
            if (string.IsNullOrEmpty(www.error))
            {
                try
                {
                    using (System.IO.FileStream fs = new System.IO.FileStream(file, FileMode.Create, FileAccess.Write))
                    {
                        fs.Write(bytes, 0, bytes.Length);
                    }
                }
                catch (System.Exception ex)
                {
                    log += ex.ToString();
                }

            }
        }

        // Runs in every case, including when the file already existed and no copy happened.
        if (callback != null) callback(log);
    }

    public void Open()
    {
        // Repeat calls do nothing while isOpen is set, so Close must run before the file can be
        // reopened.
        if (!isOpen)
        {
            db.Open(path + dbname);
            isOpen = true;
        }
    }

    public void Close()
    {
        // The flag is cleared before closing, even when db was never created.
        isOpen = false;
        if (db != null)
        {
            db.Close();
        }
    }

    // 用于把一个字符串复制N份
    private string CopyNString(string str, int n)
    {
        // Repeats str n times by doubling: the first two copies go in one at a time, then the
        // filled prefix is copied onto itself while that still fits, and finally the remainder is
        // copied. For "?," with n=5, copies 0 and 1 come first, doubling fills 2 and 3, and the
        // last step fills copy 4, giving "?,?,?,?,?,". n=0 gives an empty string.
        char[] c = str.ToCharArray();
        char[] c1 = new char[c.Length * n];
        for (int i = 0; i < n;)
        {
            if (i <= 1)
            {
                // Buffer.BlockCopy counts bytes, so each char count is multiplied by 2.
                System.Buffer.BlockCopy(c, 0, c1, i * c.Length * 2, c.Length * 2);
                ++i;
            }
            else if (i * 2 <= n)
            {
                System.Buffer.BlockCopy(c1, 0, c1, i * c.Length * 2, i * c.Length * 2);
                i *= 2;
            }
            else
            {
                System.Buffer.BlockCopy(c1, 0, c1, i * c.Length * 2, (n - i) * c.Length * 2);
                break;
            }
        }
        return new string(c1);
    }

    // 单引号内的SQL文本：把单引号转义
    private static string SqlText(object value)
    {
        // Doubles each single quote so the value stays inside its quoted SQL literal: it's becomes
        // it''s, and null becomes an empty string.
        return value == null ? string.Empty : value.ToString().Replace("'", "''");
    }

    // 直接拼进SQL的数值：不是数字时用NULL
    private static string SqlNumber(object value)
    {
        // Returns the trimmed text unchanged when it parses as a finite number in invariant
        // culture, otherwise the bare keyword NULL. " 42 " gives 42 and "1.5e3" stays 1.5e3, while
        // "abc", "NaN" and "1,000" give NULL. In a comparison such as ID = NULL no row matches,
        // and in an update NULL is stored.
        string s = value == null ? string.Empty : value.ToString().Trim();
        double d;
        if (double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d)
            && !double.IsNaN(d) && !double.IsInfinity(d))
        {
            return s;
        }
        return "NULL";
    }

	public DataTable GetMimiWithDelete(int from,int to)
	{
		// SQLite reads LIMIT a,b as offset a and row count b, so from is the number of rows
		// skipped and to is how many are returned; soft-deleted posts with status 0 are included.
		return Select("SELECT * FROM " + "Mimi" + " ORDER BY "+"ID" + " DESC LIMIT "+from+","+to);
	}

	public DataTable GetMimi(int from,int to)
	{
		// Same paging, but only status = 1, which leaves out posts soft-deleted by DeleteMimi.
		return Select("SELECT * FROM " + "Mimi" + " WHERE status = 1 ORDER BY "+ "ID" + " DESC LIMIT "+from+","+to);
	}

	public DataTable GetMimi(int id)
	{
		return Select("SELECT * FROM " + "Mimi" + " WHERE ID = "+id);
	}

	public string GetMaxUploadMimiID()
	{
		// MAX over an empty table returns one row holding NULL, which Select stores as an empty
		// string, so "0" is returned instead.
		DataTable dt = Instance.Select("SELECT MAX(ID) AS MAXID FROM " + "UploadingMimi"+";");
		if (dt.Rows.Count == 0 || string.IsNullOrEmpty(dt.Rows[0]["MAXID"].ToString()))
		{
			return "0";
		}
		return dt.Rows[0]["MAXID"].ToString();
	}


	public string GetMaxMimiID()
	{
		// Same rule as GetMaxUploadMimiID, applied to Mimi.
		DataTable dt = Instance.Select("SELECT MAX(ID) AS MAXID FROM " + "Mimi"+";");
		if (dt.Rows.Count == 0 || string.IsNullOrEmpty(dt.Rows[0]["MAXID"].ToString()))
		{
			return "0";
		}
		return dt.Rows[0]["MAXID"].ToString();
	}

	public DataTable GetUploadMimi(System.DateTime fromtime,System.DateTime totime)
	{
		// When fromtime precedes totime the range is half-open, with from inclusive and to
		// exclusive; otherwise only the lower bound applies. Both forms are limited to the current
		// user.
		if (fromtime<totime)
			return Select("SELECT * FROM UploadingMimi WHERE createtime >=  "+MMUtils._MTime.Convert_DateToStamp(fromtime)+" AND createtime<"+MMUtils._MTime.Convert_DateToStamp(totime)+" AND userId = "+SqlNumber(User._User.Me.ID));
		return Select("SELECT * FROM UploadingMimi WHERE createtime >=  "+MMUtils._MTime.Convert_DateToStamp(fromtime)+" AND userId = "+SqlNumber(User._User.Me.ID));
	}

	public DataTable GetUploadMimi(string time,int num,bool gnew)
	{
		// gnew selects records newer than time and otherwise older ones; either way they come
		// newest first, at most num, so time acts as a paging cursor.
		if (gnew)
			return Select("SELECT * FROM UploadingMimi WHERE createtime >  " +SqlNumber(time)+ " AND userId = " + SqlNumber(User._User.Me.ID) + " ORDER BY createtime DESC LIMIT "+num);
		return Select("SELECT * FROM UploadingMimi WHERE createtime <  " +SqlNumber(time)+ " AND userId = " + SqlNumber(User._User.Me.ID) + " ORDER BY createtime DESC LIMIT "+num);
	}

	public DataTable GetUserInfo(string UserID)
	{
		return Select("SELECT * FROM User WHERE id = " + SqlNumber(UserID));
	}

	public void UpdateDetailUserToDB(Dictionary<string,object> itemDict)
	{
		// REPLACE INTO removes a row that conflicts on a unique key before inserting, so saving
		// the same user again overwrites it. URL is always stored empty and createTime is the
		// local date at save time. Every listed key must exist in itemDict, or the dictionary
		// indexer throws.
		this.ExcuteSQL(string.Format(
            "REPLACE INTO User(id,sex,username,email,nickname,age,profiles,URL,head,createTime,business) VALUES('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}')",
            SqlText(itemDict["id"].ToString()),
			SqlText(itemDict["sex"].ToString().Trim()),
            SqlText(itemDict["username"].ToString().Trim()),
            SqlText(itemDict["email"].ToString().Trim()),
			SqlText(Globe.str_Encode(itemDict["nickname"].ToString()).Trim()),
            SqlText(itemDict["age"].ToString().Trim()),
			SqlText(Globe.str_Encode(itemDict["profiles"].ToString()).Trim()),
			string.Empty,
            SqlText(itemDict["head"].ToString().Trim()),
			SqlText(System.DateTime.Now.ToLongDateString()),
			SqlText(itemDict["business"].ToString())));
	}

	public void UpdateDetailUserToDB(UserData userData)
	{
		// Builds the same row as the dictionary overload but from UserData: MiMi goes into
		// username, Signature into profiles and EnterpriseGrade into business.
		this.ExcuteSQL(string.Format(
            "REPLACE INTO User(id,sex,username,email,nickname,age,profiles,URL,head,createTime,business) VALUES('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}')",
			SqlText(userData.ID),
			SqlText(userData.Sex),
            SqlText(userData.MiMi),
            SqlText(userData.Email),
			SqlText(Globe.str_Encode(userData.NickName).Trim()),
            SqlText(userData.Age.Trim()),
			SqlText(Globe.str_Encode(userData.Signature).Trim()),
			string.Empty,
            SqlText(userData.HeadUrl.Trim()),
			SqlText(System.DateTime.Now.ToLongDateString()),
			SqlText(userData.EnterpriseGrade)));
	}


    public DataRow SelectRow(string sql)
    {
        DataRow dr = new DataRow();
        // Reads only the first result row. INTEGER columns go through GetInteger, TEXT through
        // GetString and NULL becomes an empty string; any other column type throws.
        sq = new SQLiteQuery(db, sql);
        sq.Step();
        for (int i = 0; i < sq.Names.Length; i++)
        {
            switch (sq.GetFieldType(sq.Names[i]))
            {
                case DataType.INTEGER:
                    dr[sq.Names[i]] = sq.GetInteger(sq.Names[i]);
                    break;
                case DataType.TEXT:
                    dr[sq.Names[i]] = sq.GetString(sq.Names[i]);
                    break;
                case DataType.NULL:
                    dr[sq.Names[i]] = string.Empty;
                    break;
                default:
                    throw new System.Exception("error123");

            }
        }
        sq.Release();
        return dr;
    }

	/// <summary>
	/// 取得Review and User表里的的数据
	/// </summary>
	/// <returns>The review list.</returns>
	/// <param name="columns">Columns.</param>
	public DataTable GetReviewList(string[] columns){

		// 此次sql 主要是根据MsgType字段来筛选是回复消息而不是收到的Review消息
		string query = string.Format("select {0} from Review inner join User where Review.UserID = User.id and MsgType=2;" , string.Join("," , columns));
		// The names in columns are spliced into the select list without escaping, so they must be
		// plain column expressions from Review or User.
		return Select(query);
	}

    /// <summary>
    /// 查询数据返回一个字典
    /// </summary>
    /// <param name="sql">Sql.</param>
    public DataTable Select(string sql)
    {
        // Steps through every result row and builds one DataRow per row, using the same type
        // mapping as SelectRow. Only Rows is filled and columnName stays empty, so this result
        // cannot drive Insert(table, dt) until columnName is set.
        sq = new SQLiteQuery(db, sql);
        DataTable dt = new DataTable();
        while (sq.Step())
        {
            DataRow dr = new DataRow();
            for (int i = 0; i < sq.Names.Length; i++)
            {
                switch (sq.GetFieldType(sq.Names[i]))
                {
                    case DataType.INTEGER:
                        dr[sq.Names[i]] = sq.GetInteger(sq.Names[i]);
                        break;
                    case DataType.TEXT:
                        dr[sq.Names[i]] = sq.GetString(sq.Names[i]);
                        break;
                    case DataType.NULL:
                        dr[sq.Names[i]] = string.Empty;
                        break;
                    default:
                        throw new System.Exception("error123");
                    
                }
            }
            dt.Rows.Add(dr);
        }
        sq.Release();
        return dt;
    }
	/// <summary>
	/// Inserts the specified table  to single database table.
	/// </summary>
	/// <param name="table">Database Table name.</param>
	/// <param name="columns">Database Table columns.</param>
	/// <param name="values">sql values.</param>
	public void Insert(string table, string[] columns, string[] values)
    {
        // columns and values pair up by index, so their lengths must match.
        if (columns.Length != values.Length)
        {
            throw new System.Exception("length...");
        }
        // Values are bound as parameters rather than spliced, so they need no escaping; table and
        // column names go in raw. For three values the placeholder text is "?,?,?," trimmed to
        // "?,?,?".
        string query = string.Format("insert into {0} ({1}) VALUES({2})", table, string.Join(",", columns), CopyNString("?,", values.Length).TrimEnd(','));

        sq = new SQLiteQuery(db, query);

        for (int i = 0; i < values.Length; i++)
        {
            // Bind fills placeholders in call order, which matches columns by position.
            sq.Bind(values[i]);
        }

        try
        {
            // in my test，if the app closed , we this line may throw the exception  (database is closed)
            sq.Step();
        }
        catch { }

        sq.Release();
    }
	/// <summary>
	/// Inserts the specified table to single database table.
	/// </summary>
	/// <param name="table">Database Table name.</param>
	/// <param name="dt">values(this values model is DataTable).</param>
	public void Insert(string table, DataTable dt)
	{
		// An empty table is rejected with an exception.
		if (dt.Rows.Count == 0)
			throw new System.Exception ("cuowu");

        // for example:  insert into table(column1,column2,column4,columns3) values(?,?,?,?)          

		string paraStr = CopyNString("?,", dt.columnName.Count).TrimEnd(',');

		// The order in columnName sets both the column list and the order in which values are
		// bound.
		string columnStr = string.Join(",", dt.columnName.ToArray());

        string query = string.Format("insert into {0} ({1}) VALUES({2});", table, columnStr, paraStr);

        // The statement is prepared once and reused for every row.
        sq = new SQLiteQuery(db, query);
		// bind date
		foreach (DataRow dr in dt.Rows)
		{
			// Each row must hold exactly the columns in columnName: the loop runs dr.Count times
			// and looks each value up by columnName[i], binding its ToString text.
			for (int i = 0; i < dr.Count; i++)
				sq.Bind (dr[dt.columnName[i]].ToString());
			sq.Step ();
			// Reset lets the same prepared statement be bound and stepped again for the next row.
			sq.Reset ();
		}
        // free SQLiteQuery
        sq.Release();
    }
	/// <summary>
	/// Excutes the SQL.
	/// </summary>
	/// <param name="sql">Sql.</param>
	public void ExcuteSQL(string sql)
    {
		// Any failure is logged with a fixed message and swallowed, so callers get no sign of
		// whether the write happened.
		try
        {
			sq = new SQLiteQuery(db, sql);
			sq.Step();
			sq.Release();
		}catch
        {
			Debug.Log("数据有错");
		}
	}
    /// <summary>
    /// 和ExcuteSQL没区别。。。
    /// </summary>
    /// <param name="sql">Sql.</param>

    public void ToUpdate(string sql)
    {
		 ExcuteSQL(sql);
    }

	// 删除一个Mimi，将status 改为0
	public void DeleteMimi(string mid)
	{
		// Soft delete: the row stays in the table, and the queries filtered on status = 1 stop
		// returning it.
		string query = string.Format("update Mimi set status = 0 where ID = {0} " , SqlNumber(mid));
		ExcuteSQL(query);
	}


	// 更新一个Mimi 赞的数量 评论的数量 和转发的数量
	public void UpdateMimi(string mid , string praise , string review, string forward)
	{
		// Each count goes through SqlNumber, so a non-numeric value stores NULL; for example,
		// UpdateMimi("7","x","3","1") sets likes to NULL on post 7.
		string query = string.Format("update Mimi set likes = {0},comments = {1},forwardNum = {2} where ID = {3} " ,
                                     SqlNumber(praise) , SqlNumber(review) , SqlNumber(forward) , SqlNumber(mid));
		ExcuteSQL(query);
	}

	// 更新mimi的点赞状态
	public void UpdatePraise(string likes ,string mid)
	{
		string sql = string.Format("update Mimi set likes = {0} where ID= {1} " , SqlNumber(likes),SqlNumber(mid));
		ExcuteSQL(sql);
	}

	/// <summary>
	/// 查询某个user的head/nickname信息（需要赋值给MimiData）
	/// </summary>
	public DataRow GetUserData(string uid)
	{
		// Returns the nickname and head of the first matching user.
		string sql = string.Format("select nickname,head from User where id = {0} ", SqlNumber(uid));
		return SelectRow(sql);
	}



	//checked
	public void ClearRecomend(string type)
	{
		// Clears every recommendation of that type for all owners, since Belong is not filtered.
		this.ExcuteSQL(string.Format("DELETE FROM Recommend Where Type = '{0}'", SqlText(type)));
	}
	public void SetRecomend(string userid, string type, string did)
	{
		// Belong is always the current user's ID, which ties each recommendation to its owner.
		this.ExcuteSQL(string.Format("REPLACE INTO Recommend(User,Type,Belong,dynamicMap) VALUES('{0}','{1}','{2}','{3}')", 
		                             SqlText(userid) ,SqlText(type) ,SqlText(User._User.Me.ID) ,SqlText(did)));
	}
	public DataTable GetRecomend(string type)
	{
		// Matches User rows to Recommend rows whose User column holds the recommended user's id,
		// limited to the current user's entries of that type.
		return this.Select(string.Format("SELECT * FROM User inner join Recommend WHERE id = User AND Belong = {0} AND Type = '{1}'", SqlNumber(User._User.Me.ID) ,SqlText(type)));
	}

	// 和关注相关的
	public void SetUserFriendShip(string uid, string fid, string ship, string remarks)
	{
		// The remark passes through Globe.str_Encode before escaping; REPLACE overwrites a row
		// that conflicts on a unique key.
		this.ExcuteSQL(string.Format("REPLACE INTO FriendShip(User,Friend,Relationship,friendRemark) VALUES('{0}','{1}','{2}','{3}')", 
                                     SqlText(uid) , SqlText(fid) , SqlText(ship) , SqlText(Globe.str_Encode(remarks))));
	}
	public DataTable GetUserFollows(string uid)
	{
		// Follows are the users that uid's FriendShip rows point to with Relationship above 0.
		return this.Select(string.Format("SELECT * FROM User JOIN FriendShip WHERE User.id = FriendShip.Friend AND FriendShip.User = '{0}' AND Relationship>0", SqlText(uid)));
	}
	public DataTable GetUserFans(string uid)
	{
		// Fans of uid are the users with a FriendShip row toward uid whose Relationship is above
		// 0. isFollows is that row's Relationship, and friendRemark is the remark the current user
		// stored for the fan, empty when there is none.
		return this.Select(string.Format("SELECT User.*,FriendShip.Relationship as isFollows ,(SELECT FriendShip.friendRemark FROM FriendShip WHERE FriendShip.Friend = User.id AND FriendShip.User = {0}) as friendRemark FROM User LEFT JOIN FriendShip ON User.id = FriendShip.User AND FriendShip.Friend = {1} WHERE id IN(SELECT User FROM FriendShip WHERE Friend = {1} AND Relationship>0) ", SqlNumber(User._User.Me.ID) , SqlNumber(uid)));
	}

	//checked
	public void AddCollection(string id, string userid, string mimi)
	{
		// INSERT OR IGNORE skips a row whose key already exists, so favoriting twice keeps the
		// first record.
		this.ExcuteSQL(string.Format("INSERT OR IGNORE INTO CollectionMimi(ID,User,Mimi) VALUES({0},{1},{2})", SqlNumber(id),SqlNumber(userid),SqlNumber(mimi)));
	}
	
	//checked
	public DataTable GetCollection(string userid, string num, string fromid, bool getNew)
	{
		if (getNew){
            // fromid is a CollectionMimi ID cursor: getNew returns favorites with larger IDs and
            // otherwise smaller ones, newest first and at most num. Each row carries the
            // favorite's own ID as favoriteId.
            return this.Select(string.Format("SELECT Mimi.*,CollectionMimi.ID as favoriteId FROM Mimi,CollectionMimi WHERE CollectionMimi.ID>{0} AND CollectionMimi.User = {1} AND Mimi.ID = CollectionMimi.Mimi ORDER BY CollectionMimi.ID DESC LIMIT {2}", SqlNumber(fromid), SqlNumber(userid), SqlNumber(num)));
		}
        return this.Select(string.Format("SELECT Mimi.*,CollectionMimi.ID as favoriteId FROM Mimi,CollectionMimi WHERE CollectionMimi.ID<{0} AND CollectionMimi.User = {1} AND Mimi.ID = CollectionMimi.Mimi ORDER BY CollectionMimi.ID DESC LIMIT {2}", SqlNumber(fromid), SqlNumber(userid), SqlNumber(num)));
	}

	//checked
	public DataTable GetMyMimi(string userid, string num, string maxid, bool getNew)
	{
		// Same cursor paging over the user's own live posts, with maxid compared to Mimi.ID.
		if (getNew)
			return this.Select(string.Format("SELECT * FROM Mimi WHERE ID>{2} AND userId = {0} AND status = 1 ORDER BY ID DESC LIMIT {1}", SqlNumber(userid), SqlNumber(num) ,SqlNumber(maxid)));
		return this.Select(string.Format("SELECT * FROM Mimi WHERE ID<{2} AND userId = {0} AND status = 1 ORDER BY ID DESC LIMIT {1}", SqlNumber(userid), SqlNumber(num) ,SqlNumber(maxid)));
	}

	//checked
	public DataRow GetMimiByID(string mimi)
	{
		// Returns the first row for that ID, including soft-deleted posts.
		return SelectRow(string.Format("SELECT * FROM Mimi WHERE ID={0}" , SqlNumber(mimi)));
    }

	//checked
	public void DeleteCollection(string mimi, string userid)
	{
		this.ExcuteSQL(string.Format("DELETE FROM CollectionMimi WHERE User = {0} AND Mimi = {1} " , SqlNumber(userid), SqlNumber(mimi)));
	}

	//checked
	public void SetMimiData(Dictionary<string, object> mimiDict)
	{
		// The values are positional, so their order must follow the Mimi table's column order;
		// there are twenty of them.
		StringBuilder builder = new StringBuilder("REPLACE INTO Mimi VALUES(");
		builder.Append("'" + SqlText(mimiDict["ID"].ToString()) + "',");   
		builder.Append("'" + SqlText(mimiDict["dynamicId"].ToString()) + "',");   
		builder.Append("'" + SqlText(mimiDict["userId"].ToString()) + "',");   
		// authorUser is stored as JSON text, and so are remindUser and oldRemindUser below.
		builder.Append("'" + SqlText(MiniJSON.Json.Serialize(mimiDict["authorUser"])) + "',");   
		builder.Append("'" + SqlText(mimiDict["type"].ToString()) + "',");   
		// createtime is parsed with DateTime.Parse under the current culture and then turned into
		// a stamp; an unparsable value throws before any SQL runs.
		builder.Append("'" + MMUtils._MTime.Convert_DateToStamp(System.DateTime.Parse(mimiDict["createtime"].ToString())) + "',");   
		builder.Append("'" + SqlText(Globe.str_Encode(mimiDict["title"].ToString())) + "',");   
		builder.Append("'" + SqlText(Globe.str_Encode(mimiDict["forwordTitle"].ToString())) + "',");   
		builder.Append("'" + SqlText(mimiDict["content"].ToString()) + "',");   
		builder.Append("'" + SqlText(mimiDict["discernImg"].ToString()) + "',");   
		builder.Append("'" + SqlText(mimiDict["status"].ToString()) + "',");   
		builder.Append("'" + SqlText(mimiDict["likes"].ToString()) + "',");   
		builder.Append("'" + SqlText(mimiDict["comments"].ToString()) + "',");   
		builder.Append("'" + SqlText(mimiDict["forwardNum"].ToString()) + "',");   
		builder.Append("'" + SqlText(Json.Serialize(mimiDict["remindUser"])) + "',");   
		builder.Append("'" + SqlText(Json.Serialize(mimiDict["oldRemindUser"]))+ "',");      
		builder.Append("'" + SqlText(mimiDict["isExist"].ToString()) + "',");     
		builder.Append("'" + SqlText(Globe.str_Encode(mimiDict["address"].ToString())) + "',");     
		builder.Append("'" + SqlText(mimiDict["longitude"].ToString()) + "',");     
		builder.Append("'" + SqlText(mimiDict["latitude"].ToString()) + "')");      
		this.ExcuteSQL(builder.ToString());
	}

    //checked
	public DataTable GetMimi(string userid,int num,int maxid, bool getNew)
	{
		// Feed of posts by the users userid follows with Relationship exactly 1, each joined to
		// its author's User row; num and maxid are ints, so they go in directly.
		if (getNew)
			return this.Select(string.Format("SELECT * FROM Mimi JOIN User WHERE Mimi.ID>{2} AND Mimi.userId = User.id AND Mimi.userId IN(SELECT FriendShip.Friend FROM FriendShip WHERE User = {0} AND Relationship = 1) ORDER BY ID DESC LIMIT {1}", SqlNumber(userid) ,num ,maxid));
		return this.Select(string.Format("SELECT * FROM Mimi JOIN User WHERE Mimi.ID<{2} AND Mimi.userId = User.id AND Mimi.userId IN(SELECT FriendShip.Friend FROM FriendShip WHERE User = {0} AND Relationship = 1) ORDER BY ID DESC LIMIT {1}", SqlNumber(userid) ,num ,maxid));
	}

    //checked
	public DataTable GetNews(string type,string userid,string maxid)
	{
		// News.id is compared against maxid as a quoted text literal, and because the WHERE clause
		// tests User.id, only news whose author has a User row is returned.
		return this.Select(string.Format("SELECT * FROM News LEFT JOIN User WHERE type = '{0}' AND Belong = {1} AND News.id > '{2}'  AND User.id = News.userId", SqlText(type),SqlNumber(userid),SqlText(maxid)));
	}

    //checked
    public DataTable GetNews(string type,string userid, string mimi ,string maxid)
	{
		// Same as above, narrowed to one dynamicId.
		return this.Select(string.Format("SELECT * FROM News LEFT JOIN User WHERE type = '{0}' AND Belong = {1} AND dynamicId = '{2}' AND News.id > '{3}'  AND User.id = News.userId", SqlText(type) ,SqlNumber(userid),SqlText(mimi),SqlText(maxid)));
	}

    //checked
    public void AddNews(List<object> Data)
    {
        // The early return matters because InsertList with no items would build an INSERT with no
        // SELECT clause.
        if (Data.Count == 0)
        {
            return;
        }
		// Each item must be a dictionary holding all eight keys.
		this.InsertList("News", new string[]{"id","userId","dynamicId","discernImg","content","createtime","type","Belong"}, Data);
    }

    //checked
	public void RemoveNews(string type ,string user ,string mimi)
	{
		ExcuteSQL(string.Format("DELETE FROM News WHERE userId = '{0}' AND dynamicId = '{1}' AND type = '{2}'",SqlText(user) ,SqlText(mimi) ,SqlText(type)));
	}

    //checked
	private void InsertList(string table ,string[] column , List<object> Data){
		// Builds one multi-row statement: two items over columns a,b become INSERT OR IGNORE INTO
		// t(a,b) SELECT 'x','y' UNION ALL SELECT 'z','w'. Every value is quoted as text.
		string strInsert = string.Format("INSERT OR IGNORE INTO {0}({1})" , table ,string.Join("," , column));

		for (int i = 0; i < Data.Count; i++) 
		{
			// Each item must be a Dictionary<string,object>; the as cast yields null for any other
			// type.
			Dictionary<string,object> itemDict = Data[i] as Dictionary<string,object>;

			strInsert += " SELECT ";

			for (int j = 0; j < column.Length; j++) 
			{
				strInsert += "'" +  SqlText(itemDict[column[j]].ToString())  +"'" + (j != column.Length - 1 ? "," : string.Empty);
			}

			strInsert.TrimEnd(',');
			

			// UNION ALL links the items and is left off after the last one.
			strInsert += i != Data.Count - 1 ? " UNION ALL" : string.Empty;
		}
		
		// Runs as a single statement through ExcuteSQL, so the batch is written or rejected as a
		// whole, and a rejection is silent.
		ExcuteSQL(strInsert);
	}

    //checked
	public DataRow GetDataCount(string userid)
	{
		// Returns one row with three counts: dynamics (posts by userid, any status), follows and
		// fans.
		return SelectRow(string.Format("SELECT count(*) as dynamics,(SELECT count(*) FROM FriendShip WHERE User = {0} AND RelationShip = 1) AS follows,(SELECT count(*) FROM FriendShip WHERE Friend = {0} AND RelationShip = 1) AS fans FROM Mimi WHERE userId = {0}", SqlNumber(userid)));
	}

    // 获得MD5值
	public DataRow GetModelRecordData(string type)
	{
        // DataInfo works as a key-value store keyed by item.
        string sql = string.Format("select * from DataInfo where item = '{0}' ", SqlText(type));
        return SelectRow(sql);
	}

    // 保存MD5值
    public void SetModelRecordData(string type,string info)
	{
        // REPLACE keeps a single info value per item.
        this.ExcuteSQL(string.Format("REPLACE INTO DataInfo(item,info) VALUES('{0}','{1}')", SqlText(type), SqlText(info)));
	}

	// 获得一个模型数据
	public DataRow GetModelData(string id, string type)
    {
        // Returns the first match or an empty DataRow, so callers test Count to detect not found;
        // the other single-record getters below follow the same pattern.
        string sql = string.Format("select * from Model where id = '{0}' and type = '{1}'", SqlText(id), SqlText(type));
        DataTable sqlDt = this.Select(sql);
        if (sqlDt.Rows.Count > 0)
        {
            return sqlDt[0];
        }
        else
        {
            return new DataRow();
        }
    }

    // 保存一个模型数据
    public void SetModelData(string id, string type, string createTime)
    {
        this.ExcuteSQL(string.Format("REPLACE INTO Model(id,type,createTime) VALUES('{0}','{1}','{2}')", SqlText(id), SqlText(type), SqlText(createTime)));
    }


    #region 存储推送消息





    /// <summary>
    /// 插入一条推送消息
    /// </summary>
    public void InsertDataToPush(string uid ,string type ,string content = null ,string remark = null )
    {

        // Positional insert: the first column gets NULL, then six bound values in this order: uid,
        // current local time as a string, content, type, remark and the current user's ID.
        string query = "insert into "+"Message" + " values(NULL,?,?,?,?,?,?)";

        sq = new SQLiteQuery(db, query);

        sq.Bind(uid);
        sq.Bind(System.DateTime.Now.ToString());
        // A null content or remark is stored as an empty string.
        sq.Bind(content == null ? string.Empty : content);
        sq.Bind(type);
        sq.Bind(remark == null ? string.Empty : remark);
        sq.Bind(User._User.Me.ID);

        // Unlike Insert, a failing Step here is not caught.
        sq.Step();
        sq.Release();

    }


    /// <summary>
    /// 保存一条推送消息
    /// </summary>
    public void SaveMessage(string foruid,string type ,string content = null ,string remark = null ){

        InsertDataToPush(foruid, type, content, remark);
    }
    /// <summary>
    /// 推送消息分类
    /// </summary>
    /// <returns>The push message.</returns>
    /// <param name="type">Type.</param>
    /// <param name="from">From.</param>
    public DataTable GetPushMessage(MimiMessageType type,int from)
    {
        // Placeholders: {0} is the numeric type, {1} the offset and {2} the current user. Returns
        // pages of 20, newest first, with from rows skipped.
        string sql =  string.Format(
            " select * from "+"Message"+" where type = {0} and Belong = {2} order by Id desc "+ " limit {1},20  " , (int)type, from,SqlNumber(User._User.Me.ID));
        
        return Select(sql);
    }
    

    public DataTable GetPushMessageToUp(MimiMessageType type,int from)
    {
        // Here from is a message Id rather than an offset: up to 20 messages with larger Ids are
        // returned, oldest first.
        string sql =  string.Format(
            " select * from "+"Message"+" where type = {0} and Belong = {2} and Id >{1} " + " order by Id asc "+ " limit 20  " , (int)type, from,SqlNumber(User._User.Me.ID));
        return Select(sql);
    }


    /// <summary>
    /// 存储一个广告页面
    /// </summary>
    /// <param name="dataDict">广告数据</param>
    public void SaveAdvertisement(string type, Dictionary<string, object> dataDict)
    {
        // Six positional values, with type stored last.
        StringBuilder builder = new StringBuilder("REPLACE INTO Advertisement VALUES(");
        builder.Append("'" + SqlText(dataDict["id"].ToString()) + "',");
        builder.Append("'" + SqlText(dataDict["picture"].ToString()) + "',");
        builder.Append("'" + SqlText(dataDict["webPage"].ToString()) + "',");
        builder.Append("'" + SqlText(dataDict["createDate"].ToString()) + "',");
        builder.Append("'" + SqlText(dataDict["updateDate"].ToString()) + "',");
        builder.Append("'" + SqlText(type) + "')");
        this.ExcuteSQL(builder.ToString());
    }
    
    // 查询一个广告页面
    public DataRow GetAdvertisement(string id,string type)
    {
        string sql = string.Format("select * from Advertisement where id = '{0}' and type = '{1}'", SqlText(id),SqlText(type));
        DataTable sqlDt = this.Select(sql);
        if (sqlDt.Rows.Count > 0)
        {
            return sqlDt[0];
        }
        else
        {
            return new DataRow();
        }
    }

    /// <summary>
    /// 存储一个活动
    /// </summary>
    /// <param name="dataDict">活动数据</param>
    public void SaveActivity(Dictionary<string, object> dataDict)
    {
        // Four positional values in Activity column order.
        StringBuilder builder = new StringBuilder("REPLACE INTO Activity VALUES(");
        builder.Append("'" + SqlText(dataDict["id"].ToString()) + "',");
        builder.Append("'" + SqlText(dataDict["name"].ToString()) + "',");
        builder.Append("'" + SqlText(dataDict["partakeCount"].ToString()) + "',");
        builder.Append("'" + SqlText(dataDict["updateDate"].ToString()) + "')");
        this.ExcuteSQL(builder.ToString());
    }

    // 查询一个活动
    public DataRow GetActivity(string id)
    {
        string sql = string.Format("select * from Activity where id = '{0}'", SqlText(id));
        DataTable sqlDt = this.Select(sql);
        if (sqlDt.Rows.Count > 0)
        {
            return sqlDt[0];
        }
        else
        {
            return new DataRow();
        }
    }
    #endregion
    #region 百宝袋栏目和创建任务存储
     // 存储一个百宝袋栏目
    public void SaveMiPackage(string type, Dictionary<string, object> dataDict)
    {
        // The type argument is stored third, while the dictionary's own type value goes seventh.
        StringBuilder builder = new StringBuilder("REPLACE INTO MiPackage VALUES(");
        builder.Append("'" + SqlText(dataDict["id"].ToString()) + "',");
        builder.Append("'" + SqlText(dataDict["relationId"].ToString()) + "',");
        builder.Append("'" + SqlText(type) + "',");
        builder.Append("'" + SqlText(dataDict["discernImg"].ToString()) + "',");
        builder.Append("'" + SqlText(dataDict["android"].ToString()) + "',");
        builder.Append("'" + SqlText(dataDict["ios"].ToString()) + "',");
        builder.Append("'" + SqlText(dataDict["type"].ToString()) + "',");
        builder.Append("'" + SqlText(dataDict["startTime"].ToString()) + "',");
        builder.Append("'" + SqlText(dataDict["stopTime"].ToString()) + "',");
        builder.Append("'" + SqlText(dataDict["updateDate"].ToString()) + "')");
        this.ExcuteSQL(builder.ToString());
    }
    
    // 查询一个百宝袋栏目
    public DataRow GetMiPackage(string type ,string relationId, string id)
    {
        // The type argument is matched against the miType column.
        string sql = string.Format("select * from MiPackage where id = '{0}' and relationId = '{1}' and miType = '{2}' ", SqlText(id), SqlText(relationId), SqlText(type));
        DataTable sqlDt = this.Select(sql);
        if (sqlDt.Rows.Count > 0)
        {
            return sqlDt[0];
        }
        else
        {
            return new DataRow();
        }
    }
    
    // 查询一个创建任务
    public DataRow GetTasksData(string id, string tid)
    {
        string sql = string.Format("select * from Tasks where id = '{0}' and tid = '{1}'", SqlText(id), SqlText(tid));
        DataTable sqlDt = this.Select(sql);
        if (sqlDt.Rows.Count > 0)
        {
            return sqlDt[0];
        }
        else
        {
            return new DataRow();
        }
    }
    
    // 存储一个创建任务
    public void SetTasksData(string id, string tid, string type, string createTime)
    {
        this.ExcuteSQL(string.Format("REPLACE INTO Tasks(id,tid,type,createTime) VALUES('{0}','{1}','{2}','{3}')", SqlText(id), SqlText(tid), SqlText(type), SqlText(createTime)));
    }
    
    // 获得一个文化广场本身数据
    public DataRow GetAreaData(string id)
    {
        string sql = string.Format("select * from Area where id = '{0}'", SqlText(id));
        DataTable sqlDt = this.Select(sql);
        if (sqlDt.Rows.Count > 0)
        {
            return sqlDt[0];
        }
        else
        {
            return new DataRow();
        }
    }
    
    // 保存文化广场
    public void SetAreaData(string id, string createTime)
    {
        this.ExcuteSQL(string.Format("REPLACE INTO Area(id,createTime) VALUES('{0}','{1}')", SqlText(id), SqlText(createTime)));
    }
    
    // 获得一个文化广场存储栏目
    public DataRow GetAreaItem(string id, string tid)
    {
        string sql = string.Format("select * from AreaItem where id = '{0}'and tid = '{1}'", SqlText(id), SqlText(tid));
        DataTable sqlDt = this.Select(sql);
        if (sqlDt.Rows.Count > 0)
        {
            return sqlDt[0];
        }
        else
        {
            return new DataRow();
        }
    }
    
    // 保存文化广场存储栏目
    public void SetAreaItem(string id, string tid, string createTime)
    {
        this.ExcuteSQL(string.Format("REPLACE INTO AreaItem(id,tid,createTime) VALUES('{0}','{1}','{2}')", SqlText(id), SqlText(tid), SqlText(createTime)));
    }

    // 文化广场－特色活动
    public DataRow GetSpecialEventsItem(string id)
    {
        string sql = string.Format("select * from SpecialEvents where id = '{0}'", SqlText(id));
        DataTable sqlDt = this.Select(sql);
        if (sqlDt.Rows.Count > 0)
        {
            return sqlDt[0];
        }
        else
        {
            return new DataRow();
        }
    }
    
    // 文化广场－特色活动
    public void SetSpecialEventsItem(string id, string createTime)
    {
        this.ExcuteSQL(string.Format("REPLACE INTO SpecialEvents(id,createTime) VALUES('{0}','{1}')", SqlText(id), SqlText(createTime)));
    }
    #endregion
    void OnDestroy()
    {
        // Closes the database on destroy, but only if it is open.
        if(isOpen)
        {
            Close();
        }
    }
}
