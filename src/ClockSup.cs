/*
 * Keeps a clock that starts from server time and advances with Unity's real-time counter, plus a
 * countdown component driven by that clock. MimiClock fetches the network time on Start and
 * retries every ten seconds until a request succeeds. Each read of _Now adds the real time elapsed
 * since the previous read. MimiTimer reads MimiClock._Clock._Now once a second through
 * InvokeRepeating, reports the remaining time as text and calls a finish callback once. TimerTest
 * starts a MimiTimer on its own GameObject with fixed times and no callbacks.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using MiniJSON;
using UnityEngine;

#region 时钟类
public class MimiClock : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so other components must not read it before this object has awoken.
    /// </summary>
    public static MimiClock _Clock;
    float LastTimerAt;
    string NetTimeUrl = "http://api.time.3023.com/time";

    /// <summary>
    /// Until the network time arrives, Now starts from the local clock and LastTimerAt is 0, so the
    /// first _Now read adds the whole time since startup.
    /// </summary>
    DateTime Now = DateTime.Now;

    void Awake()
    {
        _Clock = this;
    }

    void Start()
    {
        GetNetTime();
    }

    void GetNetTime()
    {
        HTTPRequest GetNetTime_Req = new HTTPRequest(new Uri(NetTimeUrl), HTTPMethods.Post, GetNetTimeFinished);
        GetNetTime_Req.Send();
    }

    void GetNetTimeFinished(HTTPRequest req, HTTPResponse resp)
    {
        bool Success = false;
        if (req.State == HTTPRequestStates.Finished )
        {      
            if(resp.IsSuccess)
            {
                Success = true;
            }
        }

        if (Success)
        {
            DateTime RealTime = DateTime.Now;

            try
            {
                Dictionary<string, System.Object> dict = Json.Deserialize(resp.DataAsText) as Dictionary<string, System.Object>;
                // If parsing or the "stime" lookup fails, the catch keeps the local DateTime.Now
                // taken above, and Init still runs.
                RealTime = MMUtils._MTime.Convert_StampToDate(dict["stime"].ToString());
            }
            catch
            {
                Debug.Log("获取网络时间出错，请检查获取网络时间api账户");
            }

            Init(RealTime);
        }
        else
        {
            // Retries by method name after 10 seconds; a failed request never calls Init.
            Invoke("GetNetTime", 10);
        }
    }

    void Init(DateTime realTime)
    {
        Now = realTime;
        LastTimerAt = Time.realtimeSinceStartup;
    }

    public DateTime _Now
    {
        get
        {
            // Advances by the real seconds since the last read, so a read 2.5 s after the previous
            // one adds 2.5 s. Because the getter changes state, every read moves the stored time
            // forward.
            Now = Now.AddSeconds(Time.realtimeSinceStartup - LastTimerAt);
            LastTimerAt = Time.realtimeSinceStartup;
            return Now;
        }
    }
}
#endregion

#region 计时类
public class MimiTimer : MonoBehaviour
{
    DateTime _StartTime;
    DateTime _EndTime;
    Action _Finished;
    Action<string> _ShowTime;
    TimeSpan _CountDown;

    #region //public method
    public void Run(DateTime startTime, DateTime endTime, Action finished, Action<string> showTime)
    {
        _StartTime = startTime;
        _EndTime = endTime;
        _Finished = finished;
        _ShowTime = showTime;
        // Ticks immediately and then once per second. It finishes when the clock is outside the
        // start–end window, including when the clock is still before the start.
        InvokeRepeating("CalculationSection", 0, 1);
    }

    public void Run(DateTime startTime, Action finished, Action<string> showTime)
    {
        _StartTime = startTime;
        _Finished = finished;
        _ShowTime = showTime;

        // Finishes as soon as the clock reaches startTime; until then it shows the time left until
        // startTime.
        InvokeRepeating("CalculationAppoint", 0, 1);
    }

    public void SetShowTime(Action<string> showTime)
    {
        _ShowTime = showTime;
    }
    #endregion

    #region //计时方法
    void CalculationSection()
    {
        if (!IsBetweem_Time(MimiClock._Clock._Now, _StartTime, _EndTime))
        {
            // Cancels by method name before invoking the callback, so the callback fires once.
            CancelInvoke("CalculationSection");

            if (_Finished != null)
            {
                _Finished();
            }
        }
        else if (_ShowTime != null)
        {
            _ShowTime(DateDiff(MimiClock._Clock._Now, _EndTime));
        }
    }

    void CalculationAppoint()
    {
        if (IsArrive_Time(MimiClock._Clock._Now, _StartTime))
        {
            CancelInvoke("CalculationAppoint");

            if (_Finished != null)
            {
                _Finished();
            }
        }
        else if (_ShowTime != null)
        {
            _ShowTime(DateDiff(MimiClock._Clock._Now, _StartTime));
        }
    }
    #endregion

    #region 判断当前时间是否在时间段内
    bool IsBetweem_Time(DateTime Match, DateTime Start, DateTime End)
    {
        return (Match >= Start && Match <= End);
    }
    #endregion

    #region 判断当前时间是否是时间点
    bool IsArrive_Time(DateTime Match, DateTime Start)
    {
        return Match >= Start;
    }
    #endregion

    #region 时间差计算
    string DateDiff(DateTime DateTime1, DateTime DateTime2)
    {
        TimeSpan ts1 = new TimeSpan(DateTime1.Ticks);
        TimeSpan ts2 = new TimeSpan(DateTime2.Ticks);
        // Duration makes the difference absolute, so argument order doesn't matter. For example, 1
        // day 2 h 3 min 4 s formats as "1天 2:3:4", with no zero padding.
        TimeSpan ts = ts1.Subtract(ts2).Duration();
        string dateDiff = ts.Days.ToString() + "天 " + ts.Hours.ToString() + ":" + ts.Minutes.ToString() + ":" + ts.Seconds.ToString();
        return dateDiff;
    }
    #endregion
}
#endregion

#region 计时器测试
public class TimerTest : MonoBehaviour
{
    void Start()
    {
        MimiTimer tt = gameObject.AddComponent<MimiTimer>();
        tt.Run(DateTime.Parse("12/8/2016 5:15:51 PM"), DateTime.Parse("12/8/2016 5:50:20 PM"), null, null);
    }

    void Update()
    {

    }
}
#endregion
