/*
 * Serializable save record: scene, dialogue index, chapter, shown dialogue line and speaker, three
 * affection counters, save time and collected items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GameData
{
    // 当前场景
    public string sceneName;

    // 对话进度
    public int diaIndex;

    // 当前章节
    public int chapter;

    // 对话显示
    public string dialogTextContent;
    public string dialogSpeakerName;

    // 好感度
    public int xingxiaAffection;
    public int yuluoAffection;
    public int yeyiAffection;

    // 存档时间
    public string saveTime;

    public List<ItemData> collectedItems;
}
