/*
 * Reads one player's record from a SmartFoxServer object; a record without an id yields an empty
 * placeholder.
 */
using System;
using Sfs2X.Entities.Data;
using UnityEngine;

public class PlayerData
{
	public long Id{ get; private set; }
	public int Points{ get; private set; }
	public bool Leave{ get; private set; }
	public bool Paid{ get; private set; }
	public bool Boot{ get; private set; }
	public string Nickname{ get; private set; }
	public int Level{ get; private set; }

	public PlayerData(ISFSObject parameters) {
        // A null object or one without "id" gives Id 0 and an empty nickname, with points, level
        // and flags left at their defaults.
        if (parameters == null || !parameters.ContainsKey("id"))
        {
            this.Id = 0;
            this.Nickname = String.Empty;
        }
        else
        {
            Id = parameters.GetLong("id");
            Points = parameters.GetInt("points");
            Leave = parameters.GetBool("leave");
            Paid = parameters.GetBool("paid");
            Boot = parameters.GetBool("boot");
            // A missing nickname falls back to "Unknown".
            Nickname = parameters.ContainsKey("nickname") ? parameters.GetUtfString("nickname") : "Unknown";
            Level = parameters.GetInt("level");
        }
	}
}
