/*
 * Carries one comment's data: its source, ids, author name, icon path, sex, text, mentioned users
 * and time. It can also hold the GameObject that shows it, plus the DynamicID and DiscernImg that
 * ReviewItem uses for the marker texture. Both longer constructors chain to the eight-argument one
 * for the shared fields and then set their extras, so any field a constructor does not take stays
 * null. No constructor sets FromDBData; it must be assigned separately.
 */
using UnityEngine;
using System.Collections.Generic;

public class ReviewData
{
    private string sourceid;
    private string sex;
    private string discernImg;
    private string dynamicid;
    private string reviewid;
    private string userid;
    private string username;
    private string iconpath;
    private string content;
    /// <summary>
    /// Mentioned users; ReviewItem turns them into text appended after Content.
    /// </summary>
    private List<RemindUserData> remindUser;
    private string reviewtime;
    private GameObject reviewobj;
    /// <summary>
    /// Defaults to false. ReviewItem reads it to decide how ReviewTime is parsed: when true, the
    /// value goes to Convert_StampToDate as a stamp; when false, it goes to DateTime.Parse as a
    /// date string.
    /// </summary>
    public bool FromDBData;

    public ReviewData(string sourceid, string reviewid, string userid, string username, string iconpath, string content, List<RemindUserData> remindUser, string reviewtime)
    {
        this.SourceID = sourceid;
        this.ReviewID = reviewid;
        this.UserID = userid;
        this.UserName = username;
        this.IconPath = iconpath;
        this.Content = content;
        this.RemindUser = remindUser;
        this.ReviewTime = reviewtime;
    }

    public ReviewData(GameObject reviewObj,string sex,string sourceid, string reviewid, string userid, string username, string iconpath, string content, List<RemindUserData> remindUser, string reviewtime)
        : this(sourceid, reviewid, userid, username, iconpath, content, remindUser, reviewtime)
    {
        this.ReviewObj = reviewObj;
        this.Sex = sex;
    }

    /// <summary>
    /// Unlike in the other constructors, reviewid comes before sourceid here. Both are strings, so
    /// swapped arguments still compile.
    /// </summary>
    public ReviewData(GameObject reviewObj, string dynamicid, string discernImg, string sex, string reviewid, string sourceid, string userid, string username, string iconpath, string content, List<RemindUserData> remindUser, string reviewtime)
        : this(sourceid, reviewid, userid, username, iconpath, content, remindUser, reviewtime)
    {
        this.ReviewObj = reviewObj;
        this.DynamicID = dynamicid;
        this.DiscernImg = discernImg;
        this.Sex = sex;
    }
    public string SourceID
    {
        get { return sourceid; }
        set { sourceid = value; }
    }
    public GameObject ReviewObj
    {
        get { return reviewobj; }
        set { reviewobj = value; }
    }

    public string ReviewID
    {
        get { return reviewid; }
        set { reviewid = value; }
    }
    public string DynamicID
    {
        get { return dynamicid; }
        set { dynamicid = value; }
    }

    public string DiscernImg
    {
        get { return discernImg; }
        set { discernImg = value; }
    }

    public string UserID
    {
        get { return userid; }
        set { userid = value; }
    }

    public string UserName
    {
        get { return username; }
        set { username = value; }
    }

    public string Sex
    {
        get { return sex; }
        set { sex = value; }
    }

    public string IconPath
    {
        get { return iconpath; }
        set { iconpath = value; }
    }

    public string Content
    {
        get { return content; }
        set { content = value; }
    }

    public string ReviewTime
    {
        get { return reviewtime; }
        set { reviewtime = value; }
    }

    public List<RemindUserData> RemindUser
    {
        get { return remindUser; }
        set { remindUser = value; }
    }
}
