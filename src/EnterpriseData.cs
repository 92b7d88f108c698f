/*
 * Plain class, not a MonoBehaviour, holding only empty Start and Update methods.
 */
using UnityEngine;
using BestHTTP;
using MiniJSON;


public class EnterpriseData {
  
    void Start()
    {
        
    }

    void Update()
    {

    }

    

}
