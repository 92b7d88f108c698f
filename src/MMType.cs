/*
 * Static helpers classify a content-type string by case-sensitive substring tests, and the nested
 * MMType enum lists the known type names. A helper matches any string that contains its marker
 * anywhere, so the enum's names, turned into strings, can be passed straight in, and a null string
 * throws.
 */
using UnityEngine;

/// <summary>
/// 便于使用
/// </summary>
public class MMTypeSupervise
{
    public enum MMType
    {
        mimi,
        mimi_LBS,
        Forward_mimi,
        Forward_mimi_LBS,
        business,
        Forward_business,
        activity,
        activity_LBS,
        business_Camera
    };

    public static bool IsForward(string type)
    {
        return type.Contains("Forward");
    }

    public static bool IsBusiness(string type)
    {
        // "Forward_business" contains "business" but also "Forward", so it returns false here
        // while IsFromBusiness returns true.
        return (type.Contains("business")) && !IsForward(type);
    }

    public static bool IsFromBusiness(string type)
    {
        return (type.Contains("business"));
    }

    public static bool IsLBS(string type)
    {
        return (type.Contains("LBS"));
    }

    public static bool IsActivity(string type)
    {
        return (type.Contains("activity"));
    }

    public static bool IsVideo(string type)
    {
        return (type.Contains("Video"));
    }

    public static bool IsFullVideo(string type)
    {
        // Any type containing "FullVideo" also contains "Video", so it satisfies IsVideo as well.
        return (type.Contains("FullVideo"));
    }

    public static bool IsMMCamera(string type)
    {
        return (type.Contains("Camera"));
    }
}
