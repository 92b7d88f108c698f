/*
 * Attention list item whose shared static list is emptied when any instance is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class UserAttention : UserItem 
{
    public static List<UserAttention> userAttList;
    void OnDestroy()
    {
        if (userAttList != null)
            userAttList.Clear();
    }
}
