/*
 * Serializable pair of an item name and its held quantity.
 */
using System;
using UnityEngine;

[Serializable]
public class ItemData
{
    public string itemName;  // 道具名称
    public int quantity;     // 道具数量
}
