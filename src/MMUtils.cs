/*
 * Holds the app-wide shared helpers as static fields of MMUtils. MApp exposes build data, read
 * lazily from the Xml/AppData resource, and flags kept in PlayerPrefs, and it can ask the server
 * whether the model feature is on. MPath builds every remote and local path from one server root
 * and one local root. MRegex holds the input-validation patterns, MTime formats dates and spans
 * and converts Unix stamps, and MColor holds the UI colours. Other code reads these through the
 * static fields.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Xml;

using UnityEngine;
using BestHTTP;

public class MMUtils
{
    public static MApp _MApp = new MApp();
    /// <summary>
    /// This is a struct field that starts with all strings null; Init must be called on
    /// MMUtils._MPath itself, because calling it on a copy of the struct leaves the field
    /// unchanged.
    /// </summary>
    public static MPath _MPath;
    /// <summary>
    /// The constructor with an argument is what builds the Regex fields; a default MRegex would
    /// hold null patterns.
    /// </summary>
    public static MRegex _MRegex = new MRegex(1);
    public static MTime _MTime = new MTime();

    //第三方服务管理类
    public static ThirdPartySupervise _TPSup = new ThirdPartySupervise();
    public static MColor _MColor = new MColor();
}

/// <summary>
/// 应用类
/// </summary>
public class MApp
{
    private AppType Type;

    //对应不同渠道的应用
    public AppType _Type
    {
        get
        {
            return Type;
        }
        set
        {
            Type = value;
        }
    }

    private string Version = string.Empty;

    //应用的显示版本
    public string _Version
    {
        get
        {
            // Parsed on first use and then cached; if the node text is empty the cache stays
            // empty, and the XML is parsed again on each get.
            if (string.IsNullOrEmpty(Version))
            {
                //应用版本
                XmlDocument AppVersion = new XmlDocument();
                AppVersion.LoadXml((Resources.Load("Xml/AppData")).ToString());
                XmlNode newVersion = AppVersion.SelectSingleNode("//AppVersion");
                // iPhone reads the ios child element, and every other platform, the editor
                // included, reads the android one.
                Version = Application.platform == RuntimePlatform.IPhonePlayer ? newVersion["ios"].InnerText : newVersion["android"].InnerText;
                AppVersion.RemoveAll();
                AppVersion = null;
            }
            return Version;
        }
    }

    private string VersionCode = string.Empty;
    //应用的代码版本
    public string _VersionCode
    {
        get
        {
            if (string.IsNullOrEmpty(VersionCode))
            {
                //应用版本
                XmlDocument AppVersion = new XmlDocument();
                AppVersion.LoadXml((Resources.Load("Xml/AppData")).ToString());
                XmlNode newVersion = AppVersion.SelectSingleNode("//AppVersion");
                // Unlike _Version, the code version is the same on all platforms; _IsFormalVersion
                // compares it as an integer.
                VersionCode = newVersion["code"].InnerText;
                AppVersion.RemoveAll();
                AppVersion = null;
            }
            return VersionCode;
        }
    }

    private string ChannelCode = string.Empty;
    //应用的渠道号
    public string _ChannelCode
    {
        get
        {
            if (string.IsNullOrEmpty(ChannelCode))
            {
                XmlDocument AppChannel = new XmlDocument();
                AppChannel.LoadXml((Resources.Load("Xml/AppData")).ToString());
                XmlNode channelNode = AppChannel.SelectSingleNode("//AppVersion");
                // The channel number lives in the same AppVersion node as the version fields.
                ChannelCode = channelNode["channel"].InnerText;
                AppChannel.RemoveAll();
                AppChannel = null;
            }
            return ChannelCode;
        }
    }

    //正式版
    public bool _IsFormalVersion
    {
        get
        {
            // Only an iPhone build of type Store can be non-formal, and it counts as formal only
            // when the stored "Code" is at least the build code: stored "12" with code "13" gives
            // false, "13" gives true. A non-numeric value makes int.Parse throw.
            if(Application.platform == RuntimePlatform.IPhonePlayer && _Type == AppType.Store)
            {
                if (PlayerPrefs.HasKey("Code"))
                {
                    if (string.IsNullOrEmpty(PlayerPrefs.GetString("Code")) || int.Parse(PlayerPrefs.GetString("Code")) < int.Parse(MMUtils._MApp._VersionCode))
                        return false;
                    else
                        return true;
                }
                else
                    return false;
            }
            return true;
        }
    }

    //GPS定位权限
    public bool _Jurisdiction_GPSLocation
    {
        get
        {
            // The key is made per user by appending the current user's ID, and only a stored "1"
            // counts as granted.
            if (PlayerPrefs.HasKey("GPSJurisdiction"+User._User.Me.ID))
            {
                if(PlayerPrefs.GetString("GPSJurisdiction" + User._User.Me.ID) != "1")
                    return false;
                else
                    return true;
            }
            else
            {
                return false;
            }
        }
        set
        {
            // Only true is written, so setting false leaves an earlier grant in place.
            if(value)
            {
                PlayerPrefs.SetString("GPSJurisdiction" + User._User.Me.ID, "1");
            }
        }
    }

    //额外判断--是否为华为设备
    private int HuaWeiDevice = 0;//首次检测，-1不是，1是
    public bool _IsHuaWeiDevice
    {
        get
        {
            if(HuaWeiDevice == 0)
            {
                // The device model is checked once, case-sensitively for "HUAWEI", and the result
                // is cached in the tri-state field.
                HuaWeiDevice = SystemInfo.deviceModel.Contains("HUAWEI") ? 1 : -1;
            }
            return HuaWeiDevice == 1;
        }
    }

    //引导
    public bool _IsFirstOpen
    {
        get
        {
            return !PlayerPrefs.HasKey("LastOpen") || string.IsNullOrEmpty(PlayerPrefs.GetString("LastOpen"));
        }
        set
        {
            // The assigned value is ignored: any assignment stores the current display version
            // under "LastOpen", which makes _IsFirstOpen false afterwards as long as that version
            // is not empty.
            PlayerPrefs.SetString("LastOpen",MMUtils._MApp._Version);
        }
    }

    //应用设置全版本统一尺寸
    private Vector2 ViewSize = new Vector2(1080, 1920);
    public Vector2 _ViewSize
    {
        get
        {
            return ViewSize;
        }
        set
        {
            ViewSize = value;
        }
    }

    /// <summary>
    /// Stays false until a CheckEnableModel response arrives whose content is "Y".
    /// </summary>
    private bool IsEnableModel = false;

    public bool _IsEnableModel
    {
        get
        {
            return IsEnableModel;
        }
    }

    public void CheckEnableModel()
    {
        //检查是否开启了mm3d
        StringBuilder commonpath = new StringBuilder(MMUtils._MPath.CommonPath);
        commonpath.Append("/getCommon");
        HTTPRequest _gamemodel = new HTTPRequest(new Uri(commonpath.ToString()),
            HTTPMethods.Post, (HTTPRequest req, HTTPResponse rep) =>
            {
                // The flag is only updated on a finished, successful, non-empty response; any
                // other outcome keeps its earlier value. The body must be a JSON object with a
                // "content" key, and its trimmed value must be exactly "Y" to turn the flag on.
                if (req.State == HTTPRequestStates.Finished && rep.IsSuccess && !string.IsNullOrEmpty(rep.DataAsText))
                {
                    Dictionary<string, object> resdic = MiniJSON.Json.Deserialize(rep.DataAsText) as Dictionary<string, object>;
                    string enablestr = (resdic["content"].ToString()).Trim();

                    IsEnableModel = (enablestr == "Y");
                }
            }
        );
        _gamemodel.AddField("id", "2");//字段id   1 为个人中心模块 2为用户模块 3为漫游模块
        _gamemodel.AddField("type", "2");//获取的类型      1为url值 2 为当前状态
        _gamemodel.Send();
    }
}

/// <summary>
/// Init appends each remote segment directly to the server string, so server must end with a slash:
/// server S gives CommonPath S + "mimi/common/". Local paths are localRoot plus a segment that
/// starts with a slash.
/// </summary>
public struct MPath
{
    public string Server;
    public string CommonPath;
    public string ServerRoot;
    public string InteractivePath;
    public string UserInfoPath;
    public string VersionRoot;
    public string ModelPath;
    public string ChatPath;
    public string ActivityPath;
    public string Statistics;
    public string WechatLogin;
    public string Integral;
    public string Missasia;
    public string SpecialEvents;

    public string MallPath;

    public string LocalMarkerPath;
    public string LocalPreviewMarkerPath;
    public string LocalThumbnailMarkerPath;
    public string LocalDynamicContentPath;
    public string LocalUserPath;
    public string LocalUserIconPath;
    public string LocalUploadResPath;
    public string LocalModelPath;
    public string LocalChatFilePath;
    public string LocalAdvertisement;
    public string LocalActivity;
    public string LocalTasks;
    public string LocalArea;
    public string LocalSpecialEvents;
    public string LocalMissAsia;

    private string Video_SUrl;
    private string Audio_SUrl;
    private string DiscernImg_SUrl;
    private string Head_SUrl;
    private string Picture_SUrl;
    private string Model_SUrl;
    private string Other_SUrl;
    private string Album_SUrl;

    public void Init(string server, string localRoot)
    {
        Server = server;
        CommonPath = Server + "mimi/common/";
        ServerRoot = Server + "mimi/dynamic/";
        InteractivePath = Server + "mimi/comment/";
        UserInfoPath = Server + "mimi/user/";
        VersionRoot = Server + "mimi/version/";
        ModelPath = Server + "mimi/html/page/model/";
        ChatPath = Server + "mimi/chat/";
        ActivityPath = Server + "mimi/activity/";
        Statistics = Server + "mimi/partakeRecord/";
        Integral = Server + "mimi/score/";
        Missasia = Server + "mimi/missasia/";
        // Special events use the same remote path as Missasia.
        SpecialEvents = Missasia;

        MallPath = Server + "mimi/duiba/";

        LocalMarkerPath = localRoot + "/mimi/Dynamic/Marker/";
        LocalPreviewMarkerPath = localRoot + "/mimi/Dynamic/Preview/";
        LocalThumbnailMarkerPath = localRoot + "/mimi/Dynamic/Thumbnail/";
        LocalDynamicContentPath = localRoot + "/mimi/Dynamic/Content/";
        LocalUserPath = localRoot + "/mimi/User/";
        LocalUserIconPath = localRoot + "/mimi/User/ICON/";
        LocalUploadResPath = localRoot + "/mimi/UploadDynamic/";
        LocalModelPath = localRoot + "/mimi/Model/";
        LocalChatFilePath = localRoot + "/mimi/Chat/";
        LocalAdvertisement = localRoot + "/mimi/Advertisement/";
        LocalActivity = localRoot + "/mimi/Activity/";
        LocalTasks = localRoot + "/mimi/Tasks/";
        LocalArea = localRoot + "/mimi/Area/";
        LocalSpecialEvents = localRoot + "/mimi/SpecialEvents/";
        LocalMissAsia = LocalSpecialEvents + "/MissAsia/";
        Video_SUrl = "http://video.media-store.example/";
        Audio_SUrl = "http://audio.media-store.example/";
        DiscernImg_SUrl = "http://discernimg.media-store.example/";
        Head_SUrl = "http://head.media-store.example/";
        Picture_SUrl = "http://image.media-store.example/";
        Model_SUrl = "http://model.media-store.example/";
        Other_SUrl = "http://other.media-store.example/";
        Album_SUrl = "http://album.media-store.example/";

        WechatLogin = "https://api.weixin.qq.com/sns/oauth2/access_token";
    }

    /// <summary>
    /// 根据类型返回存储服务器地址
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public string Get_StorageUrl(MimiContentType type)
    {
        // Maps a content type to its storage host; Video, Audio, DiscernImg, head, Picture, Model
        // and Album have their own host, and every other type falls back to Other_SUrl.
        switch (type)
        {
            case MimiContentType.Video:
                return Video_SUrl;
            case MimiContentType.Audio:
                return Audio_SUrl;
            case MimiContentType.DiscernImg:
                return DiscernImg_SUrl;
            case MimiContentType.head:
                return Head_SUrl;
            case MimiContentType.Picture:
                return Picture_SUrl;
            case MimiContentType.Model:
                return Model_SUrl;
            case MimiContentType.Album:
                return Album_SUrl;
            default:
                return Other_SUrl;
        }
    }
}

public struct MRegex
{
    public Regex pwd;
    public Regex mimi;
    public Regex phoneNum;
    public Regex age;
    public Regex nickName;
    public Regex email;
    public Regex net;
    public string emoji;
    public Regex name;

    public MRegex(int state)
    {
        // Each pattern is anchored with ^ and $ under Multiline, so in input that contains line
        // breaks IsMatch succeeds when any single line matches.
        pwd = new Regex(@"^[a-zA-Z0-9]{6,20}$", RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);
        mimi = new Regex(@"^[a-zA-Z0-9]{4,20}$", RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);
        phoneNum = new Regex(@"^[0-9]{5,13}$", RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);
        // Zero to three digits, so an empty string passes as an age.
        age = new Regex(@"^[0-9]{0,3}$", RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);
        // nickName accepts an empty string, while name below requires 1 to 20 characters; in both,
        // "." does not match a line break.
        nickName = new Regex(@"^.{0,20}$", RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);
        email = new Regex(@"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$", RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);
        // This pattern is not anchored, so it finds a web address anywhere in a longer text, e.g.
        // "see abc.com now".
        net = new Regex(@"((http|https)://)?(www\.)?[A-Za-z0-9]+\.(com|net|cn|com\.cn|com\.net|net\.cn)", RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);
        // \p{Cs} matches UTF-16 surrogate code units, so RemoveEmoji strips every character
        // outside the Basic Multilingual Plane, most emoji included, while emoji-like symbols
        // inside that plane remain.
        emoji = @"\p{Cs}";
        name = new Regex(@"^.{1,20}$", RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);
    }
    /// <summary>
    /// 正则过滤表情字段
    /// </summary>
    /// <param name="source"></param>
    /// <returns></returns>
    public string RemoveEmoji(string source)
    {
        string result = System.Text.RegularExpressions.Regex.Replace(source, emoji, string.Empty);

        return result;
    }
}

public class MTime
{
    /// <summary>
    /// Returns how long before fromtime the totime lies. A 90-second gap gives TotalMinutes 1.5,
    /// which lands in the minutes branch as 1 minute; 150 minutes falls through to 2 hours; 30
    /// hours gives 1 day. A negative gap gives the one-minute label, and a gap under one second
    /// gives the "just now" label.
    /// </summary>
    public string Get_TimeInterval(DateTime fromtime, DateTime totime)
    {
        string str = string.Empty;
        if ((fromtime - totime).TotalMinutes < 0)
            str = "1分钟前";
        else if ((fromtime - totime).TotalMinutes < 1)
        {
            if (((int)(fromtime - totime).TotalSeconds) == 0)
                str = "刚刚";
            else
                str = ((int)(fromtime - totime).TotalSeconds) + "秒前";
        }
        else if ((fromtime - totime).TotalDays >= 1)
            str = (int)((fromtime - totime).TotalDays) + "天前";
        else if ((fromtime - totime).TotalMinutes < 60)
            str = ((int)((fromtime - totime).TotalMinutes)) + "分钟前";
        else
            str = ((int)((fromtime - totime).TotalHours)) + "小时前";

        return str;
    }

    public double Get_Milliseconds(DateTime start)
    {
        // Uses local DateTime.Now, so start should be a local time as well.
        return DateTime.Now.Subtract(start).TotalMilliseconds;
    }

    /// <summary>
    /// 将C#DateTime时间格式转换为Unix时间戳格式
    /// </summary>
    /// <param name="time">时间</param>
    /// <returns>时间戳字符串</returns>
    public string Convert_DateToStamp(System.DateTime Time)
    {
        // The epoch is built without a DateTimeKind and no time-zone conversion is done, so a
        // local Time yields local seconds. Dividing ticks by 10,000,000 truncates to whole
        // seconds.
        System.DateTime startTime = new DateTime(1970, 1, 1);
        return ((Time - startTime).Ticks / 10000000).ToString();
    }

    /// <summary>
    /// 将Unix时间戳格式转换为C#DateTime时间格式
    /// </summary>
    /// <param name="timeStamp">Unix时间戳格式</param>
    /// <returns>C#DateTime时间格式</returns>
    public DateTime Convert_StampToDate(string timeStamp)
    {
        // Appending seven zeros multiplies whole seconds by 10,000,000 ticks: "1" becomes one
        // second after the epoch. A millisecond stamp would land far in the future, and
        // non-numeric text makes long.Parse throw.
        long lTime = long.Parse(timeStamp + "0000000");
        System.DateTime startTime = new DateTime(1970, 1, 1);
        DateTime toNow = new DateTime(startTime.Ticks + lTime);

        return toNow;
    }

    /// <summary>
    /// 判断match时间是否在活动时间start-end范围内
    /// </summary>
    /// <param name="match"></param>
    /// <param name="start"></param>
    /// <param name="end"></param>
    /// <returns></returns>
    public bool IsBetweem_Time(DateTime Match, DateTime Start, DateTime End)
    {
        // Both ends are inclusive.
        if (Match >= Start && Match <= End)
            return true;
        else
            return false;
    }

    /// <summary>
    /// 判断传入时间相对活动时间的状态
    /// </summary>
    /// <returns></returns>
    public int IsExpired(DateTime Match, DateTime Start, DateTime End)
    {
        //未开始
        if (Match <= Start)
        {
            // Equal to Start counts as not started and equal to End counts as ended, so 0 is only
            // returned strictly inside the range.
            return -1;
        }
        else if (Match >= End)//已结束
        {
            return 1;
        }
        else//进行中
        {
            return 0;
        }

    }

    /// <summary>
    /// 转换传入时间-仅转换月份
    /// </summary>
    /// <param name="fortime"></param>
    /// <returns></returns>
    public string Get_TimeToMonth(string fortime)
    {
        // DateTime.Parse uses the current culture and throws on text it cannot read. The month is
        // only compared when the year matches, and other years always show year and month.
        DateTime totime = DateTime.Parse(fortime);
        string value = string.Empty;
        if (totime.Year == DateTime.Now.Year)
        {
            value = totime.Month == DateTime.Now.Month ? "本月" : totime.ToString("MM月");
        }
        else
        {
            value = totime.ToString("yyyy年MM月");
        }
        return value;
    }

    /// <summary>
    /// 转换传入时间-比较当月
    /// </summary>
    /// <param name="fortime"></param>
    /// <returns></returns>
    public string Get_TimeToArea(string fortime, string totime)
    {
        DateTime ftime = DateTime.Parse(fortime);
        DateTime ttime = DateTime.Parse(totime);
        string value = string.Empty;
        // A range that has not started yet, or has already ended, shows both ends; a range in
        // effect now shows only its end, prefixed by a "from today" phrase.
        if (ftime > DateTime.Now || ttime < DateTime.Now)
        {
            value = ftime.ToString("yyyy年MM月dd日HH点") + "至" + ttime.ToString("yyyy年MM月dd日HH点");
        }
        else
        {
            value = "即日起至" + ttime.ToString("yyyy年MM月dd日HH点");
        }
        return value;
    }
}

public class MColor
{
    public Color App = new Color(140.0f / 255, 30.0f / 255, 221.0f / 255);
    /// <summary>
    /// These are the hex digits of the App colour: 140, 30 and 221 are 8c, 1e and dd.
    /// </summary>
    public string AppVaule = "8c1edd";
    public Color Tip = new Color(188.0f/255,188.0f/255,188.0f/255);
    public Color Green = new Color(64.0f / 255, 207.0f / 255, 0.0f / 255);
    public Color NGray = new Color(0.55f, 0.55f, 0.55f);
    public Color NBlue = new Color(0.08f, 0.72f, 0.97f);
}
