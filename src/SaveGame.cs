/*
 * Writes progress flags and per-mission records to JSON and reads them back with Unity's
 * JsonUtility, logging the full text both ways.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable()]
public class SaveGame
{
    public bool TutorialOver = false;
    public bool GameCompleted = false;

    public List<SavedMission> SavedMissions = new List<SavedMission>();

    public string ToJson()
    {
        var json = JsonUtility.ToJson(this);
        Debug.Log("stored save game: " + json);
        return json;
    }

    public static SaveGame FromJson(string json)
    {
        Debug.Log("loading save game: " + json);
        // Malformed JSON is logged and yields null, so callers must handle a missing save.
        try
        {
            return (SaveGame)JsonUtility.FromJson(json, typeof(SaveGame));
        } catch (Exception e)
        {
            Debug.Log(e);
            return null;
        }
    }
}

[Serializable]
public class SavedMission
{
    public string MissionName = string.Empty;
    public float BestTime;
    public bool IsUnlocked;

    /// <summary>
    /// Copies a mission point's name, best time and unlock flag into a serializable record.
    /// </summary>
    public static SavedMission FromGame(MissionPoint point)
    {
        return new SavedMission()
        {
            MissionName = point.Name,
            BestTime = point.BestTime,
            IsUnlocked = point.IsUnlocked
        };
    }
}
