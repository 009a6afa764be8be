/*
 * Holds a shop's item ids. GetItemList returns a fresh copy of itemList only, so callers can
 * change the result without touching the stored list.
 */
using System.Collections.Generic;
using UnityEngine;

public class NpcShopList : MonoBehaviour
{
 

    public List<string> itemList =new List<string>() ;
    public List<string> hideItemList=new List<string>();
    internal List<string> GetItemList()
    {
        List<string> ls= new List<string>();
        ls.AddRange(itemList);
        return ls;
    }
}
